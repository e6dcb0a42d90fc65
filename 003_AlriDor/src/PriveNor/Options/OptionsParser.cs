/*
 * Turns a JSON options string into an Options object that keeps the raw string plus a flat list of
 * name/value items. GetOptions returns an empty list for null or empty input. Otherwise it parses
 * the JSON into a token, and _GetOptions walks arrays recursively, turning each property of every
 * object into one OptionItem.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    public class OptionsParser
    {
        public Options GetOptions(string aJsonOptions)
        {
            var options = new Options();
            options.OptionItems = new List<OptionItem>();
            options.JsonOptions = aJsonOptions;

            if (string.IsNullOrEmpty(aJsonOptions))
            {
                return options;
            }

            dynamic stuff = JsonConvert.DeserializeObject(aJsonOptions);

            options = _GetOptions(options, stuff);

            return options;
        }

        private Options _GetOptions(Options aOptions, dynamic aObject)
        {
            if (aObject.Type == Newtonsoft.Json.Linq.JTokenType.Array)
            {
                foreach (var item in aObject)
                {
                    _GetOptions(aOptions, item);
                }
            }

            if (aObject.Type == Newtonsoft.Json.Linq.JTokenType.Object)
            {
                // Each object is re-read as a string dictionary, so [{"A":"1"},{"B":"2"}] yields
                // items A and B in that order. A top-level scalar yields no items, because it is
                // neither an array nor an object.
                var lSerial = JsonConvert.DeserializeObject<Dictionary<string, string>>(aObject.ToString());

                foreach (var item in lSerial)
                {
                    var lOptionItem = new OptionItem();
                    lOptionItem.Name = item.Key;
                    lOptionItem.JsonValue = item.Value;

                    aOptions.OptionItems.Add(lOptionItem);
                }
            }

            return aOptions;
        }
    }
}
