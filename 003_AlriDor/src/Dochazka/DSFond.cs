/*
 * Produces a one-row DataTable with working days, holidays, their hours and the day and hour
 * totals for one employment relation, over the period from the given date to the date PosledniDen
 * returns for it. The public Retrieve overloads pack the person, relation number and date into
 * RetrieveArgs and pass them to the inherited Retrieve(args). DataBind reads the relation's
 * calendar type, shift, workloads and start and end dates through Prac_pom.GetPolozky, clips the
 * dates into the period and lets PracdnySvatky compute the figures. The column names declared by
 * GetSloupce are the keys DataBind writes and the ref-output overload reads.
 */
using System;
using System.Data;
using AlriDor.Funkce;
using AlriDor.Sestavy;
using AlriDor.Extensions;
using AlriDor.Data;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// datový zdroj pro sestavu Vykaz absence
    /// </summary>
    [Author("XY", "2009-06-26")]
	[System.ComponentModel.DataObject]
    public class DSFond : SestavaParent
    {
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public DataTable Retrieve(decimal os_cislo, DateTime obdobi)
		{
            RetrieveArgs args = new RetrieveArgs();
            args.OsCislo = os_cislo;
            // The relation number is looked up by Prac_pom.Platny_Pomer for the person at obdobi,
            // while the next overload takes it from the caller.
            Prac_pom.Platny_Pomer(os_cislo, obdobi, out short cislo_pdp_pom, out string dpl, out string machine_key);
            args.CisloPom = cislo_pdp_pom;
            args.DatumOd = obdobi;
            return Retrieve(args);
		}
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.OsCislo = os_cislo;
            args.CisloPom = cislo_pom;
            args.DatumOd = obdobi;

            return Retrieve(args);
        }

        public void Retrieve(decimal os_cislo, short cislo_pom, DateTime obdobi,
            ref decimal prac, ref decimal svat, ref decimal prhod, ref decimal svhod, 
            ref decimal celkemHod, ref decimal celkemDny)
        {
            // All six outputs are reset to zero first and only the first row is read. When the
            // table has no row, for example with a negative relation number or no calendar type,
            // the caller gets zeros rather than its earlier values.
            DataTable dt = Retrieve(os_cislo, cislo_pom, obdobi);

            prac = 0;
            svat = 0;
            prhod = 0;
            svhod = 0;
            celkemHod = 0;
            celkemDny = 0;
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                prac = Convert.ToDecimal(row["prac"]);
                svat = Convert.ToDecimal(row["svat"]);
                prhod = Convert.ToDecimal(row["prhod"]);
                svhod = Convert.ToDecimal(row["svhod"]);
                celkemDny = Convert.ToDecimal(row["celkemdny"]);
                celkemHod = Convert.ToDecimal(row["celkemhod"]);
            }
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // A negative relation number returns the table without adding any row.
            if (args.CisloPom < 0)
            {
                return Table;
            }
            DateTime ld_od_work = args.DatumOd;
            // ld_od_work to ld_do_work is the reporting period, and the relation's start and end
            // dates are clipped into it below.
            DateTime ld_do_work = ld_od_work.PosledniDen();
            Prac_pom.GetPolozky(args.OsCislo, args.CisloPom, new string[]
            {
                "typ_kal",
                "smena",
                "hod_uvazek",
                "zak_uvazek",
                "datum_nastupu",
                "datum_ukonc",
            }, ld_od_work, out object[] lo_work);

            var lb_typkal = GetNullOrData.GetInt16(lo_work[0]);
            // Without a calendar type nothing can be computed, so no row is added.
            if (lb_typkal == null)
            {
                return Table;
            }
            short? smena = GetNullOrData.GetInt16(lo_work[1]);
            decimal? hod_uvazek = GetNullOrData.GetDecimal(lo_work[2]);
            decimal? zak_uvazek = GetNullOrData.GetDecimal(lo_work[3]);
            DateTime ld_nastup_pom_work = default;
            if (lo_work[4] != null && lo_work[4] != (object)DBNull.Value)
            {
                var ldNastup = GetNullOrData.GetDateTime(lo_work[4]);
                ld_nastup_pom_work = ldNastup.Value;
            }
            // A start date before the period, or no start date (left at default), is raised to the
            // period start. For example, a start on 15.1. with the period from 1.2. computes from
            // 1.2.
            if (ld_nastup_pom_work < ld_od_work)
            {
                ld_nastup_pom_work = ld_od_work;
            }

            var ld_konec_work = ld_do_work;
            // An end date later than the period end is lowered to it, and with no end date the
            // period end is used.
            if(lo_work[5] != DBNull.Value && lo_work[5] != null)
            { 
                var ldKonec = GetNullOrData.GetDateTime(lo_work[5]);
                ld_konec_work = ldKonec.Value;

                if (ld_konec_work > ld_do_work)
                {
                    ld_konec_work = ld_do_work;
                }
            }

            DataRow nova_radka = Table.Rows.Add();

            if (lo_work[0] == DBNull.Value && lo_work[1] == DBNull.Value && lo_work[2] == DBNull.Value && lo_work[3] == DBNull.Value && lo_work[4] == DBNull.Value && lo_work[5] == DBNull.Value && lo_work[6] == DBNull.Value)
            {
                return Table;
            }                

            // Days and hours are computed only over the clipped range, from the calendar type,
            // shift and both workload values.
            var vyp = new PracdnySvatky(ld_nastup_pom_work, ld_konec_work, lb_typkal, smena, zak_uvazek, hod_uvazek);
            Funkce.StrPracdnySvatky str_vyp = vyp.Vypocet();

            nova_radka["prac"] = str_vyp.Prac;
            nova_radka["svat"] = str_vyp.Svat;
            nova_radka["prhod"] = str_vyp.Prhod;
            nova_radka["svhod"] = str_vyp.Svhod;
            // Both day counts are converted to int? before adding, so a null in either one gives a
            // null total.
            nova_radka["celkemdny"] = (int?)str_vyp.Prac + (int?)str_vyp.Svat;
            nova_radka["celkemhod"] = str_vyp.Prhod + str_vyp.Svhod;

            return Table;
        }

        /// <summary>
        /// Six decimal columns, whose names must match the keys written in DataBind and read by the
        /// ref-output Retrieve.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce
            {
                { "prac", typeof(decimal) },
                { "svat", typeof(decimal) },
                { "prhod", typeof(decimal) },
                { "svhod", typeof(decimal) },
                { "celkemdny", typeof(decimal) },
                { "celkemhod", typeof(decimal) },
            };
        }
    }
}
