/*
 * Describes one bank file format template: header, transaction, collective-transfer transaction
 * and footer texts, plus detail items that format individual placeholders. GetIdFromFormat finds
 * the template row valid for a format on a given date. LoadFromDb reads that row, fetches each
 * template text from a blob by its id and attaches the details from BankaSablDetail. A template
 * without a transaction text is rejected.
 */
using System;
using System.Collections.Generic;

namespace AlriDor.Prenosy.Banky
{
    public class BankaSablHlavicka
    {
		/// <summary>
		/// Chains to the parameterless constructor, so Detail is ready before Id is set.
		/// </summary>
		public BankaSablHlavicka(int id) : this()
		{
			this.Id = id;
			
        }

        public string Format { get; set; } = string.Empty;
        public string Popis { get; set; } = string.Empty;
        public string SablonaHlavicka { get; set; } = string.Empty;
        public string SablonaTransakce { get; set; } = string.Empty;
		public string SablonaTransakceSpolPrevod { get; set; } = string.Empty;
		public string SablonaPaticka { get; set; } = string.Empty;

		public List<BankaSablDetail> Detail { get; set; } = new List<BankaSablDetail>();

		public BankaSablHlavicka()
		{
			this.Detail = new List<Prenosy.Banky.BankaSablDetail>();
		}


		public static BankaSablHlavicka LoadFromDb(int id)
        {
            BankaSablHlavicka item = new BankaSablHlavicka();



            string prikaz_sql = @"select format, popis, id_blob_hlavicka, id_blob_transakce, id_blob_transakce_s, id_blob_paticka  from bank_sabl_hlavicka where id=@id ";
            Data.ParametryPrikazu prm = new()
            {
                new Data.VelmeZoInt32("id", id)
            };

            using (var rdr = Data.SqlPrikaz.ExecuteReader(prikaz_sql, prm))
            {
                // If no row matches, the texts stay empty and IdBlobTransakce stays 0, which
                // triggers the exception below.
                if (rdr.Read())
                {
                    item.Format = Data.GetNullOrData.GetString(rdr, 0, "");
                    item.Popis = Data.GetNullOrData.GetString(rdr, 1);
                    item.IdBlobHlavicka = Data.GetNullOrData.GetInt32(rdr, 2);
                    item.IdBlobTransakce = Data.GetNullOrData.GetInt32(rdr, 3, 0);
                    item.IdBlobTransakceSpolPrevod = Data.GetNullOrData.GetInt32(rdr, 4, 0);
                    item.IdBlobPaticka = Data.GetNullOrData.GetInt32(rdr, 5);

                    // Header, collective-transfer and footer blobs are optional; their texts stay
                    // empty when the id is null.
                    if (item.IdBlobHlavicka.HasValue)
                    {
                        item.SablonaHlavicka = Data.SqlPrikaz.ExecuteScalarBlobString(item.IdBlobHlavicka.Value);
                    }

                    // The transaction blob is read without a null check, and before the zero-id
                    // check below.
                    item.SablonaTransakce = Data.SqlPrikaz.ExecuteScalarBlobString(item.IdBlobTransakce);

                    if (item.IdBlobTransakceSpolPrevod.HasValue) 
                    {
                        item.SablonaTransakceSpolPrevod = Data.SqlPrikaz.ExecuteScalarBlobString(item.IdBlobTransakceSpolPrevod.Value);
                    }

                    if (item.IdBlobPaticka.HasValue)
                    {
                        item.SablonaPaticka = Data.SqlPrikaz.ExecuteScalarBlobString(item.IdBlobPaticka.Value);
                    }

                }
                
            }
            
            item.Id = id;

            // Reached both for a missing row and for a row with no transaction blob.
            if (item.IdBlobTransakce == 0) { 
                throw new Exception($"Chybí šablona transakce pro formát s id {id}");    
            }


            // Details are loaded by template id and tell _nahrady how to format specific
            // placeholders.
            item.Detail.AddRange( BankaSablDetail.LoadFromDb(item.Id));

            return item;


        }

		public static BankaSablHlavicka Load(int id)
		{
			BankaSablHlavicka item = LoadFromDb(id);
            
			return item;
		}

        public static int GetIdFromFormat(string format,DateTime obdobi)
        {
            // Validity is inclusive at both ends, and a null platnost_do means the template has no
            // end date.
            string sql = @"select id from bank_sabl_hlavicka  where format=@format and platnost_od <=@obdobi  and (platnost_do is null or platnost_do >=@obdobi)";
            Data.ParametryPrikazu prm = new()
            {
                new Data.VelmeZoString("format", format),
                new Data.VelmeZoDatum("obdobi", obdobi),
            };
            return Convert.ToInt32(Data.SqlPrikaz.ExecuteScalar<int>(sql, 0, ref prm));
        }


		public int Id { get; set; }
        /// <summary>
        /// Blob ids pointing to the stored template texts; the nullable ones mark optional parts.
        /// </summary>
        public int? IdBlobHlavicka { get; set; }
        public int IdBlobTransakce { get; set; }
        public int? IdBlobTransakceSpolPrevod { get; set; }
        public int? IdBlobPaticka { get; set; }


    }
}
