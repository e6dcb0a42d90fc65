/*
 * Converts Dch_Casy.Status to and from its one-letter database value, where only Deleted has a
 * letter, "D".
 */
using System;
using AlriDor.Data;
using AlriDor;
using System.Web;
using AlriDor.Dochazka;

namespace AlriDor.Dochazka
{
    public static class DchCasyExtensions
    {
        /// <summary>
        /// Any status other than Deleted yields null.
        /// </summary>
        public static string ToDBHodnota(this Dch_Casy.Status status)
        {
            if (status == Dch_Casy.Status.Deleted)
                return "D";
            return null;
        }

        public static Dch_Casy.Status ParseDchCasyStatus(this string dbStatus)
        {
            if (dbStatus == null)
                return Dch_Casy.Status.None;
            // Trim and ToUpper let padded or lower-case values such as " d" still read as Deleted.
            if (dbStatus.Trim().ToUpper() == "D")
                return Dch_Casy.Status.Deleted;
            return Dch_Casy.Status.None;
        }
    }
}
