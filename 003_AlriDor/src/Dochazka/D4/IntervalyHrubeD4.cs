/*
 * Plain data holder for one raw attendance interval: start and optional end times, the ids of the
 * records they came from, start and optional end codes, duration, amount, free text and number
 * fields, a note, the operation, a request id and the external terminal. It has no logic of its
 * own.
 */
using AlriDor.Data;
using AlriDor.Funkce;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;

namespace AlriDor.Dochazka.D4
{
    public class IntervalyHrubeD4
    {
        public DateTime? CasOd { get; set; }
        public int? CasOdId { get; set; }
        public DateTime? CasDo { get; set; }
        public int? CasDoId { get; set; }
        public int KodStart { get; set; }
        public int? KodKonec { get; set; }
        public string PracStr { get; set; }
        public PrestavkyRucniUrceniGenerovani PrestavkyRucni { get; set; }
        public TimeSpan? Doba { get; set; }
        public TypDchZaznamu TypZaznamu { get; set; }
        public decimal? Castka { get; set; }
        public string CPole1 { get; set; }
        public string CPole2 { get; set; }
        public int? NPole1 { get; set; }
        public int? NPole2 { get; set; }
        public string Poznamka;
        public string Operace { get; set; }
        public int? IdPozadavku { get; set; }
        public string ExtTerminal { get; set; }
    }
}
