/*
 * Numeric single-value option whose Name is "TypVydeje" rather than the class name, so it is
 * exposed under that name. AllowedValues offers the integers 1 and 2.
 */
using System.Collections.Generic;

namespace AlriDor.PriveNor.Options
{
    class VydejPomucky : Option
    {
        public override List<object> AllowedValues
        {
            get
            {
                return new List<object>()
                {
                    1,
                    2
                };
            }
        }

        public override EDataType DataType
        {
            get
            {
                return EDataType.Number;
            }
        }

        public override bool IsListOfValues
        {
            get
            {
                return false;
            }
        }

        public override string Name
        {
            get
            {
                return "TypVydeje";
            }
        }
    }
}
