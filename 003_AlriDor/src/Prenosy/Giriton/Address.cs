/*
 * Holds a worker's address as plain settable properties; the employee export fills street, city,
 * postal code and country from the database and attaches it to each person.
 */
using System;

namespace AlriDor.Prenosy.Giriton
{
    /// <summary>
    /// Adresa pracovníka
    /// </summary>
    public class Address
    {
        public string street { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string countryCode { get; set; }
        public string postalCode { get; set; }
        public Double? longitude { get; set; }
        public Double? latitude { get; set; }
        public int? accuracy { get; set; }
        public string addressType { get; set; }
    }
}
