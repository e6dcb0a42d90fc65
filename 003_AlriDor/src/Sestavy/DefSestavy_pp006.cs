/*
 * Produces a staffing report of systemized work places in chosen organisation trees on a given
 * date, listing the people who fill each place. Retrieve packs the tree ids, the date and the
 * option strings into RetrieveArgs. DataBind reads them back, loads tree and org-unit details once
 * through _nactiInfoKeStromum, and then walks every work place valid on that date. Each place gets
 * as many numbered rows as its planned count, employees holding the place fill those rows in turn,
 * and extra rows are appended for overstaffing. The result is filtered by occupancy and sorted by
 * tree name, while NactiStromy separately lists trees for selection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.PracovniMista;

namespace AlriDor.Sestavy{
	//Definice objektu datové sady.
		[System.ComponentModel.DataObject] 
		public class DefSestavy_pp006 : SestavaParent{
            /// <summary>
            /// Holds per-tree details that are looked up once and reused for every work place of
            /// that tree: tree id and name, the org-unit code, and that org unit's name and
            /// abbreviation.
            /// </summary>
            private class StromyInfo
            {
                public int id_stromu { get; set; }
                public string nazev_stromu { get; set; }
                public string oj { get; set; }
                public string nazev_oj { get; set; }
                public string zkratka_oj { get; set; }
            }

            /// <summary>
            /// Returns id and label of the trees named in the comma-separated retezStromy. Only
            /// trees belonging to companies from ViceIco.GetPodnikyPristupnych, or trees with no
            /// company, are included. A null or empty string returns the two-column table with no
            /// rows and never touches the database.
            /// </summary>
            [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
			public static System.Data.DataTable NactiStromy( string retezStromy )
			{
				System.Data.DataTable Table;
				Table = new System.Data.DataTable ();
                
				Table.Columns.Add ((System.Data.DataColumn)(new System.Data.DataColumn ("cislo", typeof(int))));
				Table.Columns.Add ((System.Data.DataColumn)(new System.Data.DataColumn ("cely_nazev", typeof(string))));
                if (string.IsNullOrEmpty(retezStromy))
                    return Table;
                var podniky = ViceIco.GetPodnikyPristupnych();

                var comm = @"select id_stromu, naz_stromu from system_stromy where id_stromu in(@stromy) 
 and (id_podniku in (@podniky) or id_podniku is null)" ;
                var pars = new ParametryPrikazu();
			    // The id string is split on commas and passed as a list of strings, while the
			    // company ids are passed as Int32 values.
			    pars.Add(new VelmeZo("stromy", DbType.String, retezStromy.Split(',').ToList()));
                pars.Add(new VelmeZo("podniky", DbType.Int32, podniky));
                using (IDataReader Reader = SqlPrikaz.ExecuteReader(comm, pars))
                {
                    while (Reader.Read())
                    {
                        DataRow row = Table.Rows.Add();
                        // cely_nazev first receives the id and, when the tree has a name, becomes
                        // id, dash and name. For example, id 12 with name "X" gives "12-X", while
                        // a null name leaves "12".
                        row["cislo"] = Reader.GetInt32(0);
                        row["cely_nazev"] = Reader.GetInt32(0);

                        if (Reader[1] != DBNull.Value)
                            row["cely_nazev"] = row["cely_nazev"] + "-" + Reader[1];
                    }
                    Reader.Close();
                }

                return Table;
			}

            private static string _upravPodminku(string retez_stromy, string sloupec)
            {
                string podminka = "";
                var seznam = new List<string>();
                seznam.AddRange(retez_stromy.Split(','));
                List<string> seznam_unikatni = seznam.Distinct().ToList();
                int i = 0;
                do
                {
                    int j = (i + 1000 > seznam_unikatni.Count) ? seznam_unikatni.Count - i : 1000;
                    if (!string.IsNullOrEmpty(podminka))
                    {
                        podminka += " or ";
                    }
                    podminka += sloupec + " in (" + string.Join(",", seznam_unikatni.Skip(i).Take(j)) + ")";
                    i += 1000;
                }
                while (i < seznam_unikatni.Count);
                return "(" + podminka + ")";
            }

            /// <summary>
            /// Reads the org-unit code and name of each requested tree, then resolves the org
            /// unit's name and abbreviation in org_utvar. It first tries a record valid on datum
            /// and otherwise takes any record with that code. Code '0' never matches, and trees
            /// without an org unit keep a null name and abbreviation. The list holds one entry per
            /// tree row returned, in reader order.
            /// </summary>
            private static List<StromyInfo> _nactiInfoKeStromum(DateTime datum, int[] aai_stromy)
            {
                List<StromyInfo> stromy = new List<StromyInfo>();
                var parametry = new ParametryPrikazu();
                parametry.Add(new VelmeZo("id_stromu", DbType.Int32, aai_stromy));
                // The ids go as an Int32 parameter. Trees missing from system_stromy produce no
                // entry, and DataBind then leaves their tree columns empty.
                using (var reader = SqlPrikaz.ExecuteReader("select org_jednotka, naz_stromu, id_stromu " +
                                                            " from system_stromy where id_stromu in(@id_stromu) ", parametry))
                {
                    while (reader.Read())
                    {
                        var info = new StromyInfo();
                        info.id_stromu = GetNullOrData.GetInt32(reader, 2, 0);
                        info.oj = GetNullOrData.GetString(reader, 0, "").Trim();
                        info.nazev_stromu = GetNullOrData.GetString(reader, 1, "").Trim();
                        // Only a non-empty trimmed org-unit code triggers the org_utvar lookups.
                        if (info.oj.Length > 0)
                        {
                            //1. zkusit najít středisko podle data
                            var parametry2 = new ParametryPrikazu();
                            parametry2.Add(new VelmeZo("orgjedn", DbType.String, info.oj));
                            parametry2.Add(new VelmeZo("datum", System.Data.DbType.Date, datum));
                            using (var reader2 = SqlPrikaz.ExecuteReader(
                                @" select nazev, zkratka from org_utvar " +
                                 "  where cislo = @orgjedn and cislo <> '0' " +
                                 "  and (platnost_od is null or platnost_od <= @datum) " +
                                        "  and (platnost_do is null or platnost_do >= @datum)", parametry2))
                            {
                                // When several records are valid on the date, only the first one
                                // read is used.
                                if (reader2.Read())
                                {
                                    info.nazev_oj = GetNullOrData.GetString(reader2, 0, "").SafeTrim();
                                    info.zkratka_oj = GetNullOrData.GetString(reader2, 1).SafeTrim();
                                }
                                else
                                {
                                    // This fallback drops the validity dates, so an org unit whose
                                    // records all lie outside datum still gets a name.
                                    var parametry3 = new ParametryPrikazu();
                                    parametry3.Add(new VelmeZo("org_jedn", System.Data.DbType.String, info.oj));

                                    using (var reader3 = SqlPrikaz.ExecuteReader(
                                        @"select nazev, zkratka from org_utvar " +
                                        " where cislo = @org_jedn and cislo <> '0'", parametry3))
                                    {
                                        if (reader3.Read())
                                        {
                                            info.nazev_oj = GetNullOrData.GetString(reader3, 0, "").SafeTrim();
                                            info.zkratka_oj = GetNullOrData.GetString(reader3, 1).SafeTrim();
                                        }
                                        reader3.Close();
                                    }
                                }
                                reader2.Close();
                            }
                        }
                        stromy.Add(info);
                    }
                    reader.Close();
                }
                return stromy;
            }

			//Vybrat data.
			[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
			public System.Data.DataTable Retrieve(
                int[] idStromu, 
                DateTime datum,
                string co,
                string pristupPM,
                string pomery,
                string info1,
                string info2,
                bool stred_misto_oj)
			{
                // Packs the parameters into RetrieveArgs: tree ids as a comma-separated string in
                // OAS0, co in OAS1, pristupPM in OAS2, pomery in OAS3, the info1 and info2
                // selectors in OAS4 and OAS5, and stred_misto_oj in OAB1. idStromu must hold at
                // least one id, because DataBind parses OAS0 back into integers and an empty
                // string cannot be parsed.
                RetrieveArgs args = new RetrieveArgs();
                // DateTime.MinValue means no date was chosen and is replaced by today's date.
                if (datum == DateTime.MinValue)
                    datum = DateTime.Now.Date;
                
                args.DatumOd = datum;
				args.OAS0 = string.Join(",", idStromu);
				args.OAS1 = co;
				args.OAS2 = pristupPM;
				args.OAS3 = pomery;
				args.OAS4 = info1;
				args.OAS5 = info2;
                args.OAB1 = stred_misto_oj;

				return this.Retrieve(args);
			}

			/// <summary>
			/// Rebuilds the report in the inherited Table. It returns a filtered and sorted copy
			/// produced by DefaultView.ToTable rather than Table itself.
			/// </summary>
			protected override System.Data.DataTable DataBind(RetrieveArgs args){
				//parametry
				int vypocitany_pocet, i, j, k;
				int[] ii_stromy;
				// With pomery equal to "jenhlavni", only employments whose druh_pom is "1" are
				// counted in the employee loop.
				bool lb_jen = args.OAS3 == "jenhlavni";
                var ciselnikBudovy = new CisBudovy();
				// pomocne
				decimal osCislo; DateTime? datNastupu;
				string Prijmeni = "", Jmeno = "", vzor, vzor2;
				string retezec;

                // Reverses the join done in Retrieve. The same int array feeds both the work-place
                // query and the tree details.
                ii_stromy = args.OAS0.Split(',').Select(n => Convert.ToInt32(n)).ToArray();

                DateTime datum = args.DatumOd;

                // Selects work places of the chosen trees with typ_polozky 1 whose systemization
                // record and work-place record are both valid on datum. A null bound on either
                // record counts as open.
                retezec =
@" select systemizace.id_pracmist, cis_pracmist, naz_pracmist, systemizace.id_stromu " +
@" from systemizace , prac_mist " + 
@" where systemizace.id_stromu in( @id_stromu) and typ_polozky = 1 and " +
       @" ( systemizace.datum_od is null or systemizace.datum_od <= @datum) and " +
       @" ( systemizace.datum_do is null or systemizace.datum_do >= @datum) and " +
       @" ( prac_mist.datum_od is null or prac_mist.datum_od <= @datum) and " + 
       @" ( prac_mist.datum_do is null or prac_mist.datum_do >= @datum) and " +
       @" systemizace.id_pracmist = prac_mist.id_pracmist";
                var parametry = new ParametryPrikazu();
                parametry.Add(new VelmeZo("id_stromu", DbType.Int32, ii_stromy));
                parametry.Add(new VelmeZo("datum", System.Data.DbType.Date, datum));

                // Tree details are loaded once before the loop, so each work place only needs an
                // in-memory lookup by tree id.
                List<StromyInfo> stromy = _nactiInfoKeStromum(datum, ii_stromy);

				using (var Reader = SqlPrikaz.ExecuteReader(retezec, parametry))
				{
					while (Reader.Read())
					{
						// The tree id of the place is read with null as 0, and 0 matches no loaded
						// tree.
						var li_id_stromu = GetNullOrData.GetInt32(Reader, 3, 0);
                        j = Reader.GetInt32(0);

                        //Prava
                        if (String.IsNullOrEmpty(args.OAS2) || (args.OAS2.IndexOf("," + j.ToString() + ",") != -1))
						{
                            vzor = GetNullOrData.GetString(Reader, 1);
							vzor2 = GetNullOrData.GetString(Reader, 2);
							if (vzor == null) vzor = ""; else vzor = vzor.Trim();
							if (vzor2 == null) vzor2 = ""; else vzor2 = vzor2.Trim();

                            // Attribute 4 of the place gives the planned number of positions, k.
                            retezec = PracMisto.AtributPM(j, 4, datum);

                            // A null, an empty string or "!" means one position. Any other value
                            // is parsed as an integer after trimming, and a value that does not
                            // parse gives 0. So "3" gives k 3, "!" gives 1 and "x" gives 0, and a
                            // place with k 0 or less produces no rows at all.
                            if(retezec != "!" && retezec != null && retezec != "")
                            {
                                k = 0;
                                int k2;
                                if (int.TryParse(retezec.Trim(), out k2))
                                {
                                    k = k2;
                                }
                            }
                            else
                            {
                                k = 1;
                            }

                            // This is -1 when the tree has no details entry. The tree columns then
                            // stay empty unless the org-unit step below fills them.
                            int ind_stromu = stromy.FindIndex(aa => aa.id_stromu == li_id_stromu);

                            if (k > 0)
                            {
                                DataRow dr = Table.Rows.Add();
                                dr["id_stromu"] = li_id_stromu;
                                if (ind_stromu > -1)
                                {
                                    dr["naz_stromu"] = stromy[ind_stromu].nazev_stromu;
                                    dr["oj_cislo"] = stromy[ind_stromu].oj;
                                    dr["oj_nazev"] = stromy[ind_stromu].nazev_oj;
                                    dr["oj_zkratka"] = stromy[ind_stromu].zkratka_oj;
                                }
                               
                                // def_pocet repeats k on every row of the place, while
                                // def_pocet_pro_sum keeps k only on the first row. Summing
                                // def_pocet_pro_sum therefore counts each place's plan once.
                                dr["def_pocet"] = k;
                                dr["def_pocet_pro_sum"] = k;
                                dr["id_zacleneni"] = 0;
                                dr["id_pracmist"] = j;
                                dr["cis_pracmist"] = vzor;
                                dr["naz_pracmist"] = vzor2;

                                // The systemized number is read for every place because the
                                // systemizovane_cislo choice for info1 reuses it further down.
                                string systemizovaneCislo = PracMisto.AtributPM(j, (int)PracovniMistoVlastnost_kod_typu.StrMisto, datum);
                                //Dopočítat organizační jednotu atd.
                                if (args.OAB1)
                                {
                                    retezec = PracMisto.AtributPM(j, 1, datum);
                                    if (retezec != null && retezec != "!")
                                    {
                                        string naz = Ciselniky.CisStredisko.Nazev(retezec);
                                        dr["oj_cislo"] = retezec;
                                        dr["oj_nazev"] = naz;
                                    }
                                }
                                else
                                {
                                    retezec = PracMisto.AtributPM(j, 40, datum);
                                    if (retezec != null)
                                    {
                                        retezec = retezec.Trim();
                                        var parametryOj = new ParametryPrikazu();
                                        parametryOj.Add(new VelmeZo("cislo", System.Data.DbType.String, retezec));
                                        using (var Reader2 = SqlPrikaz.ExecuteReader(" select nazev, zkratka " +
                                                                                     " from org_utvar " +
                                                                                     " where cislo = @cislo and cislo <> '0'", parametryOj))
                                        {
                                            if (Reader2.Read())
                                            {
                                                dr["oj_cislo"] = retezec;
                                                dr["oj_nazev"] = Reader2[0];
                                                dr["oj_zkratka"] = Reader2[1];
                                            }
                                            Reader2.Close();
                                        }
                                    }
                                }

                                //dodělat informace o pracovním místě
                                if (args.OAS4 == "misto_vykonu_prace")
                                {
                                    retezec = PracMisto.AtributPM(j, (int)PracovniMistoVlastnost_kod_typu.MistoVykonuPrace, datum);
                                    //pokud není vyplněno, zkusím dohledat budovu podle lokality
                                    if (retezec == null || retezec == "" || retezec=="!")
                                    {
                                        var st_lok = PracMisto.AtributPM(j, (int)PracovniMistoVlastnost_kod_typu.Lokalita, datum);
                                        if (!string.IsNullOrEmpty(st_lok) && st_lok != "!")
                                        {
                                            retezec = ciselnikBudovy.Nazev(st_lok);
                                        }
                                        if (retezec == null)
                                            retezec = "";
                                    }
                                }
                                else if (args.OAS4 == "pozadovane_vzdelani")
                                {
                                    retezec = PracMisto.AtributPM(j, (int)PracovniMistoVlastnost_kod_typu.PozadovaneVzdelani, datum);
                                    if (retezec != null && !retezec.Equals("!"))
                                    {
                                        retezec = PracMisto.AtrTextZCiselniku((int)PracovniMistoVlastnost_kod_typu.PozadovaneVzdelani, retezec);
                                    }
                                }
                                else if (args.OAS4 == "profese")
                                {
                                    retezec = PracMisto.AtributPM(j, (int)PracovniMistoVlastnost_kod_typu.Profese, datum);
                                    if (retezec != null && !retezec.Equals("!"))
                                    {
                                        var profese = PracMisto.AtrTextZCiselniku((int)PracovniMistoVlastnost_kod_typu.Profese, retezec);
                                        if (!string.IsNullOrEmpty(profese))
                                            retezec = profese;
                                    }
                                }
                                else if (args.OAS4 == "systemizovane_cislo")
                                {
                                    retezec = systemizovaneCislo;
                                }

                                // A null value is stored as DBNull because a DataRow column does
                                // not accept null.
                                if (retezec != null)
                                {
                                    dr["info1"] = retezec;
                                }
                                else
                                {
                                    dr["info1"] = System.DBNull.Value;
                                }

                                // The first row of the place gets order number 1. i records its
                                // index, and temp keeps that index fixed while i advances as
                                // employees fill rows.
                                dr["poradi"] = 1;
                                i = Table.Rows.Count - 1;

                                //příprava záznamů pro celý stav dané funkce
                                var temp = i;
                                // Adds rows 2 to k as copies of the previous row, each marked
                                // vacant with pocet 0 and def_pocet_pro_sum 0. A place with k 3
                                // therefore has rows numbered 1, 2 and 3 before any employee is
                                // assigned.
                                for (var m = 2; m <= k; m++)
                                {
                                    dr = Table.LoadDataRow(dr.ItemArray, true);
                                    dr["poradi"] = m;
                                    dr["neobsazeno"] = 1;
                                    dr["pocet"] = 0;
                                    dr["def_pocet_pro_sum"] = 0;
                                }
                                dr["pocet_obsazenych"] = 0;

                                vypocitany_pocet = 1;
                                // Selects employees whose pov_funkce equals the trimmed work-place
                                // number, whose employment started by datum and whose employment
                                // has not ended before it.
                                retezec = " select pracovnici.os_cislo, prijmeni, jmeno, titul, pracovnici.datum_nastupu, druh_pom, trida, hod_uvazek, zak_uvazek " +
                                      "   from pracovnici, prac_pom   " +
                                      "   where pov_funkce =@pov_funkce and pracovnici.os_cislo = prac_pom.os_cislo   " +
                                      "   and prac_pom.datum_nastupu <= @datum  " +
                                      "   and (datum_ukonc is null or datum_ukonc >= @datum)";

                                var parametry2 = new ParametryPrikazu();
                                parametry2.Add(new VelmeZo("pov_funkce", System.Data.DbType.String, vzor));
                                parametry2.Add(new VelmeZo("datum", System.Data.DbType.Date, datum));

                                using (var Reader2 = SqlPrikaz.ExecuteReader(retezec, parametry2))
                                {
                                    while (Reader2.Read())
                                    {
                                        osCislo = Reader2.GetDecimal(0);
                                        //Prava
                                        bool je_mimoevidence = Globals.RadkovePrava.Mimoevidence(osCislo);
                                        // Off-record employees are skipped entirely only when the
                                        // global VyjmoutMimoevStav switch is on. Otherwise they
                                        // are kept, and they are marked "MES" in info2 when no
                                        // info2 choice matches.
                                        if (Globals.VyjmoutMimoevStav & je_mimoevidence)
                                            continue;

                                        // druh_pom is trimmed and must equal "1" when only main
                                        // employments are wanted.
                                        vzor2 = GetNullOrData.GetString(Reader2, 5, "").Trim();
                                        if (!lb_jen || vzor2 == "1")
                                        {
                                            Prijmeni = Reader2.GetString(1);
                                            Jmeno = Reader2.GetString(2);
                                            datNastupu = GetNullOrData.GetDateTime(Reader2, 4);
                                            int? i_trida = GetNullOrData.GetInt32(Reader2, 6);
                                            decimal? hod_od = GetNullOrData.GetDecimal(Reader2, 7);
                                            decimal? hod_do = GetNullOrData.GetDecimal(Reader2, 8);

                                            //příprava dalších záznamů
                                            if (vypocitany_pocet > k)
                                            {
                                                dr = Table.LoadDataRow(Table.Rows[temp].ItemArray, true);
                                                dr["poradi"] = vypocitany_pocet;
                                            }
                                            // Only the place's first row keeps def_pocet_pro_sum.
                                            // Appended copies inherit k from that row, so this
                                            // zeroing stops the plan from being counted once per
                                            // person.
                                            if (vypocitany_pocet > 1)
                                            {
                                                Table.Rows[i]["def_pocet_pro_sum"] = 0;
                                            }

                                            // Employee data is written at index i, which walks
                                            // from the first row through the placeholders and any
                                            // appended rows. This works because all rows of the
                                            // place are contiguous at the end of Table.
                                            Table.Rows[i]["os_cislo"] = osCislo;
                                            Table.Rows[i]["prijmeni"] = Prijmeni;
                                            Table.Rows[i]["jmeno"] = Jmeno;
                                            Table.Rows[i]["pocet_obsazenych"] = 1.0;
                                            if (k < vypocitany_pocet)
                                                Table.Rows[i]["nadpocet"] = 1;
                                            else
                                            {
                                                Table.Rows[i]["nadpocet"] = 0;
                                            }
                                            Table.Rows[i]["neobsazeno"] = 0;
                                            Table.Rows[i]["pocet"] = 1;
                                            // The info2 selector offers start date as d.M.yyyy,
                                            // class, or weekly hours. When the chosen value is
                                            // null, info2 is left untouched.
                                            if (args.OAS5 == "nastup")
                                            {
                                                if (datNastupu != null)
                                                    Table.Rows[i]["info2"] = ((DateTime)datNastupu).ToString("d.M.yyyy");
                                            }
                                            else if (args.OAS5 == "tt_zamest")
                                            {
                                                if (i_trida != null)
                                                    Table.Rows[i]["info2"] = i_trida;
                                            }
                                            else if (args.OAS5 == "uvazek_hod")
                                            {
                                                if (hod_od != null)
                                                    Table.Rows[i]["info2"] = ((decimal)hod_od).ToString();
                                            }
                                            else if (args.OAS5 == "uvazek_podil")
                                            {
                                                // Computes hod_uvazek divided by zak_uvazek, rounded
                                                // to three places and shown with two decimals, so 20
                                                // and 40 give 0.5 shown as 0.50 (or 0,50 depending
                                                // on culture). A missing or non-positive value on
                                                // either side stores the character '0'.
                                                if (hod_do != null && hod_do > 0 && hod_od != null && hod_od > 0)
                                                    Table.Rows[i]["info2"] = (Math.Round((decimal)hod_od / (decimal)hod_do, 3)).ToString("N2");
                                                else Table.Rows[i]["info2"] = '0';
                                            }
                                            else
                                            {
                                                if (je_mimoevidence)
                                                    Table.Rows[i]["info2"] = "MES";
                                                else
                                                    Table.Rows[i]["info2"] = "";
                                            }
                                            i++;
                                            vypocitany_pocet += 1;
                                        }
                                    }
                                    Reader2.Close();
                                }
                            }
						}
					} 
                    Reader.Close();
				}
                
				// co "obsazena" keeps rows with a person, and "volna" keeps rows whose first name
				// is null. "vse" and any other value apply no filter.
				if (args.OAS1 != "vse")
                { //Zaměstnanci
                    if (args.OAS1 == "obsazena")
                    {
                        Table.DefaultView.RowFilter = "os_cislo>0";
                    }
                    else if (args.OAS1 == "volna")
                    {
                        Table.DefaultView.RowFilter = "Isnull(jmeno,'Null Column') = 'Null Column'";
                    }
                    
				}
                // Sorts by tree name only. ToTable then copies the filtered and sorted view into a
                // new table, leaving Table itself unchanged.
                Table.DefaultView.Sort = "naz_stromu";

                return Table.DefaultView.ToTable();
			}

			/// <summary>
			/// Declares the report columns, all with empty headers. The names are the keys DataBind
			/// writes into each row.
			/// </summary>
			public override SestavaSloupce GetSloupce(){
				SestavaSloupce sloupce = new SestavaSloupce();
				SestavaSloupec sloupec = new SestavaSloupec();

                sloupce.Add(new SestavaSloupec() { Nazev="def_pocet", Hlavicka="", Typ=typeof(int)}); 
				sloupce.Add(new SestavaSloupec() { Nazev="id_stromu", Hlavicka="", Typ=typeof(int)}); 
				sloupce.Add(new SestavaSloupec() { Nazev="id_zacleneni", Hlavicka="", Typ=typeof(int)}); 
				sloupce.Add(new SestavaSloupec() { Nazev="id_pracmist", Hlavicka="", Typ=typeof(int)}); 
				sloupce.Add(new SestavaSloupec() { Nazev="cis_pracmist", Hlavicka="", Typ=typeof(string)}); 
				sloupce.Add(new SestavaSloupec() { Nazev="naz_pracmist", Hlavicka="", Typ=typeof(string)}); 
                sloupce.Add(new SestavaSloupec() { Nazev = "oj_cislo", Hlavicka = "", Typ = typeof(string) });
                sloupce.Add(new SestavaSloupec() { Nazev = "oj_nazev", Hlavicka = "", Typ = typeof(string) });
                sloupce.Add(new SestavaSloupec() { Nazev = "oj_zkratka", Hlavicka = "", Typ = typeof(string) });
                sloupce.Add(new SestavaSloupec() { Nazev = "naz_stromu", Hlavicka = "", Typ = typeof(string) });
				sloupce.Add(new SestavaSloupec() { Nazev="poradi", Hlavicka="", Typ=typeof(int)}); 
				sloupce.Add(new SestavaSloupec() { Nazev="info1", Hlavicka="", Typ=typeof(string)});
				sloupce.Add(new SestavaSloupec() { Nazev="os_cislo", Hlavicka="", Typ=typeof(decimal)}); 
				sloupce.Add(new SestavaSloupec() { Nazev="prijmeni", Hlavicka="", Typ=typeof(string)}); 
				sloupce.Add(new SestavaSloupec() { Nazev="jmeno", Hlavicka="", Typ=typeof(string)}); 
				sloupce.Add(new SestavaSloupec() { Nazev="nastup", Hlavicka="", Typ=typeof(DateTime)}); 
				sloupec.Nazev="info2"; sloupec.Hlavicka=""; sloupec.Typ=typeof(string);  sloupce.Add(sloupec);
				sloupec.Nazev="pocet"; sloupec.Hlavicka=""; sloupec.Typ=typeof(int);  sloupce.Add(sloupec);
				sloupec.Nazev="nadpocet"; sloupec.Hlavicka=""; sloupec.Typ=typeof(int);  sloupce.Add(sloupec);
				sloupec.Nazev="neobsazeno"; sloupec.Hlavicka=""; sloupec.Typ=typeof(int);  sloupce.Add(sloupec);
				sloupec.Nazev="pocet_obsazenych"; sloupec.Hlavicka=""; sloupec.Typ=typeof(int);  sloupce.Add(sloupec);
				sloupec.Nazev="def_pocet_pro_sum"; sloupec.Hlavicka=""; sloupec.Typ=typeof(int);  sloupce.Add(sloupec);
				return sloupce;
			}

			//Konstruktor třídy.
			public DefSestavy_pp006(){
			}
		}
}
