/*
 * Defines the body posted to Giriton to create or update a person. The explicit cast to
 * PersonResponse goes through a JSON round trip, so values move only between same-named
 * properties, and tagsToAdd and tagsToRemove are dropped. The constructor starts departments and
 * the three tag lists empty, while presenceCardIds stays null until set.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AlriDor.Prenosy.Giriton
{
    public class PersonRequest
    {
        public static explicit operator PersonResponse(PersonRequest obj)
        {
            return JsonConvert.DeserializeObject<PersonResponse>(JsonConvert.SerializeObject(obj));
        }

        public PersonRequest()
        {
            departments = new List<DepartmentRequest>();
            tags = new List<string>();
            tagsToAdd = new List<string>();
            tagsToRemove = new List<string>();
        }

        public string id { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string number { get; set; }
        public string dateOfBirth { get; set; }
        public string birthNumber { get; set; }
        public string email { get; set; }
        public string phoneNumber { get; set; }
        public string jobPosition { get; set; }
        public string employmentContract { get; set; }
        public string bankAccountNumber { get; set; }
        /// <summary>
        /// Nullable here, so a request can leave photo consent unset.
        /// </summary>
        public bool? consentToBeingPhotographed { get; set; }

        public string employmentStartDate { get; set; }
        public string employmentEndDate { get; set; }

        public Price hourSalary { get; set; }

        public Double? weeklyWorkHourFund { get; set; }
        public Double? weeklyWorkHourFundTotal { get; set; }

        public Address address { get; set; }

        public List<DepartmentRequest> departments { get; set; }
        public List<String> tags { get; set; }
        public List<String> tagsToAdd { get; set; }
        public List<String> tagsToRemove { get; set; }
        public List<String> presenceCardIds { get; set; }
    }
}
