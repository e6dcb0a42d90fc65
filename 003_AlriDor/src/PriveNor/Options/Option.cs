/*
 * Defines the typed option base and its exception. Each concrete option fixes its name, data type,
 * list mode and allowed values; GetValue and GetListValues then turn the raw JsonValue text
 * inherited from OptionItem into typed values and check them against the allowed list. Failures
 * are raised as OptionException, whose message carries the option name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.PriveNor.Options
{
    public class OptionException : Exception
    {
        public OptionException(Option aOption, string aMessage) : base(_GetOptionExceptionMessage(aOption, aMessage))
        { }
        public OptionException(string aOptionName, string aMessage) : base(_GetOptionExceptionMessage(aOptionName, aMessage))
        { }

        private static string _GetOptionExceptionMessage(Option aOption, string aMessage)
        {
            return _GetOptionExceptionMessage(aOption.Name, aMessage);
        }
        private static string _GetOptionExceptionMessage(string aOptionName, string aMessage)
        {
            return "Chyba parametru Options! Option: '" + aOptionName + "'. " + aMessage;
        }
    }

    public abstract class Option : OptionItem
    {
        public abstract List<object> AllowedValues { get; }
        public abstract EDataType DataType { get; }
        public abstract bool IsListOfValues { get; }
        /// <summary>
        /// Hides OptionItem.Name, so code holding an Option reads this fixed name while code
        /// holding an OptionItem reads the settable one.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// The parser is chosen by DataType, not by T; a T that does not fit what that parser
        /// produces makes the cast throw, and the throw is reported as an invalid value.
        /// </summary>
        public T GetValue<T>()
        {
            T lValue = default(T);
            try
            {
                if (DataType == EDataType.Number)
                {
                    // Parsed as int and then converted, so "7" works for any numeric T, but "7.5"
                    // fails even when T is decimal.
                    lValue = (T)Convert.ChangeType(int.Parse(JsonValue), typeof(T));
                }
                else if (DataType == EDataType.Decimal)
                {
                    lValue = (T)(object)decimal.Parse(JsonValue);
                }
                else if (DataType == EDataType.String)
                {
                    lValue = (T)(object)JsonValue;
                }
                else if (DataType == EDataType.Date)
                {
                    lValue = (T)(object)DateTime.Parse(JsonValue);
                }
                else if (DataType == EDataType.DateTime)
                {
                    var lJsonValue = JsonValue;
                    // A 10-character date gets " 000000" appended, giving the 17 characters the
                    // parser expects.
                    if (lJsonValue?.Length == 10)
                    {
                        lJsonValue += " 000000";
                    }
                    var lDtString = Data.GetNullOrData.GetDateTimeFromString17(lJsonValue);
                    // A null result throws only for non-blank text; otherwise null is cast to T,
                    // which succeeds only for a nullable or reference T.
                    if (lDtString == null)
                    {
                        if (!string.IsNullOrWhiteSpace(lJsonValue))
                        {
                            throw new OptionException(this, "Je zadána chybná hodnota: " + JsonValue + ".");
                        }
                    }
                    lValue = (T)(object)lDtString;
                }
                else if (DataType == EDataType.Boolean)
                {
                    bool lBoolValue = false;
                    // TryParse accepts true or false in any case; the early return skips the
                    // allowed-values check below.
                    if (bool.TryParse(JsonValue, out lBoolValue))
                    {
                        lValue = (T)(object)lBoolValue;
                    }
                    else
                    {
                        throw new OptionException(this, "Je zadána chybná hodnota: " + JsonValue + ".");
                    }
                    return lValue;
                }
                else
                {
                    throw new OptionException(this, String.Format("Pro daný datový '{0}' typ neexistuje konverze typu.", typeof(T)));
                }

                // Contains compares boxed values, so for Number options T must be int: a boxed
                // long 2 does not equal the allowed boxed int 2.
                if (AllowedValues != null && AllowedValues.Count > 0)
                {
                    if (!AllowedValues.Contains(lValue))
                    {
                        throw new OptionException(this, "Je zadána chybná hodnota: " + lValue.ToString() + ".");
                    }
                }
            }
            catch (OptionException e)
            {
                throw e;
            }
            catch
            {
                // Any other failure, such as a parse or cast error, is reported with the raw
                // JsonValue.
                throw new OptionException(this, "Je zadána chybná hodnota: " + JsonValue + ".");
            }
            return lValue;
        }

        /// <summary>
        /// Single-valued options give an empty list; otherwise the text is split on commas and
        /// trimmed, so "1, 3" becomes [1, 3]. JsonValue must not be null, and parse errors here are
        /// not wrapped in OptionException.
        /// </summary>
        public List<T> GetListValues<T>()
        {
            List<T> lValues = new List<T>();
            if (IsListOfValues)
            {
                // Získání jednotlivých hodnot a jejích seřazení do listu stringů.
                var _lStringValueList = Array.ConvertAll(JsonValue.Split(','), x => x.Trim()).ToList();

                if (DataType == EDataType.Number)
                {
                    // OfType drops elements that are not T, so T must be int here (decimal in the
                    // next branch), or the list comes back empty.
                    lValues = _lStringValueList.ConvertAll(new Converter<string, int>(int.Parse)).OfType<T>().ToList();
                }
                else if (DataType == EDataType.Decimal)
                {
                    lValues = _lStringValueList.ConvertAll(new Converter<string, decimal>(decimal.Parse)).OfType<T>().ToList();
                }
                else if (DataType == EDataType.String)
                {
                    lValues = _lStringValueList.OfType<T>().ToList();
                }
                else if (DataType == EDataType.Date)
                {
                    throw new OptionException(this, "Zpracování hodnoty není implementováno.");
                }
                else if (DataType == EDataType.DateTime)
                {
                    throw new OptionException(this, "Zpracování hodnoty není implementováno.");
                }
                else
                {
                    throw new OptionException(this, String.Format("Pro daný datový '{0}' typ neexistuje konverze typu.", typeof(T)));
                }

                if (AllowedValues != null && AllowedValues.Count > 0)
                {
                    // All invalid elements are collected, so the message lists every one; "1,5"
                    // checked against 0 to 3 reports 5.
                    var _lInvalidValueList = lValues.FindAll(x => !AllowedValues.Contains(x));
                    if (_lInvalidValueList.Count > 0)
                    {
                        throw new OptionException(this, "Jsou zadány chybné hodnoty: " + String.Join<T>(",", _lInvalidValueList) + ".");
                    }
                }
            }
            return lValues;
        }

        /// <summary>
        /// GetOptionValue calls this only when asked, so checking works only for options that
        /// override it, such as Obdobi.
        /// </summary>
        public virtual void CheckValue<T>(T aValue)
        {
            throw new NotImplementedException("Metoda 'CheckValue' pro Option '" + Name + "' není implementována.");
        }

    }
}
