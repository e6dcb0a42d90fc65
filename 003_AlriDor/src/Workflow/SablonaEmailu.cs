using System.Net.Mail;
using System.Reflection;
using System.Text;
using AlriDor.Email;

namespace AlriDor.Workflow
{
    /// <summary>
    /// E-mail template of a workflow step (workfl_faze.id_sablony, an info_blob with pouziti 106): HTML in which
    /// every {{Name}} of a public property of the mail body (Titulek, Pozadavek, Udalost, Detail, OsCislo, ...)
    /// is replaced by its value; placeholders with no such property stay as written.
    /// </summary>
    public class SablonaEmailu
    {
        private readonly int _idSablony;
        private readonly TMailBody _body;

        public SablonaEmailu(int idSablony, TMailBody body)
        {
            _idSablony = idSablony;
            _body = body;
        }

        public string CreateText()
        {
            string text = Data.SqlPrikaz.ExecuteScalarBlobString(_idSablony) ?? string.Empty;
            foreach (PropertyInfo p in typeof(TMailBody).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length == 0 && text.Contains("{{" + p.Name + "}}"))
                {
                    text = text.Replace("{{" + p.Name + "}}", p.GetValue(_body)?.ToString() ?? string.Empty);
                }
            }
            return text;
        }

        public AlternateView CreateSyntax(Encoding encoding)
        {
            return AlternateView.CreateAlternateViewFromString(CreateText(), encoding, "text/html");
        }
    }
}
