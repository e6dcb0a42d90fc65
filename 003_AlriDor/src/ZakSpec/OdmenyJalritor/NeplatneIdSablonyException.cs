/*
 * Exception whose message is a fixed Czech sentence ending with the given parameter in single
 * quotes. A null parameter produces empty quotes, because string concatenation treats null as
 * empty.
 */
using System;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class NeplatneIdSablonyException:Exception
    {
        public NeplatneIdSablonyException(String aParametr) : base (_GetOptionExceptionMessage(aParametr)){ }

        private static String _GetOptionExceptionMessage(String aParametr){
            return _getExceptionMessage(aParametr);
        }
        private static string _getExceptionMessage(string parametr) {
            return "Neplatná hodnota parametru pro id šablony! hodnota: '" + parametr + "'.";
        }
    }
}
