/*
 * Builds one fixed sample record and serializes it either once or as 5000 copies. The two
 * PBProxyMethod methods put the record into a list of StrPokus and write the result of
 * F_DataWindow.SerializeListToDwDataStyleWithStructure into the ref string. The two TestBridge
 * methods build a DataTable with the same column names and types and return F_Json.Serialize of
 * it. The same data therefore comes out in both formats and at both sizes. None of the methods
 * read their datum or cislo parameters.
 */
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.Data;

namespace AlriDor.Dochazka
{
    public class TestRychlostiBridgeProxy
    {
        [PBProxyMethod()]
        public static void TestProxy(DateTime datum, int cislo, [PBProxyType(typeof(DataTable))] ref string anv_data)
        {
            // Every field gets a constant except the two dates, which take the current time.
            StrPokus pokus = new StrPokus();
            pokus.i_cislo1 = 1;
            pokus.i_cislo2 = 2;
            pokus.dc_cislo3 = 3;
            pokus.dc_cislo4 = 4;
            pokus.dc_cislo5 = 5;
            pokus.dc_cislo6 = 6;
            pokus.s_text1 = "text_1";
            pokus.s_text2 = "text_2";
            pokus.s_text3 = "text_3";
            pokus.s_text4 = "text_4";
            pokus.ld_datum1 = DateTime.Now;
            pokus.ld_datum2 = DateTime.Now;

            var lst = new System.Collections.Generic.List<StrPokus>();

            lst.Add(pokus);

            // The serialized text is returned through the ref parameter; the method itself returns
            // nothing.
            anv_data = F_DataWindow.SerializeListToDwDataStyleWithStructure(ref lst);
        }

        [PBProxyMethod()]
        public static void TestProxy5000(DateTime datum, int cislo, [PBProxyType(typeof(DataTable))] ref string anv_data)
        {
            StrPokus pokus = new StrPokus();
            pokus.i_cislo1 = 1;
            pokus.i_cislo2 = 2;
            pokus.dc_cislo3 = 3;
            pokus.dc_cislo4 = 4;
            pokus.dc_cislo5 = 5;
            pokus.dc_cislo6 = 6;
            pokus.s_text1 = "text_1";
            pokus.s_text2 = "text_2";
            pokus.s_text3 = "text_3";
            pokus.s_text4 = "text_4";
            pokus.ld_datum1 = DateTime.Now;
            pokus.ld_datum2 = DateTime.Now;

            var lst = new System.Collections.Generic.List<StrPokus>();

            // The list ends up holding 5000 entries, all with the same field values, since pokus
            // is built once before the loop.
            for (int i = 0; i < 5000; i++)
            {
                lst.Add(pokus);
            }
            anv_data = F_DataWindow.SerializeListToDwDataStyleWithStructure(ref lst);
        }

        public static string TestBridge(DateTime datum, int cislo)
        {
            // The column names and types mirror the StrPokus fields, so this path serializes the
            // same shape as TestProxy.
            DataTable dt = new DataTable()
            {
                Columns = {
                    { "i_cislo1" ,typeof(int)},
                    { "i_cislo2" ,typeof(int)},
                    { "dc_cislo3" ,typeof(decimal)},
                    { "dc_cislo4" ,typeof(decimal)},
                    { "dc_cislo5" ,typeof(decimal)},
                    { "dc_cislo6" ,typeof(decimal)},
                    { "s_text1" ,typeof(string)},
                    { "s_text2" ,typeof(string)},
                    { "s_text3" ,typeof(string)},
                    { "s_text4" ,typeof(string)},
                    { "ld_datum1" ,typeof(DateTime)},
                    { "ld_datum2" ,typeof(DateTime)}
                }
            };

            DataRow row = dt.Rows.Add();

            row["i_cislo1"] = 1;
            row["i_cislo2"] = 2;
            row["dc_cislo3"] = 3;
            row["dc_cislo4"] = 4;
            row["dc_cislo5"] = 5;
            row["dc_cislo6"] = 6;
            row["s_text1"] = "text_1";
            row["s_text2"] = "text_2";
            row["s_text3"] = "text_3";
            row["s_text4"] = "text_4";
            row["ld_datum1"] = DateTime.Now;
            row["ld_datum2"] = DateTime.Now;

            // The JSON string is the return value here, not a ref parameter.
            return F_Json.Serialize(dt);
        }

        /**
         * vraci 5000 radku javascript pole
         */
        public static string TestBridge5000(DateTime datum, int cislo)
        {
            // Same columns as TestBridge, added one at a time instead of through a collection
            // initializer.
            DataTable dt = new DataTable();

            dt.Columns.Add("i_cislo1", typeof(int));
            dt.Columns.Add("i_cislo2", typeof(int));
            dt.Columns.Add("dc_cislo3", typeof(decimal));
            dt.Columns.Add("dc_cislo4", typeof(decimal));
            dt.Columns.Add("dc_cislo5", typeof(decimal));
            dt.Columns.Add("dc_cislo6", typeof(decimal));
            dt.Columns.Add("s_text1", typeof(string));
            dt.Columns.Add("s_text2", typeof(string));
            dt.Columns.Add("s_text3", typeof(string));
            dt.Columns.Add("s_text4", typeof(string));
            dt.Columns.Add("ld_datum1", typeof(DateTime));
            dt.Columns.Add("ld_datum2", typeof(DateTime));

            // Each pass adds a new row. DateTime.Now is read per row, so the date values can
            // differ slightly across the 5000 rows.
            for (int i = 0; i < 5000; i++)
            {
                DataRow row = dt.Rows.Add();
                row["i_cislo1"] = 1;
                row["i_cislo2"] = 2;
                row["dc_cislo3"] = 3;
                row["dc_cislo4"] = 4;
                row["dc_cislo5"] = 5;
                row["dc_cislo6"] = 6;
                row["s_text1"] = "text_1";
                row["s_text2"] = "text_2";
                row["s_text3"] = "text_3";
                row["s_text4"] = "text_4";
                row["ld_datum1"] = DateTime.Now;
                row["ld_datum2"] = DateTime.Now;
            }

            return F_Json.Serialize(dt);
        }
    }
}
