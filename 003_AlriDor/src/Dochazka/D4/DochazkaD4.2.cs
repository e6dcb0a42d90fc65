/*
 * Builds the surcharge recap by appending afternoon, night, Saturday, Sunday (or a merged weekend
 * item) and holiday entries to RekapitulacePriplatku, each only when its minutes are positive. The
 * merged weekend item is the exception and is added even at zero. Weekend minutes start from
 * per-day worked time in DataPoDnech. When IsEltavel and SpecModelyPriplatky are both set, they
 * are shifted by the interval lists returned by IntervalPredNocniSmenouEltavel and
 * IntervalyPoPulnociEltavel, grouped by the day the shift belongs to. Nothing here clears the
 * list, so repeated calls keep appending.
 */
using System;
using System.Linq;
using System.ServiceModel.Channels;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;

namespace AlriDor.Dochazka.D4
{
    public partial class DochazkaD4 : IDochazkaD4
    {


        public void CreateRekapitulaciPriplatku()
        {
            if (this.Odpoledni.TotalMinutes > 0)
            {
                DchRekapitulacePriplItem item = new DchRekapitulacePriplItem();
                item.Typ = DchCistyVykazTyp.podpoledni;
                item.Doba = this.Odpoledni;

                this.RekapitulacePriplatku.Add(item);
            }


            if (this.Nocni.TotalMinutes > 0)
            {
                DchRekapitulacePriplItem item = new DchRekapitulacePriplItem();
                item.Typ = DchCistyVykazTyp.pnocni;
                item.Doba = this.Nocni;

                this.RekapitulacePriplatku.Add(item);
            }
            DchRekapitulacePriplItem sobota = null;
            DchRekapitulacePriplItem nedele = null;


            // Both interval lists are fetched once up front and filtered by DenPrislSmeny weekday
            // in the blocks below.
            var smenySvVikendu0psMesiceNocniPrdMorning = this.IntervalPredNocniSmenouEltavel();
            var psNocniBezVikend0 = this.IntervalyPoPulnociEltavel(pouzeVikend: true);

            // Totals start at zero so a day without entitlement yields no item; the sums are cast
            // to int, truncating fractional minutes.
            int sTotal = 0;
            int nTotal = 0;
            //Sobota
            if (this.PriplatkyVikendoveSettings.PriplatekSobotaSettings.Narok)
            {
                sTotal = (int)this.DataPoDnech.Dny.Where(aa => aa.Den.DayOfWeek == DayOfWeek.Saturday).Sum(aa => aa.OdpracTS.TotalMinutes);

                if (this.IsEltavel && this.SpecModelyPriplatky)
                {
                    sTotal += psNocniBezVikend0.Where(aa => aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Friday).Sum(bb => (int)bb.DobaBezPrestavek);



                    // Example: 480 Saturday minutes, 120 from Friday shifts, 60 Saturday and 30
                    // Sunday pre-night minutes give 480 + 120 - 60 + 30 = 570.
                    sTotal -= smenySvVikendu0psMesiceNocniPrdMorning.Where(aa => aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Saturday).Sum(bb => (int)bb.DobaBezPrestavek);
                    sTotal += smenySvVikendu0psMesiceNocniPrdMorning.Where(aa => aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Sunday).Sum(bb => (int)bb.DobaBezPrestavek);
                }
            }




            //Nedele
            if (this.PriplatkyVikendoveSettings.PriplatekNedeleSettings.Narok)
            {
                nTotal = (int)this.DataPoDnech.Dny.Where(aa => aa.Den.DayOfWeek == DayOfWeek.Sunday).Sum(aa => aa.OdpracTS.TotalMinutes);

                if (this.IsEltavel && this.SpecModelyPriplatky)
                {
                    nTotal += smenySvVikendu0psMesiceNocniPrdMorning.Where(aa => aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Monday).Sum(bb => (int)bb.DobaBezPrestavek);



                    nTotal -= smenySvVikendu0psMesiceNocniPrdMorning.Where(aa => aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Sunday).Sum(bb => (int)bb.DobaBezPrestavek);
                    // Minutes of Saturday shifts from the after-midnight list move from the
                    // Saturday total to the Sunday total. This relies on the Saturday block having
                    // run first and happens only when Sunday entitlement is on.
                    int nededa = psNocniBezVikend0.Where(aa => aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Saturday).Sum(bb => (int)bb.DobaBezPrestavek);

                    sTotal -= nededa;
                    nTotal += nededa;

                    nTotal -= psNocniBezVikend0.Where(aa => aa.DenPrislSmeny.DayOfWeek == DayOfWeek.Sunday).Sum(bb => (int)bb.DobaBezPrestavek);
                }
            }


            // A zero or negative total, including one pushed below zero by the transfer above,
            // leaves the item null.
            if (sTotal > 0)
            {
                sobota = new DchRekapitulacePriplItem { Typ = DchCistyVykazTyp.psobota, Doba = TimeSpan.FromMinutes(sTotal) };
            }
            if (nTotal > 0)
            {
                nedele = new DchRekapitulacePriplItem { Typ = DchCistyVykazTyp.pnedele, Doba = TimeSpan.FromMinutes(nTotal) };
            }



            // When merging, a missing day counts as zero, so a pvikend item is added even when
            // both totals are zero.
            if (this.PriplatkyVikendoveSettings.SlouceniZobrvMS)
            {
                DchRekapitulacePriplItem item = new DchRekapitulacePriplItem();
                item.Typ = DchCistyVykazTyp.pvikend;
                item.Doba = TimeSpan.FromMinutes((sobota != null ? sobota.Doba.TotalMinutes : 0) + (nedele != null ? nedele.Doba.TotalMinutes : 0));
                this.RekapitulacePriplatku.Add(item);
            }
            else
            {
                if (sobota != null)
                {
                    this.RekapitulacePriplatku.Add(sobota);
                }
                if (nedele != null)
                {
                    this.RekapitulacePriplatku.Add(nedele);
                }
            }






            //Svátek
            double totalSvatkyPriplatek = this.DataPrimarni.Where(aa => aa.DenPrislSmeny >= this._od && aa.DenPrislSmeny <= this._do).Sum(aa => aa.SvatekIntervaly.TotalDuration.TotalMinutes);


            if (totalSvatkyPriplatek > 0)
            {
                DchRekapitulacePriplItem item = new DchRekapitulacePriplItem();
                item.Typ = DchCistyVykazTyp.psvatek;
                item.Doba = TimeSpan.FromMinutes(totalSvatkyPriplatek);
                this.RekapitulacePriplatku.Add(item);
            }
        }

    }
}
