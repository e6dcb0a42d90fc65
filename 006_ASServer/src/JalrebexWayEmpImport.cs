using AlriDor.Prenosy;

namespace ASServer
{
    /// <summary>
    /// The SAP import of personal data for the customer group of task 84: the common XML import,
    /// whose third folder receives the data on ended employments.
    /// </summary>
    public class JalrebexWayEmpImport : EmpImportXML
    {
        public JalrebexWayEmpImport(string aInputDir, string aOutputDir, string aUkoncenePPVDir)
            : base(aInputDir, aOutputDir, aUkoncenePPVDir)
        {
        }

        public Response Import2()
        {
            return Import();
        }
    }
}
