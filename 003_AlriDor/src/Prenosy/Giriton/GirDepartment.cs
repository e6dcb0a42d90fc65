/*
 * Data shapes for Giriton departments: the response form read from the API, a list wrapper whose
 * count is taken from its entries, and the request form posted to create a department. The
 * explicit casts between the two forms serialize to JSON and back, so only same-named properties
 * survive, and entryTimestamp, inGraphId and hierarchy are lost going to a request.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AlriDor.Prenosy.Giriton
{
    /// <summary>
    /// Odpověď Giriton serveru při dotazu na pracoviště
    /// </summary>
    public class DepartmentResponse
    {
        public static explicit operator DepartmentRequest(DepartmentResponse obj)
        {
            return JsonConvert.DeserializeObject<DepartmentRequest>(JsonConvert.SerializeObject(obj));
        }
        public String id { get; set; }
        public String entryTimestamp { get; set; }
        public string name { get; set; }
        public String nameComplete { get; set; }
        public String inGraphId { get; set; }
        public String hierarchy { get; set; }
        public bool hidden { get; set; }
    }

    public class DepartmentList
    {
        /// <summary>
        /// The constructor gives entries an empty list, so a fresh list can be added to without a
        /// null check.
        /// </summary>
        public DepartmentList()
        {
            entries = new List<DepartmentResponse>();
        }
        public int count { get { return entries.Count; } }
        public List<DepartmentResponse> entries { get; set; }
        public DateTime newestTimestamp { get; set; }
    }

    /// <summary>
    /// Třída požadavku stredisko
    /// </summary>
    public class DepartmentRequest
    {
        public static explicit operator DepartmentResponse(DepartmentRequest obj)
        {
            return JsonConvert.DeserializeObject<DepartmentResponse>(JsonConvert.SerializeObject(obj));
        }
        public string id { get; set; }
        public string name { get; set; }
        public string nameComplete { get; set; }
        public bool hidden { get; set; }
    }
}
