/*
 * Provides the shared plumbing for the Giriton export: a base class holding the period, the
 * options and the REST client setup, the option bag itself, and a dispatcher that builds the
 * department and employee exporters and runs the ones requested. The static Export entry point
 * reads the zero-padding width from the parameter store, fills the options and runs departments,
 * employees or both. When both run, departments go first, and an exception from them stops the
 * employee export.
 */
using AlriDor.Extensions;
using AlriDor.Funkce;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;


namespace AlriDor.Prenosy.Giriton
{
    class DeparmentResponse
    {
    }

    public class GiritonImport
    {

        private string _token;
    }

    /// <summary>
    /// Základní třída exportu do systému od firmy Giriton
    /// </summary>
    public abstract class ExportItemBase
    {
        private String _token;
        private DateTime _dat_od;
        private DateTime _dat_do;

        private GiritonExporEventArgs _eventArgs;

        public abstract void Export();

        public GiritonExporEventArgs Params
        {
            get
            {
                return _eventArgs;
            }
        }


        public Uri APIUrl
        {
            get
            {
                // Every call path is appended to this fixed base address.
                return new Uri("https://rest.giriton.com/system/api/");
            }
        }

        /// <summary>
        /// datum,píjemné zúčtování od 
        /// </summary>
        public DateTime DatOd
        {
            get
            {
                return _dat_od;
            }
        }



        /// <summary>
        /// datum,píjemné zúčtování do 
        /// </summary>
        public DateTime DatDo
        {
            get
            {
                return _dat_do;
            }
        }

        /// <summary>
        /// Jedinečný token GIRITON systému
        /// </summary>
        public string Token
        {
            get { return _token; }
        }


        public ExportItemBase(DateTime datOd, DateTime datDo, GiritonExporEventArgs par)
        {
            _dat_od = datOd;
            _dat_do = datDo;
            _eventArgs = par;
            // The token is read from the parameter store at construction, under the key gir_token.
            _init();
        }
        private void _init()
        {
            _token = Parametr_cti.Get("gir_token");
        }
        protected RestClient CreateRestClient(string funkce_k_volani)
        {
            // Sets TLS 1.2 on the process-wide ServicePointManager, so it affects every later HTTP
            // connection in the process, not just this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // The path, which may carry a query string, is appended to the base URL as plain text.
            var client = new RestClient(APIUrl?.ToString() + funkce_k_volani);
            Dictionary<String, String> headers = new Dictionary<String, String>();

            // Every request from this client carries the giriton-token header, read from the
            // giriton_token parameter on each call.
            headers.Add("giriton-token", Parametr_cti.Get("giriton_token"));
            client.AddDefaultHeaders(headers);
            return client;
        }

        /// <summary>
        /// Builds a POST with the given JSON as the raw body; callers use it both to create records
        /// and to read a single person.
        /// </summary>
        protected RestRequest CreateRequest(String json)
        {
            var request = new RestRequest();
            request.AddHeader("giriton-token", AlriDor.Funkce.Parametr_cti.Get("giriton_token"));
            request.AddHeader("content-type", "application/json");
            request.Method = RestSharp.Method.POST;
            request.AddHeader("Accept", "application/json");
            request.Parameters.Clear();
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            return request;
        }
    }

    /// <summary>
    /// Event argument slouží pro předávání paramatrů do procesu exportu
    /// </summary>
    public class GiritonExporEventArgs : EventArgs
    {
        /// <summary>
        /// exportuj PočetCiifer
        /// </summary>
        public Int32 ExportZam_PocetCislicVcetnePredrazNul { get; set; }
        /// <summary>
        /// exportuj jen pracovníky, kteří mají do poznámky napsán text "GIRITON"
        /// </summary>
        public bool ExportZam_JenSPoznGiriton { get; set; }
        /// <summary>
        /// exportuj jen určité os_čísla pracovníků - seznam os. čísel oddělených čárkou
        /// </summary>
        public string ExportZam_JenOsCisla { get; set; }


        public GiritonExporEventArgs()
        {
            // Defaults to no note filter; the padding width stays 0 and the number list stays null
            // until set.
            ExportZam_JenSPoznGiriton = false;
        }
    }

    /// <summary>
    /// Třída pro export všech dat GIRITON REST
    /// </summary>
    public class ExportItems
    {
        private DateTime _datOd;
        private DateTime _datDo;
        private GiritonExporEventArgs _eventArgs;


        public ExportItems(DateTime adOd, DateTime adDo, GiritonExporEventArgs e)
        {
            _datOd = adOd;
            _datDo = adDo;
            _eventArgs = e;
        }

        protected List<ExportItemBase> Items
        {
            // A new pair of exporters is built on each read, departments first and then employees,
            // so ExecuteAll keeps that order.
            get
            {
                return new List<ExportItemBase>(){
            new ExportStrediska(_datOd,_datDo,_eventArgs),
            new ExportZamestnanci(_datOd,_datDo,_eventArgs) };
            }
        }

        public void Execute(ExportItemBase item)
        {
            item.Export();
        }

        public void ExecuteAll()
        {
            Items.ForEach(p => p.Export());
        }


        [AlriDor.Obecne.PBProxyMethod]
        public static void Export(bool stred, bool zamest, bool kalendare, DateTime ad_od, DateTime ad_do, bool jenSpoznamkou, string os_cisla)
        {
            Int32 nuly = 0;

            GiritonExporEventArgs par = new GiritonExporEventArgs();
            par.ExportZam_PocetCislicVcetnePredrazNul = 0;
            // A missing or non-numeric giriton_nuly leaves the width at 0, which means numbers are
            // sent unpadded.
            if (Int32.TryParse(AlriDor.Funkce.Parametr_cti.Get("giriton_nuly"), out nuly))
            {
                par.ExportZam_PocetCislicVcetnePredrazNul = nuly;
            }
            par.ExportZam_JenSPoznGiriton = jenSpoznamkou;
            par.ExportZam_JenOsCisla = os_cisla;

            ExportItems data = new ExportItems(ad_od, ad_do, par);

            // Departments and employees together run through ExecuteAll. With only one flag set,
            // the matching exporter is picked by exact type; with neither set, nothing runs.
            if (stred && zamest)
            {
                data.ExecuteAll();
                return;
            }
            if (stred)
            {
                data.Execute(data.Items.Find(aa => aa.GetType() == typeof(ExportStrediska)));
                return;
            }
            if (zamest)
            {
                data.Execute(data.Items.Find(aa => aa.GetType() == typeof(ExportZamestnanci)));
                return;
            }
        }


    }
}
