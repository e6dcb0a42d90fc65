/*
 * Defines the person records read from Giriton and built from the payroll database, plus the paged
 * list wrapper returned by the employee query. A PersonResponse converts to a PersonRequest by
 * JSON round trip, so entryTimestamp and the computed os_cislo are not carried over, and
 * departments become DepartmentRequest items matched by property name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AlriDor.Prenosy.Giriton
{
    public class PersonList
    {
        public PersonList()
        {
            entries = new List<PersonResponse>();
        }
        /// <summary>
        /// count is derived from entries rather than stored.
        /// </summary>
        public int count { get { return entries.Count; } }
        public List<PersonResponse> entries { get; set; }
        public String newestTimestamp { get; set; }

    }


    public class PersonResponse
    {
        public PersonResponse()
        {
            departments = new List<DepartmentResponse>();
            tags = new List<string>();
            presenceCardIds = new List<String>();
        }
        public static explicit operator PersonRequest(PersonResponse obj)
        {
            return JsonConvert.DeserializeObject<PersonRequest>(JsonConvert.SerializeObject(obj));
        }



        public string id { get; set; }
        public string entryTimestamp { get; set; }

        public string firstName { get; set; }
        public string lastName { get; set; }
        public string number { get; set; }
        /// <summary>
        /// Personal number parsed from number by F_String.StrDecNum. The export matches database
        /// and Giriton people on this value, and it changes whenever number is set.
        /// </summary>
        public decimal? os_cislo
        {
            get
            {
                return Funkce.F_String.StrDecNum(number);
            }
        }
       
        public string dateOfBirth { get; set; }
        public string birthNumber { get; set; }
        public string email { get; set; }
        public string phoneNumber { get; set; }
        public string jobPosition { get; set; }
        public string employmentContract { get; set; }
        public string bankAccountNumber { get; set; }
        public bool consentToBeingPhotographed { get; set; }


        public string employmentStartDate { get; set; }
        public string employmentEndDate { get; set; }

        public Price hourSalary { get; set; }

        public Double? weeklyWorkHourFund { get; set; }
        public Double? weeklyWorkHourFundTotal { get; set; }

        public Address address { get; set; }

        public List<DepartmentResponse> departments { get; set; }
        public List<string> tags { get; set; }
        public List<string> presenceCardIds { get; set; }
    }
}
