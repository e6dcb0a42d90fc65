/*
 * Signing request carrying a DocumentObjects collection and a single DocumentObject, set either
 * through the properties or through the two-argument constructor.
 */
namespace AlriDor.BankID
{
public class SigningRequest
{
    public DocumentObjects DocumentObjects { get; set; }

    public DocumentObject DocumentObject { get; set; }

    public SigningRequest()
    {
    }

    public SigningRequest(DocumentObjects documentObjects, DocumentObject documentObject)
    {
        this.DocumentObject = documentObject;
        this.DocumentObjects = documentObjects;
    }
}


}
