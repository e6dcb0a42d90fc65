/*
 * Validates and writes employee payment records in the platby table, one row per payment with a
 * validity range from dat_od to dat_do, on top of the DataWrite base class that calls the
 * overridden hooks. InitialSettings prepares each operation, AddingInitialValue supplies the id of
 * new rows, and RowCheck and ItemCheck reject bad input before anything is written. PreGetData
 * turns the insertion and change date options into SQL conditions for reads. UpdateData replaces a
 * plain update with period-based versioning: it closes the current record and inserts a copy from
 * DatOd, or it ends, deletes or reopens a record through DatDo. Each change is logged through
 * DBArch and, for the current period, in the organizer table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.PriveNor.Options;
using AlriDor.Obecne;
using AlriDor.Funkce;
using AlriDor.PriveNor.Pickslist;

namespace AlriDor.PriveNor.DataGroups
{
	/// <summary>
	/// Each protected override is a hook of DataWrite; the base class decides when it runs, while
	/// the private helpers at the end serve UpdateData.
	/// </summary>
	public class Platby: DataWrite
	{
		private APIType _APIType;
		/// <summary>
		/// True only when the KONT_DUPL_PL parameter reads "a" in any letter case; a missing
		/// parameter gives null through the null-conditional, which compares false.
		/// </summary>
		private bool _rp_KontDuplPl;

		public Platby(APIType aAPIType) : base(aAPIType)
		{
			_APIType = aAPIType;
			
			// Only these four options are accepted for reads; PreGetData turns them into SQL
			// conditions, pairing the Od and Do options into one range each.
			AllowedOptionsForGetData = new List<string>
			{
				"VlozenoOd",
				"VlozenoDo",
				"ZmenenoOd",
				"ZmenenoDo"
			};
		}

		/// <summary>
		/// The "id" entry carries no value of its own and is filled in by AddingInitialValue, while
		/// "poradi = 0" carries its value in the text.
		/// </summary>
		public override List<string> InitialValues => new List<string>
			{
				"id",
				"poradi = 0"
			};

		public override string ItemGroup => "Platby";
		/// <summary>
		/// The single key column id is also what PreGetData passes when it builds the archive-based
		/// read conditions.
		/// </summary>
		public override List<string> KeyColumns => new List<string> { "id" };
		/// <summary>
		/// os_cislo is excluded from updates; UpdateData enforces the same rule on the split path
		/// by rejecting an OsCislo that differs from the stored one.
		/// </summary>
		public override List<string> NoUpdateColumns => new List<string> { "os_cislo" };
		public override List<string> SerialColumns => new List<string> { "c_dokladu" };

		protected override void InitialSettings()
		{
			// Every operation except Select drops the cached "AktObdobi" item; reads keep it.
			if (Operation != OperationType.Select) CacheInfo.RemoveItemFromCache("AktObdobi");
			_rp_KontDuplPl = Parametr_cti.Get("KONT_DUPL_PL")?.ToLower() == "a";
		}

		/// <summary>
		/// Only the automatic "id" item is handled: it gets the display name "Id" and the next
		/// value of the id sequence on platby, so every other item passes through unchanged.
		/// </summary>
		public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
		{
			// Automaticky přidávaná položka
			if (aItem.DbColumn == "id")
			{
				aItem.ItemName = "Id";
				var id = SqlPrikaz.NextVal("platby", "id", 1, false);  
				aItem.DbValue = id;
			}
		}

		protected override void RowCheck(InputData.DataRow aRow)
		{
			// The checks apply to updates only. The record's kod is looked up through the search
			// condition and falls back to 0 when nothing matches. A ciselnik row for that kod must
			// then have cis_alg or cis_alg2 between 120 and 199 inclusive; for example, cis_alg
			// 150 passes, while cis_alg 100 together with cis_alg2 200 is rejected.
			if (Operation == OperationType.Update)
			{
				// Kontrola, aby se měnila jen platba, jejíž kód má číslo algoritmu v rozmezí 120-199 (viz tabulka Ciselnik)
				var kod = SqlPrikaz.ExecuteScalarInt16("SELECT kod FROM platby WHERE " + SearchCondition.SQlWhereClauseWithoutParams, (short) 0);
				var pocetZaznamu = SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM ciselnik" +
					$" WHERE kod = {kod}" +
					" AND ((cis_alg >= 120 AND cis_alg <= 199) OR (cis_alg2 >= 120 AND cis_alg2 <= 199))", 0);

				if (pocetZaznamu == 0)
				{
					throw new RowException(aRow.RowNumber, "Může být zpracován pouze záznam mzdové položky s číslem algoritmu 120-199.", ErrCode.DataException);
				}

				// Pokud je předávaná položka 'DatDo' musí to být jediná předávaná položka.
				var isExistItemDatDo = aRow.GetItem("DatDo", true) != null;
				// UpdateData reads a DatDo item as a request to end the record or undo its ending,
				// so DatDo sent together with any other item is refused here. It also follows that
				// DatOd is never present on that path.
				if (isExistItemDatDo && aRow.Items.Count > 1)
				{
					throw new RowException(aRow.RowNumber, "Položka 'DatDo' určuje, že se má úkončit daná platba nebo její ukončení zrušit a nemůže být předána s jinými položkami.", ErrCode.DataException);
				}
			}
		}

		protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
		{
			// Položka 'Kod'.
			if (aItem.ItemName == "Kod")
			{
				var picksList = new PlatbyKod();
				// The code must be valid in the PlatbyKod pick list; CheckValidity raises its own
				// error when it is not.
				picksList.CheckValidity(aItem);                                                   
			}
			// Položka 'DatOd'.
			else if (aItem.ItemName == "DatOd")
			{
				var datum = aItem.GetValue(default(DateTime?));
				if (datum != null)
				{
					// A null DatOd skips both checks. Otherwise it must be the first of a month,
					// so the 15th is rejected, and it must not fall before the start of the
					// current period Globals.AktObdobi.
					var den = datum.Value.Day;             
					if (den != 1) 
					{
						throw new ItemException(aItem, "Musí být zadán první den daného období.", ErrCode.DataException);
					}
					if (datum.Value < Globals.AktObdobi)
					{
						throw new ItemException(aItem, "Nelze založit/měnit platbu pro uzavřené období.", ErrCode.DataException);
					}
				}
			}
			// Položka 'DatDo'.
			else if (aItem.ItemName == "DatDo")
			{
				// Only the value is read as a nullable date here; the rules for DatDo (last day of
				// a month, not too far in the past) are enforced in UpdateData.
				aItem.GetValue(default(DateTime?));
			}
			// Položka 'VychoziUcet'.
			else if (aItem.ItemName == "VychoziUcet")
			{
				var vychoziUcet = aItem.GetValue(default(string));
				// OsCislo and DatOd fall back to 0 and DateTime.MinValue when the row does not
				// carry them, and the queries below use those fallbacks as given.
				var osCislo = aRow.GetItemValue("OsCislo", decimal.Zero, true);
				var datOd = aRow.GetItemValue("DatOd", DateTime.MinValue, true);
				if (vychoziUcet == "a")
				{
					// A default account flagged "a" is refused when the employee already has a row
					// with vychozi_ucet = 'a' whose range covers DatOd. A NULL dat_od or dat_do
					// counts as an open bound.
					var countVychozichUctu = SqlPrikaz.ExecuteScalarInt16("SELECT count(*) FROM platby" +
												$" WHERE os_cislo = {osCislo} AND vychozi_ucet = 'a'" +
												" AND (dat_od IS NULL OR dat_od <= " + SqlPrikaz.ValueToString(datOd) + ")" +
												" AND (dat_do IS NULL OR dat_do >= " + SqlPrikaz.ValueToString(datOd) + ")", (short) 0); 
					if (countVychozichUctu > 0)
					{
						throw new ItemException(aItem, "U zaměstnance již existuje jiný výchozí účet.", ErrCode.DataException);
					}
				}
			}
			// Položka 'MesCastka'.
			else if (aItem.ItemName == "MesCastka")
			{
				var mesCastka = aItem.GetValue(default(decimal));
				var osCislo = aRow.GetItemValue("OsCislo", decimal.Zero, true);
				var datOd = aRow.GetItemValue("DatOd", DateTime.MinValue, true);
				// 99999 is the sentinel amount named cNulovaCastka in UpdateData; the error text
				// calls it the remainder of the wage. Any other amount is not checked.
				if (mesCastka == 99999)
				{
					var kod = aRow.GetItemValue("Kod", (short)0, true);
					var cisAlg = SqlPrikaz.ExecuteScalarInt16("SELECT cis_alg FROM ciselnik" +
                               $" WHERE kod = {kod}", (short) 0);
					// The clash check runs only when the code's cis_alg is 120 or more and the
					// code is not 995. It rejects the item when another 99999 row of a code with
					// cis_alg of at least 120 already covers DatOd for the same employee. A
					// missing ciselnik row gives cis_alg 0, and the check is skipped.
					if (cisAlg >= 120 && kod != 995)
					{
						var countZavedenychZbytku = SqlPrikaz.ExecuteScalarInt16("SELECT count(*) FROM platby p, ciselnik c" +
								        $" WHERE p.os_cislo = {osCislo} AND p.mes_castka = 99999" +
								        " AND (p.dat_od IS NULL OR p.dat_od <= " + SqlPrikaz.ValueToString(datOd) + ")" +
								        " AND (p.dat_do IS NULL OR p.dat_do >= " + SqlPrikaz.ValueToString(datOd) + ")" +
										" AND c.kod = p.kod AND c.cis_alg >= 120", (short) 0); 
						if (countZavedenychZbytku > 0)
						{
							throw new ItemException(aItem, "Zbytek mzdy se již sráží v zavedené platbě.", ErrCode.DataException);
						}
					}
				}
			}
		}

		protected override void PreGetData()
		{
			// A read may carry one or both ends of each range, and a single option is enough to
			// add the condition; the missing end is passed as null.
			var optionVlozenoOd = (VlozenoOd) Options.GetOption("VlozenoOd", false);	
			var optionVlozenoDo = (VlozenoDo) Options.GetOption("VlozenoDo", false);	
			if ((optionVlozenoOd != null) || (optionVlozenoDo != null))
			{
				// Inserted records are looked up in the archive by the key columns only, so no
				// column list is passed.
				string SQLcondition = Options.GetDbarchPodminkaDleDBZmeny(OperationType.Insert, Table,
					optionVlozenoOd?.GetValue<DateTime?>(), optionVlozenoDo?.GetValue<DateTime?>(), KeyColumns, null);
				Options.AddSQLCondition(SQLcondition);
			}

			var optionZmenenoOd = (ZmenenoOd) Options.GetOption("ZmenenoOd", false);	
			var optionZmenenoDo = (ZmenenoDo) Options.GetOption("ZmenenoDo", false);	
			if ((optionZmenenoOd != null) || (optionZmenenoDo != null))
			{
				// For changed records the database columns of the items being read are passed too,
				// converted to a List of object as the method signature needs.
				List<object> columns = ReadItems.Select(x => x.DbColumn).ToList().ConvertAll(x => (object)x);
				string SQLcondition = Options.GetDbarchPodminkaDleDBZmeny(OperationType.Update, Table,
					optionZmenenoOd?.GetValue<DateTime?>(), optionZmenenoDo?.GetValue<DateTime?>(), KeyColumns, columns);
				Options.AddSQLCondition(SQLcondition);
			}
		}

		/// <summary>
		/// The result is the number of changed records: 0 for a row with only DatOd, for a search
		/// that finds no record, for a closing with no other change, or for a reopening that needs
		/// nothing; 1 after a split insert or a reopening; otherwise the count from the delete, the
		/// update or the base update.
		/// </summary>
		protected override int UpdateData(InputData.DataRow aRow, SearchCondition aSearchCondition)
		{
		    const int cNulovaCastka = 99999;
			// Přes položky 'DatOd', 'DatDo' lze platbu změnit od daného období, ukončit nebo její ukončení zrušit.
			if ((aRow.Items.Count == 1) && (aRow.GetItem("DatOd", true) != null)) 
				return 0;
			var tableName = "platby";
			int oldId;
			short? oldKod = null, newKod = null;
			int oldCDokladu, newCDokladu;
			decimal oldOsCislo;
			decimal? oldCelkCastka, newCelkCastka, oldZbyvCastka, newZbyvCastka, oldMesCastka, newMesCastka, oldPrechCastka, oldMimorSplatka, newMimorSplatka;
			DateTime oldDatOd;
			DateTime? oldDatDo;
			string oldDeponovat, newDeponovat, oldCisloPlatby, newCisloPlatby, oldKonstSymb, newKonstSymb, oldVarSymb, newVarSymb;
			string oldSpecSymb, newSpecSymb, oldCisloBanky, newCisloBanky, oldJmenoPrij, newJmenoPrij, oldUlice, newUlice, oldMisto, newMisto;
			string oldPsc, newPsc, oldSpecAdresata, newSpecAdresata, oldEvCislo, newEvCislo, oldPoznamka, newPoznamka, oldIban, newIban, oldSwift, newSwift;
			string oldOpraJmeno, newOpraJmeno, oldOpraUlice, newOpraUlice, oldOpraCislo, newOpraCislo, oldOpraMisto, newOpraMisto, oldOpraPsc, newOpraPsc, oldDeti, newDeti;
			DateTime? oldDatDoruc, newDatDoruc, oldDatPrmoc, newDatPrmoc, oldDepOdeslano, newDepOdeslano;
			string oldEuJmeno, newEuJmeno, oldEuUlice, newEuUlice, oldEuCislo, newEuCislo, oldEuMisto, newEuMisto, oldEuPsc, newEuPsc;
			string oldDepZaplaceno, newDepZaplaceno, oldNahradaZam, newNahradaZam, oldSrazitDpp, newSrazitDpp, oldVychoziUcet, newVychoziUcet;
			short? oldPoradi, newPoradi;
			// Without a DatOd item the change date is the start of the current period. This is
			// always the case on the DatDo path, because RowCheck forbids other items there.
			DateTime datOd = aRow.GetItemValue("DatOd", Globals.AktObdobi, true);
			DateTime? datDo = null;
			int? oldBankSpojOdkud, newBankSpojOdkud;
			// Read once, so every archive entry written by this call records the same caller name.
			string callFuction = DBArch.GetNameCallFunction();
			// Every column of the matched record is read, and each value goes into both an old and
			// a new variable. The new one keeps the stored value unless an input item overrides
			// it, so the inserted copy carries unchanged columns forward.
			using (var reader = SqlPrikaz.ExecuteReader("SELECT id, kod, os_cislo, dat_od, dat_do, c_dokladu," +
                                         " celk_castka, zbyv_castka, mes_castka, prech_castka, mimor_splatka, deponovat, poradi, cislo_platby, konst_symb, var_symb, spec_symb," +
                                         " cislo_banky, jmeno_prij, ulice, misto, psc, spec_adresata, ev_cislo, poznamka, iban, swift, bank_spoj_odkud, opr_jmeno, opr_ulice, opr_cislo," +
                                         " opr_misto, opr_psc, deti, dat_doruc, dat_prmoc, eu_jmeno, eu_ulice, eu_cislo, eu_misto, eu_psc, dep_odeslano, dep_zaplaceno," +
                                         " nahrada_zam, srazit_dpp, vychozi_ucet" +
                                         " FROM platby WHERE " + aSearchCondition.SQlWhereClauseWithoutParams, null))
			{
				if (reader.Read())
				{
					// The .Value calls on id, kod, dat_od, os_cislo, c_dokladu, mes_castka and
					// poradi expect those columns to be non-NULL; a NULL there throws
					// InvalidOperationException.
					oldId = GetNullOrData.GetInt32(reader, "id").Value;  
					oldKod = newKod = GetNullOrData.GetInt16(reader, "kod").Value;  
					oldDatOd = GetNullOrData.GetDateTime(reader, "dat_od").Value;
					oldDatDo = GetNullOrData.GetDateTime(reader, "dat_do");
					oldOsCislo = GetNullOrData.GetDecimal(reader, "os_cislo").Value; 
					oldCDokladu = newCDokladu = GetNullOrData.GetInt32(reader, "c_dokladu").Value;
					oldCelkCastka = newCelkCastka = GetNullOrData.GetDecimal(reader, "celk_castka");
					oldZbyvCastka = newZbyvCastka = GetNullOrData.GetDecimal(reader, "zbyv_castka");
					oldMesCastka = newMesCastka = GetNullOrData.GetDecimal(reader, "mes_castka").Value;
					oldPrechCastka = GetNullOrData.GetDecimal(reader, "prech_castka");
					oldMimorSplatka = newMimorSplatka = GetNullOrData.GetDecimal(reader, "mimor_splatka");
					oldDeponovat = newDeponovat = GetNullOrData.GetString(reader, "deponovat");
					oldPoradi = newPoradi = GetNullOrData.GetInt16(reader, "poradi").Value;
					oldCisloPlatby = newCisloPlatby = GetNullOrData.GetString(reader, "cislo_platby");
					oldKonstSymb = newKonstSymb = GetNullOrData.GetString(reader, "konst_symb");
					oldVarSymb = newVarSymb = GetNullOrData.GetString(reader, "var_symb");
					oldSpecSymb = newSpecSymb = GetNullOrData.GetString(reader, "spec_symb");
					oldCisloBanky = newCisloBanky = GetNullOrData.GetString(reader, "cislo_banky");
					oldJmenoPrij = newJmenoPrij = GetNullOrData.GetString(reader, "jmeno_prij");
					oldUlice = newUlice = GetNullOrData.GetString(reader, "ulice");
					oldMisto = newMisto = GetNullOrData.GetString(reader, "misto");
					oldPsc = newPsc = GetNullOrData.GetString(reader, "psc");
					oldSpecAdresata = newSpecAdresata = GetNullOrData.GetString(reader, "spec_adresata");
					oldEvCislo = newEvCislo = GetNullOrData.GetString(reader, "ev_cislo");
					oldPoznamka = newPoznamka = GetNullOrData.GetString(reader, "poznamka");
					oldIban = newIban = GetNullOrData.GetString(reader, "iban");
					oldSwift = newSwift = GetNullOrData.GetString(reader, "swift");
					oldBankSpojOdkud = newBankSpojOdkud = GetNullOrData.GetInt32(reader, "bank_spoj_odkud");
					oldOpraJmeno = newOpraJmeno = GetNullOrData.GetString(reader, "opr_jmeno");
					oldOpraUlice = newOpraUlice = GetNullOrData.GetString(reader, "opr_ulice");
					oldOpraCislo = newOpraCislo = GetNullOrData.GetString(reader, "opr_cislo");
					oldOpraMisto = newOpraMisto = GetNullOrData.GetString(reader, "opr_misto");
					oldOpraPsc = newOpraPsc = GetNullOrData.GetString(reader, "opr_psc");
					oldDeti = newDeti = GetNullOrData.GetString(reader, "deti");
					oldDatDoruc = newDatDoruc = GetNullOrData.GetDateTime(reader, "dat_doruc");
					oldDatPrmoc = newDatPrmoc = GetNullOrData.GetDateTime(reader, "dat_prmoc");
					oldEuJmeno = newEuJmeno = GetNullOrData.GetString(reader, "eu_jmeno");
					oldEuUlice = newEuUlice = GetNullOrData.GetString(reader, "eu_ulice");
					oldEuCislo = newEuCislo = GetNullOrData.GetString(reader, "eu_cislo");
					oldEuMisto = newEuMisto = GetNullOrData.GetString(reader, "eu_misto");
					oldEuPsc = newEuPsc = GetNullOrData.GetString(reader, "eu_psc");
					oldDepOdeslano = newDepOdeslano = GetNullOrData.GetDateTime(reader, "dep_odeslano");
					oldDepZaplaceno = newDepZaplaceno = GetNullOrData.GetString(reader, "dep_zaplaceno");
					oldNahradaZam = newNahradaZam = GetNullOrData.GetString(reader, "nahrada_zam");
					oldSrazitDpp = newSrazitDpp = GetNullOrData.GetString(reader, "srazit_dpp");
					oldVychoziUcet = newVychoziUcet = GetNullOrData.GetString(reader, "vychozi_ucet");
				}
				else return 0;
			}
			// Without DatDo the update is a split: the current record is closed the day before
			// DatOd and a changed copy starts at DatOd.
			if (aRow.GetItem("DatDo", true) == null)
			{  
				// Záznam platný k datu 'DatOd' musí být ten, který vyhovuje vyhledávací podmínce.
				var prechoziId = SqlPrikaz.ExecuteScalarInt32("SELECT id FROM platby WHERE dat_od <= " + SqlPrikaz.ValueToString(datOd) + 
				                                                       " AND (dat_do > " + SqlPrikaz.ValueToString(datOd) + " OR dat_do IS NULL) AND "+ SearchCondition.SQlWhereClauseWithoutParams, 0); 
				if (oldId != prechoziId)
				{
					throw new RowException(aRow.RowNumber, $"Id={prechoziId}. Datum 'DatOd={datOd:yyyy-MM-dd}' nenáleží záznamu dle vyhledávací podmínky.", ErrCode.DataException);
				}
				// Pokud je datum změny shodné s datem počátku platby, stačí platbu jen změnit a archiv se řeší
				// v metodě pro základní změnu.
				if (oldDatOd == datOd)
				{
					var pocetZmen = base.UpdateData(aRow, aSearchCondition);
					if (pocetZmen > 1) _ZapisDoOrganizeru(oldOsCislo, datOd);
					return pocetZmen;
				}

				// Closing on the day before the new start keeps the two ranges adjacent and not
				// overlapping; a DatOd on the 1st of March gives dat_do on the last day of
				// February.
				var newDatDo = datOd.AddDays(-1);
				SqlPrikaz.ExecuteNonQuery($@"UPDATE platby SET dat_do = {SqlPrikaz.ValueToString(newDatDo)}" +
									$" WHERE os_cislo = {oldOsCislo} AND id = {oldId}", false, null);
				// This archive entry names the old record by its id; the condition is rebuilt for
				// the new id after the insert.
				var condition = $"os_cislo={oldOsCislo} and id={oldId} and kod={oldKod}";
				DBArch.Insert(tableName, "dat_do", _UpravHodnotu(oldDatDo), _UpravHodnotu(newDatDo), condition, callFuction);

				// Zjištění, zda jsou předány změny dalších položek.
				bool jsouJineZmeny = false;
				// Only the items listed below are taken over, and each one that differs from the
				// stored value marks a real change. Other items, such as the address columns, keep
				// their stored values in the copy.
				foreach (var item in aRow.Items)
				{
					if (item.ItemName == "OsCislo")
					{
						var nova_hodnota = item.GetValue(decimal.Zero);
						if (oldOsCislo != nova_hodnota)
						{
							throw new RowException(aRow.RowNumber, $"Osoní číslo 'OsCislo={nova_hodnota}' nenáleží záznamu dle vyhledávací podmínky.", ErrCode.DataException);
						}
					}
					else if (item.ItemName == "Kod")
					{
						newKod = item.GetValue((short)0);
						if (!_IsSameValue(newKod, oldKod)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "CelkCastka")
					{
						newCelkCastka = item.GetValue(default(decimal?));
						if (!_IsSameValue(newCelkCastka, oldCelkCastka)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "ZbyvCastka")
					{
						newZbyvCastka = item.GetValue(default(decimal?));
						if (!_IsSameValue(newZbyvCastka, oldZbyvCastka)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "MesCastka")
					{
						newMesCastka = item.GetValue(decimal.Zero);
						if (!_IsSameValue(newMesCastka, oldMesCastka)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "Poradi")
					{
						newPoradi = item.GetValue((short)0);
						if (!_IsSameValue(newPoradi, oldPoradi)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "CisloPlatby")
					{
						newCisloPlatby = item.GetValue(default(string));
						if (!_IsSameValue(newCisloPlatby, oldCisloPlatby)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "KonstSymb")
					{
						newKonstSymb = item.GetValue(default(string));
						if (!_IsSameValue(newKonstSymb, oldKonstSymb)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "VarSymb")
					{
						newVarSymb = item.GetValue(default(string));
						if (!_IsSameValue(newVarSymb, oldVarSymb)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "SpecSymb")
					{
						newSpecSymb = item.GetValue(default(string));
						if (!_IsSameValue(newSpecSymb, oldSpecSymb)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "CisloBanky")
					{
						newCisloBanky = item.GetValue(default(string));
						if (!_IsSameValue(newCisloBanky, oldCisloBanky)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "Iban")
					{
						newIban = item.GetValue(default(string));
						if (!_IsSameValue(newIban, oldIban)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "Swift")
					{
						newSwift = item.GetValue(default(string));
						if (!_IsSameValue(newSwift, oldSwift)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "EvCislo")
					{
						newEvCislo = item.GetValue(default(string));
						if (!_IsSameValue(newEvCislo, oldEvCislo)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "Poznamka")
					{
						newPoznamka = item.GetValue(default(string));
						if (!_IsSameValue(newPoznamka, oldPoznamka)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "DatDo")
					{
						datDo = item.GetValue(default(DateTime?));
						if (!_IsSameValue(datDo, datDo)) jsouJineZmeny = true;
					}
					else if (item.ItemName == "VychoziUcet")
					{
						newVychoziUcet = item.GetValue(default(string));
						if (!_IsSameValue(newVychoziUcet, oldVychoziUcet)) jsouJineZmeny = true;
					}
				}
				// With nothing else changed, the old record stays closed at newDatDo and no copy
				// is inserted, even though dat_do has already been written.
				if (!jsouJineZmeny)
				{
					return 0; // Platba ukončena.
				}

				// The {0} slot is left for InsertWithSerial, which is given the table and the id
				// column. prech_castka is not in this column list, so the copy does not carry it
				// over.
				const string sqlAdd = "INSERT INTO platby (id, os_cislo, kod, c_dokladu, celk_castka, zbyv_castka, cislo_platby, cislo_banky, var_symb, konst_symb, spec_symb, mes_castka, mimor_splatka, deponovat, poradi, " +
				                              "jmeno_prij, ulice, misto, psc, spec_adresata, ev_cislo, poznamka, iban, swift, dat_od, dat_do, bank_spoj_odkud, opr_jmeno, opr_ulice, opr_cislo, opr_misto, opr_psc, deti, " +
				                              "dat_doruc, dat_prmoc, eu_jmeno, eu_ulice, eu_cislo, eu_misto, eu_psc, dep_odeslano, dep_zaplaceno, nahrada_zam, srazit_dpp, vychozi_ucet) VALUES " +
				                              "({0}, @osCislo, @kod, @cDokladu, @celkCastka, @zbyvCastka, @cisloPlatby, @cisloBanky, @varSymb, @konstSymb, @specSymb, @mesCastka, @mimorSplatka, @deponovat, @poradi, @jmenoPrij, " +
				                              "@ulice, @misto, @psc, @specAdresata, @evCislo, @poznamka, @iban, @swift, @datOd, @datDo, @bankSpojOdkud, @oprJmeno, @oprUlice, @oprCislo, @oprMisto, @oprPsc, @deti, " +
				                              "@datDoruc, @datPrmoc, @euJmeno, @euUlice, @euCislo, @euMisto, @euPsc, @depOdeslano, @depZaplaceno, @nahradaZam, @srazitDpp, @vychoziUcet)";
				// os_cislo always comes from the stored record, dat_od is the change date, and
				// datDo is still null on this path because a DatDo item would have sent the row to
				// the other branch, so the copy is open-ended.
				var paramsAdd = new ParametryPrikazu
				{
					new VelmeZo("osCislo", DbType.Decimal, oldOsCislo),
					new VelmeZo("kod", DbType.Int16, newKod),
					new VelmeZo("cDokladu", DbType.Int32, newCDokladu),
					new VelmeZo("celkCastka", DbType.Decimal, newCelkCastka),
					new VelmeZo("zbyvCastka", DbType.Decimal, newZbyvCastka),
					new VelmeZo("cisloPlatby", DbType.String, newCisloPlatby),
					new VelmeZo("cisloBanky", DbType.String, newCisloBanky),
					new VelmeZo("varSymb", DbType.String, newVarSymb),
					new VelmeZo("konstSymb", DbType.String, newKonstSymb),
					new VelmeZo("specSymb", DbType.String, newSpecSymb),
					new VelmeZo("mesCastka", DbType.Decimal, newMesCastka),
					new VelmeZo("mimorSplatka", DbType.Decimal, newMimorSplatka),
					new VelmeZo("deponovat", DbType.String, newDeponovat),
					new VelmeZo("poradi", DbType.Int16, newPoradi),
					new VelmeZo("jmenoPrij", DbType.String, newJmenoPrij),
					new VelmeZo("ulice", DbType.String, newUlice),
					new VelmeZo("misto", DbType.String, newMisto),
					new VelmeZo("psc", DbType.String, newPsc),
					new VelmeZo("specAdresata", DbType.String, newSpecAdresata),
					new VelmeZo("evCislo", DbType.String, newEvCislo),
					new VelmeZo("poznamka", DbType.String, newPoznamka),
					new VelmeZo("iban", DbType.String, newIban),
					new VelmeZo("swift", DbType.String, newSwift),
					new VelmeZo("datOd", DbType.Date, datOd),
					new VelmeZo("datDo", DbType.Date, datDo),
					new VelmeZo("bankSpojOdkud", DbType.Int32, newBankSpojOdkud),
					new VelmeZo("oprJmeno", DbType.String, newOpraJmeno),
					new VelmeZo("oprUlice", DbType.String, newOpraUlice),
					new VelmeZo("oprCislo", DbType.String, newOpraCislo),
					new VelmeZo("oprMisto", DbType.String, newOpraMisto),
					new VelmeZo("oprPsc", DbType.String, newOpraPsc),
					new VelmeZo("deti", DbType.String, newDeti),
					new VelmeZo("datDoruc", DbType.Date, newDatDoruc),
					new VelmeZo("datPrmoc", DbType.Date, newDatPrmoc),
					new VelmeZo("euJmeno", DbType.String, newEuJmeno),
					new VelmeZo("euUlice", DbType.String, newEuUlice),
					new VelmeZo("euCislo", DbType.String, newEuCislo),
					new VelmeZo("euMisto", DbType.String, newEuMisto),
					new VelmeZo("euPsc", DbType.String, newEuPsc),
					new VelmeZo("depOdeslano", DbType.Date, newDepOdeslano),
					new VelmeZo("depZaplaceno", DbType.Date, newDepZaplaceno),
					new VelmeZo("nahradaZam", DbType.String, newNahradaZam),
					new VelmeZo("srazitDpp", DbType.String, newSrazitDpp),
					new VelmeZo("vychoziUcet", DbType.String, newVychoziUcet)
				};
				// The returned id of the new record goes into the archive condition, which keeps
				// the old kod even when the code changed.
				var id = SqlPrikaz.InsertWithSerial(sqlAdd, tableName, "id", true, paramsAdd);
				condition = $"os_cislo={oldOsCislo} and id={id} and kod={oldKod}";
				// A column is archived whenever its new value is non-null, including values
				// carried over unchanged, and the new value is paired with the stored one; null
				// new values are not logged.
				if (newKod != null) DBArch.Insert(tableName, "kod", _UpravHodnotu(oldKod), _UpravHodnotu(newKod), condition, callFuction);
				if (newCelkCastka != null) DBArch.Insert(tableName, "celk_castka", _UpravHodnotu(oldCelkCastka), _UpravHodnotu(newCelkCastka), condition, callFuction);
				if (newZbyvCastka != null) DBArch.Insert(tableName, "zbyv_castka", _UpravHodnotu(oldZbyvCastka), _UpravHodnotu(newZbyvCastka), condition, callFuction);
				if (newMesCastka != null) DBArch.Insert(tableName, "mes_castka", _UpravHodnotu(oldMesCastka), _UpravHodnotu(newMesCastka), condition, callFuction);
				if (newMimorSplatka != null) DBArch.Insert(tableName, "mimor_splatka", _UpravHodnotu(oldMimorSplatka), _UpravHodnotu(newMimorSplatka), condition, callFuction);
				if (newDeponovat != null) DBArch.Insert(tableName, "deponovat", _UpravHodnotu(oldDeponovat), _UpravHodnotu(newDeponovat), condition, callFuction);
				if (newPoradi != null) DBArch.Insert(tableName, "poradi", _UpravHodnotu(oldPoradi), _UpravHodnotu(newPoradi), condition, callFuction);
				if (newCisloPlatby != null) DBArch.Insert(tableName, "cislo_platby", _UpravHodnotu(oldCisloPlatby), _UpravHodnotu(newCisloPlatby), condition, callFuction);
				if (newKonstSymb != null) DBArch.Insert(tableName, "konst_symb", _UpravHodnotu(oldKonstSymb), _UpravHodnotu(newKonstSymb), condition, callFuction);
				if (newVarSymb != null) DBArch.Insert(tableName, "var_symb", _UpravHodnotu(oldVarSymb), _UpravHodnotu(newVarSymb), condition, callFuction);
				if (newSpecSymb != null) DBArch.Insert(tableName, "spec_symb", _UpravHodnotu(oldSpecSymb), _UpravHodnotu(newSpecSymb), condition, callFuction);
				if (newCisloBanky != null) DBArch.Insert(tableName, "cislo_banky", _UpravHodnotu(oldCisloBanky), _UpravHodnotu(newCisloBanky), condition, callFuction);
				if (newJmenoPrij != null) DBArch.Insert(tableName, "jmeno_prij", _UpravHodnotu(oldJmenoPrij), _UpravHodnotu(newJmenoPrij), condition, callFuction);
				if (newUlice != null) DBArch.Insert(tableName, "ulice", _UpravHodnotu(oldUlice), _UpravHodnotu(newUlice), condition, callFuction);
				if (newMisto != null) DBArch.Insert(tableName, "misto", _UpravHodnotu(oldMisto), _UpravHodnotu(newMisto), condition, callFuction);
				if (newPsc != null) DBArch.Insert(tableName, "psc", _UpravHodnotu(oldPsc), _UpravHodnotu(newPsc), condition, callFuction);
				if (newSpecAdresata != null) DBArch.Insert(tableName, "spec_adresata", _UpravHodnotu(oldSpecAdresata), _UpravHodnotu(newSpecAdresata), condition, callFuction);
				if (newEvCislo != null) DBArch.Insert(tableName, "ev_cislo", _UpravHodnotu(oldEvCislo), _UpravHodnotu(newEvCislo), condition, callFuction);
				if (newPoznamka != null) DBArch.Insert(tableName, "poznamka", _UpravHodnotu(oldPoznamka), _UpravHodnotu(newPoznamka), condition, callFuction);
				if (newIban != null) DBArch.Insert(tableName, "iban", _UpravHodnotu(oldIban), _UpravHodnotu(newIban), condition, callFuction);
				if (newSwift != null) DBArch.Insert(tableName, "swift", _UpravHodnotu(oldSwift), _UpravHodnotu(newSwift), condition, callFuction);
				if (newBankSpojOdkud != null) DBArch.Insert(tableName, "bank_spoj_odkud", _UpravHodnotu(oldBankSpojOdkud), _UpravHodnotu(newBankSpojOdkud), condition, callFuction);
				if (newOpraJmeno != null) DBArch.Insert(tableName, "opr_jmeno", _UpravHodnotu(oldOpraJmeno), _UpravHodnotu(newOpraJmeno), condition, callFuction);
				if (newOpraUlice != null) DBArch.Insert(tableName, "opr_ulice", _UpravHodnotu(oldOpraUlice), _UpravHodnotu(newOpraUlice), condition, callFuction);
				if (newOpraCislo != null) DBArch.Insert(tableName, "opr_cislo", _UpravHodnotu(oldOpraCislo), _UpravHodnotu(newOpraCislo), condition, callFuction);
				if (newOpraPsc != null) DBArch.Insert(tableName, "opr_psc", _UpravHodnotu(oldOpraPsc), _UpravHodnotu(newOpraPsc), condition, callFuction);
				if (newOpraMisto != null) DBArch.Insert(tableName, "opr_misto", _UpravHodnotu(oldOpraMisto), _UpravHodnotu(newOpraMisto), condition, callFuction);
				if (newDeti != null) DBArch.Insert(tableName, "deti", _UpravHodnotu(oldDeti), _UpravHodnotu(newDeti), condition, callFuction);
				if (newDatDoruc != null) DBArch.Insert(tableName, "dat_doruc", _UpravHodnotu(oldDatDoruc), _UpravHodnotu(newDatDoruc), condition, callFuction);
				if (newDatPrmoc != null) DBArch.Insert(tableName, "dat_prmoc", _UpravHodnotu(oldDatPrmoc), _UpravHodnotu(newDatPrmoc), condition, callFuction);
				if (newEuJmeno != null) DBArch.Insert(tableName, "eu_jmeno", _UpravHodnotu(oldEuJmeno), _UpravHodnotu(newEuJmeno), condition, callFuction);
				if (newEuUlice != null) DBArch.Insert(tableName, "eu_ulice", _UpravHodnotu(oldEuUlice), _UpravHodnotu(newEuUlice), condition, callFuction);
				if (newEuCislo != null) DBArch.Insert(tableName, "eu_cislo", _UpravHodnotu(oldEuCislo), _UpravHodnotu(newEuCislo), condition, callFuction);
				if (newEuPsc != null) DBArch.Insert(tableName, "eu_psc", _UpravHodnotu(oldEuPsc), _UpravHodnotu(newEuPsc), condition, callFuction);
				if (newEuMisto != null) DBArch.Insert(tableName, "eu_misto", _UpravHodnotu(oldEuMisto), _UpravHodnotu(newEuMisto), condition, callFuction);
				if (newDepOdeslano != null) DBArch.Insert(tableName, "dep_odeslano", _UpravHodnotu(oldDepOdeslano), _UpravHodnotu(newDepOdeslano), condition, callFuction);
				if (newDepZaplaceno != null) DBArch.Insert(tableName, "dep_zaplaceno", _UpravHodnotu(oldDepZaplaceno), _UpravHodnotu(newDepZaplaceno), condition, callFuction);
				if (newNahradaZam != null) DBArch.Insert(tableName, "nahrada_zam", _UpravHodnotu(oldNahradaZam), _UpravHodnotu(newNahradaZam), condition, callFuction);
				if (newSrazitDpp != null) DBArch.Insert(tableName, "srazit_dpp", _UpravHodnotu(oldSrazitDpp), _UpravHodnotu(newSrazitDpp), condition, callFuction);
				if (newVychoziUcet != null) DBArch.Insert(tableName, "vychozi_ucet", _UpravHodnotu(oldVychoziUcet), _UpravHodnotu(newVychoziUcet), condition, callFuction);

				// The organizer entry is adjusted only when the change starts in the current
				// period; see _ZapisDoOrganizeru.
				_ZapisDoOrganizeru(oldOsCislo, datOd);
				return 1;
			} 
			else
			{
				// From here on, DatDo is the only item in the row (RowCheck), so datOd is the
				// start of the current period.
				datDo = aRow.GetItemValue<DateTime?>("DatDo", default(DateTime?), true);
				var rows = 0;
				// Ukončení zadané platby.
				if (datDo != null)
				{
					// PosledniDen is compared by date only, so the time of day does not matter;
					// the 30th of a 31-day month is rejected.
					if (datDo.Value.Date != datDo.Value.PosledniDen().Date)
					{
						throw new RowException(aRow.RowNumber, $"Položka 'DatDo' musí být posledním dnem daného období. " +
						                                       $"Chybná hodnota: {datDo.Value:yyyy-MM-dd}.", ErrCode.DataException);
					}
					// Nemáme možnost ukončit platbu DatDo v minulosti, ktera už neslouží.
					if (datDo.Value.AddDays(1) < Globals.AktObdobi)
					{
						throw new RowException(aRow.RowNumber, "Platbu nelze ukončit s datumem v minulosti, které není předchozím dnem aktuálního období.", ErrCode.DataException);
					}
					// A record that starts in the current period would have an empty range once
					// ended, so it is deleted; any other record only gets its dat_do.
					if (oldDatOd == datOd)
					{
						const string sql = "DELETE FROM platby WHERE os_cislo = @osCislo AND id = @id";
						var @params = new ParametryPrikazu
						{
							new VelmeZo("osCislo", DbType.Decimal, oldOsCislo),
							new VelmeZo("id", DbType.Int16, oldId)
						};
						rows = SqlPrikaz.ExecuteNonQuery(sql, ref @params, true);
                    }
					else
					{
						const string sql = "UPDATE platby SET dat_do = @datDo WHERE os_cislo = @osCislo AND id = @id";
						var @params = new ParametryPrikazu
						{
							new VelmeZo("osCislo", DbType.Decimal, oldOsCislo),
							new VelmeZo("id", DbType.Int16, oldId),
							new VelmeZo("datDo", DbType.Date, datDo)
						};
						rows = SqlPrikaz.ExecuteNonQuery(sql, ref @params, true);
                    }
					// Both the deletion and the ending are logged as a removed record, noted with
					// the code and the monthly amount, and the organizer gets a "z" entry for the
					// current period.
					var dateNow = DateTime.Now.ToString("HH:mm:ss");
					var note = $"kód={oldKod} / {oldMesCastka} Kč";
					DBArch.InsertIntoArchiv(Globals.User, "platby", oldOsCislo, null,
											"zrušený záznam", note, null, DateTime.Today, dateNow);
					Organizer.Zapis("z", "Platby zaměstnance", oldOsCislo, null, Globals.AktObdobi);
					return rows;
				}
				// Prodlouženi zadané platby.
				else if ((datDo == null) && (oldDatDo != null))
				{
					// Reopening is refused when a later record with the same document number
					// exists for the employee, because the two ranges would then overlap.
					if (SqlPrikaz.ExecuteScalarInt32("SELECT count(*) FROM platby" +
					                                   $" WHERE os_cislo = {oldOsCislo}" +
					                                   $" AND c_dokladu = {oldCDokladu}" +
					                                   " AND dat_od > " + SqlPrikaz.ValueToString(oldDatDo), 0) > 0)
					{
						throw new RowException(aRow.RowNumber, "Nelze zrušit ukončení této platby, protože platba se stejným číslem dokladu je navedena do budoucnosti a zrušením ukončení by došlo k duplicitě", ErrCode.DataException);
					}
					// A remainder record (99999) cannot be reopened while a later 99999 record
					// with the same code exists.
					if ((oldMesCastka == cNulovaCastka) && (SqlPrikaz.ExecuteScalarInt32("SELECT count(*) FROM platby" +
																  $" WHERE os_cislo = {oldOsCislo}" +
																  $" AND kod = {oldKod}" +
																  " AND dat_od > " + SqlPrikaz.ValueToString(oldDatDo) + 
																  " AND mes_castka = 99999", 0) > 0))
					{
						throw new RowException(aRow.RowNumber, "Nelze zrušit ukončení této platby, protože zbytek mzdy se již sráží v zavedené platbě", ErrCode.DataException);
					}
					// datDo is reused to hold the day after the old end. When that day lies before
					// the current period, or an amount remains to be paid, a new record from the
					// current period is inserted; otherwise the old record is reopened in place
					// below.
					datDo = oldDatDo.Value.AddDays(1);
					if ((datDo < Globals.AktObdobi) || (oldZbyvCastka > decimal.Zero))
					{
						if (oldZbyvCastka > decimal.Zero)
						{
							// The summing window starts one month before the day after the old end
							// and runs up to the start of the current period. For an end on the
							// 31st of January it starts on the 1st of January, and it sums
							// pichacky amounts for the same employee, code and document.
							datDo = datDo.Value.AddMonths(-1);
							var castka = SqlPrikaz.ExecuteScalarDecimal("SELECT sum(castka) FROM pichacky" +
																		   $" WHERE os_cislo = {oldOsCislo}" +
																		   " AND datum >= " + SqlPrikaz.ValueToString(datDo) +
																		   " AND datum < " + SqlPrikaz.ValueToString(Globals.AktObdobi) +
											                               $" AND kod = {oldKod} AND c_dokladu = {oldCDokladu}", decimal.Zero);
							if (castka > decimal.Zero)
							{
								// cisAlg holds the record's kod here. For any code but 995 the
								// summed amount is paid off: 1000 remaining minus 300 gives 700,
								// floored at 0, and a monthly amount of 800 is lowered to 700. For
								// 995 the sum is added to the remaining amount instead.
								var cisAlg = (int?) oldKod ?? 0;
								if (cisAlg != 995)
								{
									oldZbyvCastka -= castka;
									if (oldZbyvCastka < decimal.Zero)
										oldZbyvCastka = decimal.Zero;
									if (oldZbyvCastka < oldMesCastka)
										oldMesCastka = oldZbyvCastka;
								}
								else
								{
									if (oldZbyvCastka == null)  oldZbyvCastka = decimal.Zero;
									oldZbyvCastka += castka;
								}
							}
						}
						// Datum 'DatDo' bude null, protože prodlužujeme položku, a tedy toto datum (dané) již neplatí.
						const string sql = "INSERT INTO platby (id, os_cislo, kod, c_dokladu, celk_castka, zbyv_castka, cislo_platby, cislo_banky, var_symb, konst_symb, spec_symb, mes_castka, prech_castka, mimor_splatka, deponovat, poradi, " +
						                   "jmeno_prij, ulice, misto, psc, spec_adresata, ev_cislo, poznamka, iban, swift, dat_od, dat_do, bank_spoj_odkud, opr_jmeno, opr_ulice, opr_cislo, opr_misto, opr_psc, deti, " +
						                   "dat_doruc, dat_prmoc, eu_jmeno, eu_ulice, eu_cislo, eu_misto, eu_psc, dep_odeslano, dep_zaplaceno, nahrada_zam, srazit_dpp, vychozi_ucet) VALUES " +
						                   "({0}, @osCislo, @kod, @cDokladu, @celkCastka, @zbyvCastka, @cisloPlatby, @cisloBanky, @varSymb, @konstSymb, @specSymb, @mesCastka, @prechCastka, @mimorSplatka, @deponovat, @poradi, @jmenoPrij, " +
						                   "@ulice, @misto, @psc, @specAdresata, @evCislo, @poznamka, @iban, @swift, @datOd, @datDo, @bankSpojOdkud, @oprJmeno, @oprUlice, @oprCislo, @oprMisto, @oprPsc, @deti, " +
						                   "@datDoruc, @datPrmoc, @euJmeno, @euUlice, @euCislo, @euMisto, @euPsc, @depOdeslano, @depZaplaceno, @nahradaZam, @srazitDpp, @vychoziUcet)";
						// The copy keeps every stored value, including prech_castka and the
						// adjusted amounts, but starts at the current period with no end.
						var @params = new ParametryPrikazu
						{
							new VelmeZo("osCislo", DbType.Decimal, oldOsCislo),
							new VelmeZo("kod", DbType.Int16, oldKod),
							new VelmeZo("cDokladu", DbType.Int32, oldCDokladu),
							new VelmeZo("celkCastka", DbType.Decimal, oldCelkCastka),
							new VelmeZo("zbyvCastka", DbType.Decimal, oldZbyvCastka),
							new VelmeZo("cisloPlatby", DbType.String, oldCisloPlatby),
							new VelmeZo("cisloBanky", DbType.String, oldCisloBanky),
							new VelmeZo("varSymb", DbType.String, oldVarSymb),
							new VelmeZo("konstSymb", DbType.String, oldKonstSymb),
							new VelmeZo("specSymb", DbType.String, oldSpecSymb),
							new VelmeZo("mesCastka", DbType.Decimal, oldMesCastka),
							new VelmeZo("prechCastka", DbType.Decimal, oldPrechCastka),
							new VelmeZo("mimorSplatka", DbType.Decimal, oldMimorSplatka),
							new VelmeZo("deponovat", DbType.String, oldDeponovat),
							new VelmeZo("poradi", DbType.Int16, oldPoradi),
							new VelmeZo("jmenoPrij", DbType.String, oldJmenoPrij),
							new VelmeZo("ulice", DbType.String, oldUlice),
							new VelmeZo("misto", DbType.String, oldMisto),
							new VelmeZo("psc", DbType.String, oldPsc),
							new VelmeZo("specAdresata", DbType.String, oldSpecAdresata),
							new VelmeZo("evCislo", DbType.String, oldEvCislo),
							new VelmeZo("poznamka", DbType.String, oldPoznamka),
							new VelmeZo("iban", DbType.String, oldIban),
							new VelmeZo("swift", DbType.String, oldSwift),
							new VelmeZo("datOd", DbType.Date, Globals.AktObdobi),
							new VelmeZo("datDo", DbType.Date, null),
							new VelmeZo("bankSpojOdkud", DbType.Int32, oldBankSpojOdkud),
							new VelmeZo("oprJmeno", DbType.String, oldOpraJmeno),
							new VelmeZo("oprUlice", DbType.String, oldOpraUlice),
							new VelmeZo("oprCislo", DbType.String, oldOpraCislo),
							new VelmeZo("oprMisto", DbType.String, oldOpraMisto),
							new VelmeZo("oprPsc", DbType.String, oldOpraPsc),
							new VelmeZo("deti", DbType.String, oldDeti),
							new VelmeZo("datDoruc", DbType.Date, oldDatDoruc),
							new VelmeZo("datPrmoc", DbType.Date, oldDatPrmoc),
							new VelmeZo("euJmeno", DbType.String, oldEuJmeno),
							new VelmeZo("euUlice", DbType.String, oldEuUlice),
							new VelmeZo("euCislo", DbType.String, oldEuCislo),
							new VelmeZo("euMisto", DbType.String, oldEuMisto),
							new VelmeZo("euPsc", DbType.String, oldEuPsc),
							new VelmeZo("depOdeslano", DbType.Date, oldDepOdeslano),
							new VelmeZo("depZaplaceno", DbType.Date, oldDepZaplaceno),
							new VelmeZo("nahradaZam", DbType.String, oldNahradaZam),
							new VelmeZo("srazitDpp", DbType.String, oldSrazitDpp),
							new VelmeZo("vychoziUcet", DbType.String, oldVychoziUcet)
						};
						// A result above zero counts as success and returns 1; otherwise control
						// falls through to return 0.
						rows = SqlPrikaz.InsertWithSerial(sql, "platby", "id", true, @params);
						if (rows > 0)
						{
							var dateNow = DateTime.Now.ToString("HH:mm:ss");
							var note = $"kód={oldKod} / {oldMesCastka} Kč";
							DBArch.InsertIntoArchiv(Globals.User, "platby", oldOsCislo, null,
													"prodl.zázn.1", note, null, DateTime.Today, dateNow);
							return 1;
						}
					}
					else
					{
						// With the day after the old end not before the current period and nothing
						// remaining, the record is simply made open-ended again and logged as
						// "prodl.zázn.2".
						if (SqlPrikaz.ExecuteNonQuery($"UPDATE platby SET dat_do = NULL WHERE os_cislo = {oldOsCislo} AND id = {oldId}", true, null) > 0)
						{
							var dateNow = DateTime.Now.ToString("HH:mm:ss");
							var note = $"kód={oldKod} / {oldMesCastka} Kč";
							DBArch.InsertIntoArchiv(Globals.User, "platby", oldOsCislo, null,
													"prodl.zázn.2", note, null, DateTime.Today, dateNow);
							return 1;
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Formats a value for the archive log. Null stays null, a DateTime goes through
		/// ValueToString with its quotes removed, and a decimal goes through ValueToString;
		/// anything else uses ToString. A boxed nullable with a value reports its underlying type,
		/// so DateTime? and decimal? values take the same branches.
		/// </summary>
		private string _UpravHodnotu(object aValue) {
			string result;
			if (aValue == null) {
			  result = null;
			} else if (aValue.GetType() == typeof (DateTime)) {
			  result = SqlPrikaz.ValueToString(aValue).Replace("'", "");
			} else if (aValue.GetType() == typeof (string)) {
			  result = aValue.ToString();
			} else if (aValue.GetType() == typeof (decimal)) {
			  result = SqlPrikaz.ValueToString(aValue);
			} else {
			  result = aValue.ToString();
			}
			return result;
		}

		/// <summary>
		/// Two values count as equal when both are null or when object.Equals holds. Boxed values
		/// of different types, such as a short and an int, never compare equal even when their
		/// numbers match.
		/// </summary>
		private bool _IsSameValue(object aValue1, object aValue2)
		{
			bool result = false;
			if ((aValue1 == null) && (aValue2 == null))
			{
				return true;
			}
			else if (Equals(aValue1, aValue2))
			{
				return true;
			}
			return result;
		}

		// Záznamy v organizeru se zapisují jenž u Aktuálního období. Jenže bych byl rád, aby se záznam
		// v organizeru provedl, pokud se změna provádí v aktuálním období. Proto jej provedu "ručně".
		private void _ZapisDoOrganizeru(decimal aOsCislo, DateTime aDatum)
		{
			// Nothing happens unless the date is exactly the start of the current period. The
			// organizer rows of that employee and period are rewritten only when one of them has
			// operace 'v'.
			if (Globals.AktObdobi != aDatum) return;
			var datumWhere = SqlPrikaz.ValueToString(aDatum);	
			var sql = "SELECT count(*) FROM organizer" +
							$" WHERE os_cislo = {aOsCislo}" +
							" AND obdobi = " + datumWhere +
     						" AND operace = 'v'";
			if (SqlPrikaz.ExecuteScalarInt32(sql, 0) > 0)
			{
				// The update turns every organizer row of that employee and period into a "z"
				// entry of the payments agenda, not only the rows with 'v'.
				var sql2 = "UPDATE organizer SET operace = 'z', agenda = 'Platby zaměstnance'" +
								$" WHERE os_cislo = {aOsCislo}" +
     							" AND obdobi = " + datumWhere;
				SqlPrikaz.ExecuteNonQuery(sql2, true, null);
			}
		}

		/// <summary>
		/// Returns true when a record of the same employee, code, bank number and payment number
		/// that is valid on aKDatu also has the same variable, specific and constant symbols. A
		/// NULL or null symbol counts as an empty string on both sides, so a stored NULL matches an
		/// empty input.
		/// </summary>
		private bool _GetDuplicita(decimal aOsCislo, int aKod, string aCisloBanky, string aCisloPlatby, string aVarSymb, string aSpecSymb, string aKonstSymb, DateTime aKDatu)
		{
			bool result = false;
			// The code and employee number are written into the text, while the bank and payment
			// numbers and the date are bound as parameters; the same date fills both ends of the
			// validity test.
			var sql = "SELECT var_symb, spec_symb, konst_symb FROM platby" +
							$" WHERE os_cislo = {aOsCislo}" +
							$" AND kod = {aKod}" +
							" AND cislo_banky = @cisloBanky" +
							" AND cislo_platby = @cisloPlatby" +  
							" AND (dat_od IS NULL OR dat_od <= @kDatuOd)" +
							" AND (dat_do IS NULL OR dat_do >= @kDatuDo)";
			var @params = new ParametryPrikazu
			{
				new VelmeZo("cisloBanky", DbType.String, aCisloBanky),
				new VelmeZo("cisloPlatby", DbType.String, aCisloPlatby),
				new VelmeZo("kDatuOd", DbType.Date, aKDatu),
				new VelmeZo("kDatuDo", DbType.Date, aKDatu)
			};
			using (var reader = SqlPrikaz.ExecuteReader(sql, @params))
			{
				// Every matching row is read, and a single match is enough to set the result;
				// later rows cannot reset it.
				while (reader.Read())
				{
					var varSymb = GetNullOrData.GetString(reader, "var_symb", true);
					var specSymb = GetNullOrData.GetString(reader, "spec_symb", true);
					var konstSymb = GetNullOrData.GetString(reader, "konst_symb", true);
					if (varSymb == null ) varSymb = string.Empty;
					if (varSymb == ( aVarSymb != null ? aVarSymb : string.Empty))
					{
						if ((specSymb != null ? specSymb : string.Empty) == (aSpecSymb != null ? aSpecSymb : string.Empty))
						{
							if ((konstSymb != null ? konstSymb : string.Empty) == (aKonstSymb != null ? aKonstSymb : string.Empty))
							{
								result = true;
							}
						}
					}
				}
			}
			return result;
		}
	}
}
