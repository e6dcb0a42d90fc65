using System;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.Data;
using System.Data;

namespace AlriDor.Funkce
{
    /// <summary>
    /// Vrací TRUE pokud je disponent dle kódu disponenta v DB platný.
    /// return: True = je platný, false=není platný
    /// </summary>
    public class F_PlatnyDisponent
    {

        /// <summary>
        /// Vrací TRUE pokud je disponent dle kódu disponenta v DB platný.
        /// return: True = je platný, false=není platný
        /// </summary>
        public static bool Get(String as_disponent, DateTime ad_obdobi, String chybova_hlaska)
        {
            //ad_obdobi je zbytečný parametr. Tohle je dost velký nezdar.
            as_disponent = as_disponent.SafeTrim();

            ParametryPrikazu prp = new ParametryPrikazu();
            prp.Add(new VelmeZo("disponent", DbType.String, as_disponent));
            int li = SqlPrikaz.ExecuteScalar<int>(@"select count(*) 
                                                          from disponenti 
                                                         where disponent =@disponent
                                                           and (prizn <> '*' or prizn is null)", 0, ref prp);
            if (li > 0)
            {
                return true;
            }

            return false;
        }


    }
}
