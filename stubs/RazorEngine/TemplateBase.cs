// Stand-in for RazorEngine (no registry here serves it): the base class of every compiled template. Write encodes
// HTML; WriteLiteral and Raw do not.
using System.IO;
using System.Net;
using System.Text;

namespace RazorEngine.Templating
{
    public interface IEncodedString
    {
        string ToEncodedString();
    }

    public class RawString : IEncodedString
    {
        private readonly string value;

        public RawString(string value)
        {
            this.value = value;
        }

        public string ToEncodedString()
        {
            return value ?? string.Empty;
        }

        public override string ToString()
        {
            return ToEncodedString();
        }
    }

    public abstract class TemplateBase<T>
    {
        private readonly StringBuilder output = new StringBuilder();

        public T Model { get; set; }

        public abstract void Execute();

        public IEncodedString Raw(string rawString)
        {
            return new RawString(rawString);
        }

        public void Write(object value)
        {
            WriteTo(null, value);
        }

        public void WriteLiteral(string literal)
        {
            output.Append(literal);
        }

        /// <summary>
        /// A null writer appends to the template's own output in this stub, whereas RazorEngine's
        /// WriteTo throws on a null writer.
        /// </summary>
        public void WriteTo(TextWriter writer, object value)
        {
            if (value == null)
                return;
            string text = value is IEncodedString encoded ? encoded.ToEncodedString() : WebUtility.HtmlEncode(value.ToString());
            if (writer != null)
                writer.Write(text);
            else
                output.Append(text);
        }

        public void WriteLiteralTo(TextWriter writer, string literal)
        {
            writer.Write(literal);
        }

        internal string Run(object model)
        {
            Model = (T)model;
            output.Clear();
            Execute();
            return output.ToString();
        }
    }
}
