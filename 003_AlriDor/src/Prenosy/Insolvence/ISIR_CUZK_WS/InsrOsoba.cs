/*
 * Six public fields; a default instance has null strings and DateTime.MinValue.
 */
using System;

namespace AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS
{
    public struct InsrOsoba
    {
        public string RC;

        public string SpisZnacka;

        public System.DateTime DatumZmeny;

        public string StavKonkurzu;

        public string RelevanceVysl;

        public string Operace;
    }
}
