/*
 * Holds two settings, casy and doba, each just an Enabled flag. The constructor creates both
 * objects, so neither property starts as null.
 */
using System;
using System.Xml.Serialization;

namespace AlriDor.Dochazka
{
    public class PorizovaniZaznamuSetting
    {

        public PorizovaniZaznamu casy { get; set; }
        public PorizovaniZaznamu doba { get; set; }

        public PorizovaniZaznamuSetting()
        {
            casy = new PorizovaniZaznamu();
            doba = new PorizovaniZaznamu();
        }
    }

    public class PorizovaniZaznamu
    {
        public Boolean Enabled { get; set; }
    }
}
