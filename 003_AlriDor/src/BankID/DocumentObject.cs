/*
 * Wrapper holding a DocumentDescriptor that is set once, in the constructor.
 */
namespace AlriDor.BankID
{
public class DocumentObject
{
    public DocumentDescriptor Document { get; private set; }

    public DocumentObject(DocumentDescriptor document)
    {
        Document = document;
    }
}


}
