/*
 * Defines two typed DataTables and static data-access methods for rows of adap_proc with typ 'z'.
 * Select and SelectOne build SQL, bind parameters through SqlPrikaz, read each column through
 * GetNullOrData and add display names from Pracovnik.TitulPrijmeniJmeno. JeKompletovan reads three
 * confirmation flags and answers yes or no. UpdateKompletace reads the stored row and checks it.
 * It then handles the first guarantor, the second guarantor, the mail to the superior and the
 * superior's own confirmation, in that order, so earlier writes stay in place when a later check
 * fails. Mail failures only change the error text.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Email;
using AlriDor.Obecne;
using AlriDor.Pozadavky;

// Správné pojmenování: ApProcesy - data vztahující se k procesům AP (tabulka Adap_proc)

namespace AlriDor.AP
{
	/// <summary>
	/// ApProcesy
	/// </summary>
	[Serializable]
	public class DataTableApProcesy : System.Data.DataTable
    {
		/// <summary>
		/// ApProcesy
		/// </summary>
        public DataTableApProcesy()
        {
			// Select and SelectOne write every column by name, so a renamed or removed column here
			// breaks both. Each _display column holds a formatted name for the person number in
			// the column before it.
			Columns.Add("id_proc", typeof(int)).Caption="Poř. číslo";
			Columns.Add("typ", typeof(string)).Caption="typ";
			Columns.Add("nazev", typeof(string)).Caption="Název";
			Columns.Add("os_cislo", typeof(decimal)).Caption="Zaměstnanec";
			// Has no caption; it gets either the resolved name or an empty string, never a
			// database null.
			Columns.Add("os_cislo_display",typeof(string));
			Columns.Add("zalozil", typeof(string)).Caption="Založil";
			Columns.Add("dat_zal", typeof(DateTime)).Caption="Dat. zal.";
			Columns.Add("id_pracmist", typeof(int)).Caption="Prac. míst.";
			Columns.Add("dat_zac", typeof(DateTime)).Caption="Dat. zač.";
			Columns.Add("dat_kon", typeof(DateTime)).Caption="Dat. kon.";
			Columns.Add("osc_nadrizeny", typeof(decimal)).Caption="Nadřízený";
			Columns.Add("osc_nadrizeny_display",typeof(string));
			Columns.Add("osc_garant", typeof(decimal)).Caption="Garanti";
			Columns.Add("osc_garant_display",typeof(string));
			Columns.Add("pkn", typeof(string)).Caption="PKN";
			Columns.Add("pkg", typeof(string)).Caption="PKG";
			Columns.Add("pkn_dat", typeof(DateTime)).Caption="pkn_dat";
			Columns.Add("pkg_dat", typeof(DateTime)).Caption="pkg_dat";

            // The second guarantor columns mirror osc_garant, pkg and pkg_dat, with their own
            // number, flag and date.
            Columns.Add("osc_garant2", typeof(decimal)).Caption = "osc_garant2";
            Columns.Add("osc_garant2_display", typeof(string));
            Columns.Add("pkg2", typeof(string)).Caption = "pkg2";
            Columns.Add("pkg2_dat", typeof(DateTime)).Caption = "pkg2_dat";

            // castka is only written to the database together with the superior's confirmation in
            // UpdateKompletace.
            Columns.Add("castka", typeof(decimal)).Caption = "Návrh nyvýšení mzdy";
        }

		/// <summary>
		/// Deserialization constructor that a [Serializable] DataTable subclass needs; it hands
		/// everything to the base class.
		/// </summary>
		protected DataTableApProcesy(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}

	/// <summary>
	/// ApProcesy
	/// </summary>
	[DataObject()]
	public class ApProcesy
	{
		/// <summary>
		/// Select_Adap_proc
		/// </summary>
		/// <param name="podm1">n:neukončené, u: ukončené, s:spolupracuje, j: nejsem spolu</param>
		[DataObjectMethodAttribute(DataObjectMethodType.Select)]
		public static DataTableApProcesy Select(string podm1)
		{
			DataTableApProcesy lData = new DataTableApProcesy();
			// Base filter: typ 'z', and the logged-in person is the employee, superior, first or
			// second guarantor, or one of the three cooperators on any adap_proc_p row of the
			// process. All @adc_oscis occurrences share one parameter.
			string lSqlPrikaz="SELECT id_proc, typ, nazev, os_cislo, zalozil, dat_zal, id_pracmist, dat_zac, dat_kon, osc_nadrizeny, osc_garant, pkn, pkg, pkn_dat, pkg_dat, osc_garant2, pkg2, pkg2_dat, castka FROM adap_proc WHERE typ = 'z' and ( os_cislo = @adc_oscis or osc_nadrizeny = @adc_oscis or osc_garant = @adc_oscis or osc_garant2 = @adc_oscis  or exists (select id_pol from adap_proc_p where id_proc = adap_proc.id_proc and (spolupr_zam=@adc_oscis or spolupr_zam2=@adc_oscis or spolupr_zam3=@adc_oscis )) ) ";
			// podm1 "u" keeps only rows with pkn '1'. "n", "s" and "j" keep rows where pkn is null
			// or '0'. Any other value, including null, adds no pkn filter, so every row that
			// passes the base filter is returned.
			if (podm1=="u") 
			{
				//ukončené procesy u kterých zverejnovaným vedoucím vydal závěr tj. zaškrtl pkn
				lSqlPrikaz+=" and pkn='1'";
			}
			else if (podm1=="n" || podm1=="s" || podm1=="j")
			{
				//Neukončené procesy zveřejněné vedoucím tj. pkn je null nebo 0
				lSqlPrikaz+=" and (pkn is null or pkn='0')";
			}
			//jen v tom případě že se jedná o procesy ve kterých jsem spolupracovník a pokude nemám vyplněu žádu, tak se pnt o pracovníkovo spoupracuje
			if (podm1=="s")
			{
				// "s" also requires at least one adap_proc_p row with an empty or null stav,
				// whoever the cooperators on that row are.
				lSqlPrikaz+=" and exists (select id_pol from adap_proc_p where id_proc = adap_proc.id_proc and (stav is NULL or stav=''))";
			}
			if (podm1=="j") 
			{
				// "j" requires the open adap_proc_p row to name the current person as a
				// cooperator. Example: the person is superior and the only open row has another
				// cooperator; the process appears under "s" but not under "j".
				lSqlPrikaz+=" and exists (select id_pol from adap_proc_p where id_proc = adap_proc.id_proc and (stav is NULL or stav='') and (spolupr_zam=@adc_oscis or spolupr_zam2=@adc_oscis or spolupr_zam3=@adc_oscis ))";
			}
			
			//Globals.OsCislo => Osoba, která je přihlášena do SH ASPI.
			decimal? lOsCislo=decimal.Zero;//cislo osoby
			// The single value bound here is Globals.OsCislo, so the result always depends on who
			// is logged in.
			ParametryPrikazu lParametry=new ParametryPrikazu();
			SqlPrikaz.AddInParametr(lParametry,"adc_oscis",System.Data.DbType.Decimal,Globals.OsCislo);
			// Provedení SQL Příkazu
			using (IDataReader lRSkup=SqlPrikaz.ExecuteReader(lSqlPrikaz, ref lParametry))
			{
				// Each reader row becomes one table row. The query has no ORDER BY, so row order
				// is whatever the database returns.
				while (lRSkup.Read()) 
				{
					// GetDecimal gives a nullable decimal here; the null check below chooses
					// between a name lookup and an empty display string.
					lOsCislo=GetNullOrData.GetDecimal(lRSkup,"os_cislo");
					DataRow lRadekDetailniUdaje=lData.NewRow();
						lRadekDetailniUdaje["id_proc"]=GetNullOrData.GetDbInt32(lRSkup,"id_proc");
						lRadekDetailniUdaje["typ"]=GetNullOrData.GetDbString(lRSkup,"typ",true);
						lRadekDetailniUdaje["nazev"]=GetNullOrData.GetDbString(lRSkup,"nazev",true);
						lRadekDetailniUdaje["os_cislo"]=lOsCislo;
						// One name lookup runs per row and per person column, so a large result
						// means many lookups.
						if (lOsCislo!=null)
						{
							lRadekDetailniUdaje["os_cislo_display"]=Pracovnik.TitulPrijmeniJmeno(lOsCislo.Value);
						}
						else
						{
							lRadekDetailniUdaje["os_cislo_display"]="";
						}
						lRadekDetailniUdaje["zalozil"]=GetNullOrData.GetDbString(lRSkup,"zalozil",true);
						lRadekDetailniUdaje["dat_zal"]=GetNullOrData.GetDbDateTime(lRSkup,"dat_zal");
						lRadekDetailniUdaje["id_pracmist"]=GetNullOrData.GetDbInt32(lRSkup,"id_pracmist");
						lRadekDetailniUdaje["dat_zac"]=GetNullOrData.GetDbDateTime(lRSkup,"dat_zac");
						lRadekDetailniUdaje["dat_kon"]=GetNullOrData.GetDbDateTime(lRSkup,"dat_kon");
						// GetDbDecimal returns an object; when it is not a boxed decimal, the
						// display column gets an empty string instead of a lookup.
						object lOsCisloOsobyNadrizen=GetNullOrData.GetDbDecimal(lRSkup,"osc_nadrizeny");
						lRadekDetailniUdaje["osc_nadrizeny"]=lOsCisloOsobyNadrizen;
						if (lOsCisloOsobyNadrizen is decimal)
						{
							lRadekDetailniUdaje["osc_nadrizeny_display"]=Pracovnik.TitulPrijmeniJmeno((decimal)lOsCisloOsobyNadrizen);
						}
						else
						{
							lRadekDetailniUdaje["osc_nadrizeny_display"]="";
						}
						object lOsCisloOsobyGarant=GetNullOrData.GetDbDecimal(lRSkup,"osc_garant");
						lRadekDetailniUdaje["osc_garant"]=lOsCisloOsobyGarant;
						if (lOsCisloOsobyGarant is decimal) 
						{
							lRadekDetailniUdaje["osc_garant_display"]=Pracovnik.TitulPrijmeniJmeno((decimal)lOsCisloOsobyGarant);
						}
						else
						{
							lRadekDetailniUdaje["osc_garant_display"]="";
						}
						lRadekDetailniUdaje["pkn"]=GetNullOrData.GetDbString(lRSkup,"pkn",true);
						lRadekDetailniUdaje["pkg"]=GetNullOrData.GetDbString(lRSkup,"pkg",true);
						lRadekDetailniUdaje["pkn_dat"]=GetNullOrData.GetDbDateTime(lRSkup,"pkn_dat");
						lRadekDetailniUdaje["pkg_dat"]=GetNullOrData.GetDbDateTime(lRSkup,"pkg_dat");

						object lOsCisloOsobyGarant2 = GetNullOrData.GetDbDecimal(lRSkup, "osc_garant2");
						lRadekDetailniUdaje["osc_garant2"] = lOsCisloOsobyGarant2;
						if (lOsCisloOsobyGarant2 is decimal)
						{
						    lRadekDetailniUdaje["osc_garant2_display"] = Pracovnik.TitulPrijmeniJmeno((decimal) lOsCisloOsobyGarant2);
						}
						else
						{
						    lRadekDetailniUdaje["osc_garant2_display"] = "";
						}
						lRadekDetailniUdaje["pkg2"] = GetNullOrData.GetDbString(lRSkup, "pkg2", true);
						lRadekDetailniUdaje["pkg2_dat"] = GetNullOrData.GetDbDateTime(lRSkup, "pkg2_dat");

						// The amount is copied as read; it is never formatted or checked here.
						lRadekDetailniUdaje["castka"] = GetNullOrData.GetDbDecimal(lRSkup, "castka");

                    lData.Rows.Add(lRadekDetailniUdaje);
				}
				// Closed explicitly before the using block disposes the reader.
				lRSkup.Close();
			}
			
			return lData; 
		}
		/// <summary>
		/// Id procesu
		/// </summary>
		/// <param name="id_proc">Id procesu</param>
		/// <returns>Data</returns>
		[DataObjectMethodAttribute(DataObjectMethodType.Select)]
		public static DataTableApProcesy SelectOne(int id_proc)
		{
			// Same row mapping as Select, but filtered only by id_proc and typ 'z'. It does not
			// check who is logged in and returns an empty table when no row matches.
			DataTableApProcesy lData=new DataTableApProcesy();
			string lSqlPrikaz = "SELECT id_proc, typ, nazev, os_cislo, zalozil, dat_zal, id_pracmist, dat_zac, dat_kon, osc_nadrizeny, osc_garant, pkn, pkg, pkn_dat, pkg_dat, osc_garant2, pkg2, pkg2_dat, castka FROM adap_proc WHERE typ = 'z' and id_proc=@id_proc";
			ParametryPrikazu lParametry=new ParametryPrikazu();
			SqlPrikaz.AddInParametr(lParametry,"id_proc",System.Data.DbType.Int32,id_proc);
			decimal? lOsCislo=0;//cislo osoby

			// Provedení SQL Příkazu
			using (IDataReader lRSkup=SqlPrikaz.ExecuteReader(lSqlPrikaz, ref lParametry))
			{
				// Every matching row is added; the method does not itself stop after one.
				while (lRSkup.Read()) 
				{
					lOsCislo=GetNullOrData.GetDecimal(lRSkup,"os_cislo");
					DataRow lRadek=lData.NewRow();
					lRadek["id_proc"]=GetNullOrData.GetDbInt32(lRSkup,"id_proc");
					lRadek["typ"]=GetNullOrData.GetDbString(lRSkup,"typ",true);
					lRadek["nazev"]=GetNullOrData.GetDbString(lRSkup,"nazev",true);
					lRadek["os_cislo"]=lOsCislo;
					if (lOsCislo!=null)
					{
						lRadek["os_cislo_display"]=Pracovnik.TitulPrijmeniJmeno(lOsCislo.Value);
					}
					else
					{
						lRadek["os_cislo_display"]="";
					}
					lRadek["zalozil"]=GetNullOrData.GetDbString(lRSkup,"zalozil",true);
					lRadek["dat_zal"]=GetNullOrData.GetDbDateTime(lRSkup,"dat_zal");
					lRadek["id_pracmist"]=GetNullOrData.GetDbInt32(lRSkup,"id_pracmist");
					lRadek["dat_zac"]=GetNullOrData.GetDbDateTime(lRSkup,"dat_zac");
					lRadek["dat_kon"]=GetNullOrData.GetDbDateTime(lRSkup,"dat_kon");
					object lOsCisloOsobyNadrizen=GetNullOrData.GetDbDecimal(lRSkup,"osc_nadrizeny");
					lRadek["osc_nadrizeny"]=lOsCisloOsobyNadrizen;
					if (lOsCisloOsobyNadrizen is decimal) 
					{
						lRadek["osc_nadrizeny_display"]=Pracovnik.TitulPrijmeniJmeno((decimal)lOsCisloOsobyNadrizen);
					}
					else
					{
						lRadek["osc_nadrizeny_display"]="";
					}
					object lOsCisloOsobyGarant=GetNullOrData.GetDbDecimal(lRSkup,"osc_garant");
					lRadek["osc_garant"]=lOsCisloOsobyGarant;
					if (lOsCisloOsobyGarant is decimal) 
					{
						lRadek["osc_garant_display"]=Pracovnik.TitulPrijmeniJmeno((decimal)lOsCisloOsobyGarant);
					}
					else
					{
						lRadek["osc_garant_display"]="";
					}
					lRadek["pkn"]=GetNullOrData.GetDbString(lRSkup,"pkn",true);
					lRadek["pkg"]=GetNullOrData.GetDbString(lRSkup,"pkg",true);
					lRadek["pkn_dat"]=GetNullOrData.GetDbDateTime(lRSkup,"pkn_dat");
					lRadek["pkg_dat"]=GetNullOrData.GetDbDateTime(lRSkup,"pkg_dat");

					object lOsCisloOsobyGarant2 = GetNullOrData.GetDbDecimal(lRSkup, "osc_garant2");
					lRadek["osc_garant2"] = lOsCisloOsobyGarant2;
					if (lOsCisloOsobyGarant2 is decimal)
					{
					    lRadek["osc_garant2_display"] = Pracovnik.TitulPrijmeniJmeno((decimal)lOsCisloOsobyGarant2);
					}
					else
					{
					    lRadek["osc_garant2_display"] = "";
					}
					lRadek["pkg2"] = GetNullOrData.GetDbString(lRSkup, "pkg2", true);
					lRadek["pkg2_dat"] = GetNullOrData.GetDbDateTime(lRSkup, "pkg2_dat");

					lRadek["castka"] = GetNullOrData.GetDbDecimal(lRSkup, "castka");

					lData.Rows.Add(lRadek);
				}
				lRSkup.Close();
			}
			return lData; 
		}

		/// <summary>
		/// Je kompletován
		/// </summary>
		public static bool JeKompletovan(int id_proc)
		{
			// Defaults of "0" mean "not confirmed"; they are replaced only when a row is read.
			string pkn = "0";
			string pkg = "0";
			string pkg2 = "0";
			// Unlike the selects, there is no typ filter, so any adap_proc row with this id is
			// checked.
			string lSqlSelect = "SELECT pkn, pkg, pkg2 from adap_proc WHERE id_proc=@id_proc";
			ParametryPrikazu lParametry=new ParametryPrikazu();
			SqlPrikaz.AddInParametr(lParametry,"id_proc",System.Data.DbType.Int32,id_proc);
			
			using (IDataReader reader=SqlPrikaz.ExecuteReader(lSqlSelect, ref lParametry))
			{
				// A missing row counts as completed. Example: an unknown id_proc returns true.
				if (!reader.Read()) return true;
				// Null flags are read as "0" through the default argument.
				pkn = GetNullOrData.GetString(reader, "pkn", "0", true);
			    pkg = GetNullOrData.GetString(reader, "pkg", "0", true);
			    pkg2 = GetNullOrData.GetString(reader, "pkg2", "0", true);
			}
			// Any one flag set to "1" is enough. Example: pkn "0", pkg "1", pkg2 "0" gives true,
			// so one guarantor's confirmation already counts as completed.
			return (pkn == "1" || pkg == "1" || pkg2 == "1");
		}

		/// <summary>
		/// Update kompletace
		/// </summary>
		[DataObjectMethodAttribute(DataObjectMethodType.Update)]
		public static bool UpdateKompletace (int id_proc, string pkn, string pkg, string pkg2, decimal? castka, ref string error)
		{
			decimal os_cislo;//Zamestnanec
			decimal osc_nadrizeny;//nadřízený
			decimal osc_garant;//Garant
            decimal osc_garant2;//Garant2
            string pkn_old;
		    string pkg_old;
		    string pkg2_old;
		    // Today's date (midnight) is used as the stamp for all three confirmations made in
		    // this call.
		    DateTime? pkn_dat = DateTime.Today;
			
			// Reads the stored people and flags to compare against the requested flags and the
			// current user.
			string lSqlSelect="SELECT os_cislo, osc_nadrizeny, osc_garant, osc_garant2, pkn, pkg, pkg2, dat_kon from adap_proc WHERE id_proc=@id_proc";
			ParametryPrikazu lParametry=new ParametryPrikazu();
			SqlPrikaz.AddInParametr(lParametry,"id_proc",System.Data.DbType.Int32,id_proc);
			// The reader is not in a using block; the finally at the end disposes it, so it stays
			// open during the updates below.
			IDataReader lRSkup=SqlPrikaz.ExecuteReader(lSqlSelect,lParametry);

			try
			{
				// Zkontroluje existenci jednoho řádku a načte data
				if(!lRSkup.Read())
				{
	                // No row means nothing is written; the caller gets false and a translated
	                // message.
	                error=ReadGlobalResource.ZmenaTextu("[%Nepodařilo načíst data z databáze%].");
	                return false;
				}
				// Uložení dat
                os_cislo=GetNullOrData.GetDecimal(lRSkup,"os_cislo",decimal.Zero);
                // Null person numbers become zero, so zero means "not set" in every check below.
                osc_nadrizeny=GetNullOrData.GetDecimal(lRSkup,"osc_nadrizeny",decimal.Zero);
		        osc_garant=GetNullOrData.GetDecimal(lRSkup,"osc_garant",decimal.Zero);
                osc_garant2 = GetNullOrData.GetDecimal(lRSkup, "osc_garant2", decimal.Zero);
		        // Null stored flags become "0", so a flag that was never set can still go from "0"
		        // to "1".
		        pkn_old=GetNullOrData.GetString(lRSkup,"pkn","0",true);
		        pkg_old=GetNullOrData.GetString(lRSkup,"pkg","0",true);
		        pkg2_old=GetNullOrData.GetString(lRSkup,"pkg2","0",true);

                DateTime? paDatVkladuDo = GetNullOrData.GetDateTime(lRSkup, "dat_kon");
                // An empty dat_kon, or one in year 1900, blocks every confirmation before anything
                // is written. Example: dat_kon 1900-01-01 returns false.
                if (!paDatVkladuDo.HasValue || paDatVkladuDo.Value.Year == 1900)
                {
                    error = ReadGlobalResource.ZmenaTextu("[%Nelze kompletovat: Není vyplněno datum ukončení AP%]!");
                    return false;
		        }

		        // Only a change from stored "0" to requested "1" acts. Passing "1" again, or "0",
		        // leaves pkg unchanged, because no branch ever clears a flag.
		        if (pkg_old == "0" && pkg == "1")
		        {
		            // kompletování garantem
		            if (osc_garant != Globals.OsCisloAktUserNeboZastupovany)
		            {
		                error =
		                    ReadGlobalResource.ZmenaTextu("[%Nemůžete provést kompletaci, nejste nastaven jako garant u tohoto AP%]!");
		                return false;
		            }
		            // Update
		            string lSqlPrikaz = "UPDATE adap_proc SET pkg=@pkg, pkg_dat=@pkg_dat WHERE id_proc=@id_proc";
		            lParametry = new ParametryPrikazu();
		            SqlPrikaz.AddInParametr(lParametry, "id_proc", System.Data.DbType.Int32, id_proc);
		            SqlPrikaz.AddInParametr(lParametry, "pkg_dat", System.Data.DbType.DateTime, pkn_dat);
		            SqlPrikaz.AddInParametr(lParametry, "pkg", System.Data.DbType.String, pkg);

                    SqlPrikaz.ExecuteNonQuery(lSqlPrikaz, ref lParametry, true);

		            // The second guarantor is mailed only when one is set and this call does not
		            // also confirm pkg2. A mail failure only replaces the error text and does not
		            // stop the method.
		            if (pkg_old == "0" && pkg == "1" && pkg2 == "0" && osc_garant2 > decimal.Zero)
		            {
		                try
		                {
		                    // An empty address skips the mail without any message.
		                    var lMailTo = Pracovnik.GetEmailDoPrace(osc_garant2).TrimNoNull();
		                    if (lMailTo.Length > 0)
		                    {
		                        TMailMessage oZpravaNadrizenemu = new TMailMessage(lMailTo,
		                            "Výzva ke kompletaci adaptačního plánu", "1. garant provedl potvrzení kompletace adaptačního plánu pro " + Pracovnik.TitulPrijmeniJmeno(os_cislo) + ", jste uveden jako 2. garant, proveďte kompletaci AP.", VariantaMailu.VyzvaAdresatovi);
		                        oZpravaNadrizenemu.Send();
		                        // error carries information even on success, so the caller should
		                        // show it whatever the return value.
		                        error = "Výzva ke kompletaci 2. garantovi byla odeslána na adresu " + lMailTo;
		                    }
		                }
		                catch (Exception ex)
		                {
		                    error = ReadGlobalResource.ZmenaTextu("[%Nepodařilo se odeslat výzvu ke kompletaci%]:") + ex.Message;
		                }
		            }
		        }
		        //druhý garant
		        if (pkg2_old == "0" && pkg2 == "1")
		        {
                    // kompletování garantem
		            if (osc_garant2 != Globals.OsCisloAktUserNeboZastupovany)
		            {
		                error =
		                    ReadGlobalResource.ZmenaTextu("[%Nemůžete provést kompletaci, nejste nastaven jako garant u tohoto AP%]!");
		                return false;
		            }

                    // Update
		            string lSqlPrikaz = "UPDATE adap_proc SET pkg2=@pkg2, pkg2_dat=@pkg2_dat WHERE id_proc=@id_proc";
		            lParametry = new ParametryPrikazu();
		            SqlPrikaz.AddInParametr(lParametry, "id_proc", System.Data.DbType.Int32, id_proc);
		            SqlPrikaz.AddInParametr(lParametry, "pkg2_dat", System.Data.DbType.DateTime, pkn_dat);
		            SqlPrikaz.AddInParametr(lParametry, "pkg2", System.Data.DbType.String, pkg2);

		            SqlPrikaz.ExecuteNonQuery(lSqlPrikaz, ref lParametry, true);

		            // Uses the pkg argument of this call, not the stored pkg_old, to decide
		            // whether the first guarantor is mailed.
		            if (pkg2_old == "0" && pkg2 == "1" && pkg == "0" && osc_garant > decimal.Zero)
		            {
		                try
		                {
		                    var lMailTo = Pracovnik.GetEmailDoPrace(osc_garant).TrimNoNull();
		                    if (lMailTo.Length > 0)
		                    {
		                        TMailMessage oZpravaNadrizenemu = new TMailMessage(lMailTo,
		                            "Výzva ke kompletaci adaptačního plánu", "2. garant provedl potvrzení kompletace adaptačního plánu pro " + Pracovnik.TitulPrijmeniJmeno(os_cislo) + ", jste uveden jako 1. garant, proveďte kompletaci AP.", VariantaMailu.VyzvaAdresatovi);
		                        oZpravaNadrizenemu.Send();
		                        error = ReadGlobalResource.ZmenaTextu("[%Výzva ke kompletaci 1. garantovi byla odeslána na adresu%] ") + lMailTo;
		                    }
		                }
		                catch (Exception ex)
		                {
		                    error = ReadGlobalResource.ZmenaTextu("[%Nepodařilo se odeslat výzvu ke kompletaci%]:") + ex.Message;
		                }
		            }
		        }

		        // && binds tighter than ||, so this runs when either guarantor confirmed in this
		        // call.
		        if (pkg_old =="0" && pkg=="1" || pkg2_old == "0" && pkg2 =="1")
		        {
		            // v případě že se změnila kompletace garantem nebo garantem2
		            if (osc_nadrizeny > decimal.Zero)
		            {
		                // The superior is mailed when there is no second guarantor or pkg2 is "1"
		                // in this call. Example: second guarantor set and pkg2 "0" means no mail
		                // yet; the second guarantor must confirm first.
		                if (osc_garant2 == decimal.Zero || pkg2 == "1")
		                {
		                    try
		                    {
		                        var lMailTo = Pracovnik.GetEmailDoPrace(osc_nadrizeny).TrimNoNull();
		                        if (lMailTo.Length > 0)
		                        {
		                            TMailMessage oZpravaNadrizenemu = new TMailMessage(lMailTo,
		                                "Výzva ke kompletaci adaptačního plánu", "Garant provedl potvrzení kompletace adaptačního plánu pro " + Pracovnik.TitulPrijmeniJmeno(os_cislo) + ", jste uveden jako nadřízený u tohoto AP, proveďte jeho kompletaci.", VariantaMailu.VyzvaAdresatovi);
		                            oZpravaNadrizenemu.Send();
		                            // A later message overwrites an earlier one, so only the last
		                            // mail result reaches the caller.
		                            error = ReadGlobalResource.ZmenaTextu("[%Výzva ke kompletaci nadřízenému byla odeslána na adresu%] ") + lMailTo;
		                        }
		                    }
		                    catch (Exception ex)
		                    {
		                        error = ReadGlobalResource.ZmenaTextu("[%Nepodařilo se odeslat výzvu ke kompletaci%]:") + ex.Message;
		                    }
		                }

		            }

		        }
		        
		        //kompletování vedoucím
		        if (pkn_old=="0" && pkn == "1")
		        {
                    // kompletování vedoucím
		            if (osc_nadrizeny != Globals.OsCisloAktUserNeboZastupovany)
		            {
		                error =
		                    ReadGlobalResource.ZmenaTextu("[%Nemůžete provést kompletaci, nejste nastaven jako nadřízený u tohoto AP%]!");
		                return false;
		            }

                    // Checks the stored pkg_old, so a guarantor confirmation in this same call
                    // does not unblock the superior. The second guarantor is not checked. Example:
                    // pkg_old "0" and osc_garant 5 returns false even with pkg "1", and the pkg
                    // update above stays written.
                    if (pkg_old == "0" && osc_garant!=decimal.Zero)
                    {
                        error = ReadGlobalResource.ZmenaTextu("[%Nelze potvrdit kompletaci AP vedoucím, dokud neprovede kompletaci garant%]!");
                        return false;
                    }
                    // Update
                    string lSqlPrikaz="UPDATE adap_proc SET pkn=@pkn, pkn_dat=@pkn_dat, castka=@castka WHERE id_proc=@id_proc";
					lParametry=new ParametryPrikazu();
					SqlPrikaz.AddInParametr(lParametry,"id_proc",System.Data.DbType.Int32,id_proc);
					SqlPrikaz.AddInParametr(lParametry,"pkn_dat",System.Data.DbType.DateTime,pkn_dat);
					SqlPrikaz.AddInParametr(lParametry, "pkn", System.Data.DbType.String, pkn);
					SqlPrikaz.AddInParametr(lParametry, "castka", System.Data.DbType.Decimal, castka);
                    
                    SqlPrikaz.ExecuteNonQuery(lSqlPrikaz, ref lParametry, true);
		        }
			}
			finally
			{
				// Runs on every early return too, so the select reader is always disposed.
				if (lRSkup != null)
				{
					lRSkup.Dispose();
				}
			}

			// True even when a mail failed; in that case error holds the failure text.
			return true;
		}
	}

    /// <summary>
    /// Typed table for adap_proc_p requirement rows, the same rows Select checks for cooperators
    /// and stav.
    /// </summary>
    [Serializable]
	public class DataTableApPozad : System.Data.DataTable
	{
        public DataTableApPozad()
        {
			Columns.Add("id_pol",typeof(int)).Caption="Id pol.";
			Columns.Add("id_sk",typeof(string)).Caption="Skupina";
			// id_sk_display and id_sk_visible have no captions.
			Columns.Add("id_sk_display",typeof(string));
			Columns.Add("id_sk_visible",typeof(bool));
			Columns.Add("id_proc",typeof(int)).Caption="id_proc";
			Columns.Add("typ",typeof(string)).Caption="Typ";
			Columns.Add("forma",typeof(string)).Caption="Forma";
			Columns.Add("id_osv",typeof(string)).Caption="id_osv";
			Columns.Add("id_osv_display",typeof(string));
			Columns.Add("nazev",typeof(string)).Caption="Název požadavku";
			Columns.Add("evaluace",typeof(string)).Caption="Evaluace";
			// Three cooperating-employee numbers; Select's SQL checks these three columns against
			// the logged-in person.
			Columns.Add("spolupr_zam",typeof(decimal)).Caption="Spolupracuje";
			Columns.Add("spolupr_zam2",typeof(decimal)).Caption="spolupr_zam2";
			Columns.Add("spolupr_zam3",typeof(decimal)).Caption="spolupr_zam3";
			Columns.Add("spolupr_lek",typeof(decimal)).Caption="spolupr_lek";
			Columns.Add("spolupr_ext",typeof(string)).Caption="spolupr_ext";
			Columns.Add("spolupracuji",typeof(string)).Caption="Spolupracují";
			Columns.Add("termin",typeof(int)).Caption="Termín";
			Columns.Add("termin_dny",typeof(int)).Caption="termin_dny";
			Columns.Add("termin_date",typeof(DateTime)).Caption="Termín";
			Columns.Add("vystup",typeof(string)).Caption="Výstup";
			// stav null or empty is what Select's "s" and "j" filters treat as an open
			// requirement.
			Columns.Add("stav",typeof(string)).Caption="Stav";
			Columns.Add("dat_spln",typeof(DateTime)).Caption="Dat. spln.";
			Columns.Add("pozn",typeof(string)).Caption="pozn";
			// Boolean flags with no caption and no database column of the same name in this file's
			// queries.
			Columns.Add("jsemNadrNeboGar",typeof(bool));
			Columns.Add("jsemSpolu",typeof(bool));
		}

		/// <summary>
		/// Deserialization constructor required for the [Serializable] subclass; it passes
		/// everything to the base.
		/// </summary>
		protected DataTableApPozad(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
