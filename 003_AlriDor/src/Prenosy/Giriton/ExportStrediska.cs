/*
 * Copies cost centres from the local centre register into Giriton. Export loads the register for
 * the DatOd–DatDo range, fetches the departments Giriton already has, keeps the register names
 * that Giriton lacks and posts each one separately. Nothing is updated or removed on the Giriton
 * side; only missing names are created, and the first failed request stops the run with an
 * exception.
 */
using AlriDor.Ciselniky;
using RestSharp;
using System;

namespace AlriDor.Prenosy.Giriton
{
    /// <summary>
    /// Třída pro export strendisek do Giriton CLOUD systému
    /// </summary>
    public class ExportStrediska: ExportItemBase
    {
        public ExportStrediska(DateTime datOd, DateTime datDo, GiritonExporEventArgs e) : base(datOd, datDo, e)
        {
         
        }

        /// <summary>
        /// Načti střediska z Giriton systému
        /// </summary>
        public DepartmentList GetHrDepartments()
        {
            DepartmentList result = new DepartmentList();

            var request = new RestRequest();

            // A GET to hr/departments; RestSharp deserializes the body into DepartmentList, and
            // any status other than 200 throws with the response attached.
            var response = this.CreateRestClient("hr/departments").Execute<DepartmentList>(request);
        

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new GiritonAPIStrediskoException(response);
            }
            return response.Data;
        }

        /// <summary>
        /// Načti střediska z knihy středisek
        /// </summary>
        public DepartmentList LoadDepartmentsFromDb()
        {
            DepartmentList dlist = new DepartmentList();

            System.Data.DataTable list;
            CisStredisko c = new CisStredisko() { RadkovePrava = false };
            list = c.VsechnaStrediska(DatOd, DatDo);
            for (int i = 0; i < list.Rows.Count; i++)
            {
                DepartmentResponse resp = new DepartmentResponse();
                // Only the trimmed str column is used, and it fills both name and nameComplete, so
                // a register entry 'S01 ' becomes name 'S01'.
                resp.name = list.Rows[i]["str"].ToString().Trim(); 
                resp.nameComplete = resp.name;
                dlist.entries.Add(resp);
            }
            return dlist;
        }



        public override void Export()
        {
           DepartmentList list = LoadDepartmentsFromDb();
           DepartmentList gir_list = GetHrDepartments();

             // Each missing entry is turned into a DepartmentRequest through the JSON round-trip
             // cast and posted in list order.
             _najdiRozdily(list, gir_list).entries.ForEach(
                p => PostHrDepartments((DepartmentRequest)p));

        }

        private  void PostHrDepartments(DepartmentRequest dep)
        {
            
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // For these requests id is null and hidden is false, so the body carries those two
            // values alongside the register name.
            string json = serializer.Serialize(dep);
            var client = this.CreateRestClient("hr/departments");
            var request = this.CreateRequest(json);

            var response = client.Execute(request);
            var content = response.Content;

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new GiritonAPIStrediskoException(response);
            }
            
        }

       

        /// <summary>
        /// Najde rozdíly ve zdrojovém systému mezi Giriton DB a normální DB
        /// </summary>
        /// <param name="db_list">střediska z knihy středisek</param>
        /// <param name="gir_list">střediska z Giriton systému</param>
        private DepartmentList _najdiRozdily(DepartmentList db_list, DepartmentList gir_list)
        {
            DepartmentList list = new DepartmentList();

            foreach (DepartmentResponse resp in db_list.entries)
            {
                // Matching is an exact, case-sensitive comparison on name. With register {A, B}
                // and Giriton {A}, only B is returned; a name repeated in the register is returned
                // once per occurrence.
                if (gir_list.entries.FindIndex(aa=>aa.name==resp.name) < 0)
                {
                    list.entries.Add(new DepartmentResponse() { name = resp.name, nameComplete=resp.name});
                }
            }
            return list;
        }

    }
}
