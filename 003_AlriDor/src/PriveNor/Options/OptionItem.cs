/*
 * Holds one raw option: its name and unparsed text value.
 */
namespace AlriDor.PriveNor.Options
{
    public class OptionItem
    {
        public string JsonValue { get; set; }
        public string Name { get; set; }
    }
}
