using System.Collections.Generic;

using AlriDor.Data;
using AlriDor.PB.DataStore;

namespace AlriDor.PriveNor.DataGroups
{
    /// <summary>
    /// Třída pro čtení dat ze skupiny dat UzivateleObveRia = zobrazí všechny uživatele systému k16+.
    /// </summary>
    class UzivateleObveRia : DataRead
    {
        public UzivateleObveRia(APIType aAPIType) : base(aAPIType)
        {
            // TypUzivatelePrtl is the only option GetData accepts for this group. It chooses
            // between standard portal users and Eagree users.
            AllowedOptionsForGetData = new List<string>() { "TypUzivatelePrtl" };
        }

        /// <summary>
        /// Název skupiny dat.
        /// </summary>
        public override string ItemGroup => "UzivateleObveRia";

        /// <summary>
        /// Metoda provádí před vlastní zpracování metody GetData.
        /// Pokud je nastavena volba TypUzivatelePrtl:
        /// 1 (Standard) = data, kde typ <> 'e' nebo IS NULL
        /// 2 (Eagree) = data, kde typ = 'e'
        /// </summary>
        protected override void PreGetData()
        {
            // A missing option defaults to 1, so users of type 'e' are left out unless the caller
            // asks for them. Any value other than 1 or 2 adds no condition and returns every user.
            int iTypUzivatelePrtl = Options.GetOptionValue<int>("TypUzivatelePrtl", 1, false);
            if (iTypUzivatelePrtl == 1)
            {
                Options.AddSQLCondition("typ <> 'e' OR typ IS NULL");
            }
            else if (iTypUzivatelePrtl == 2)
            {
                Options.AddSQLCondition("typ = 'e'");
            }
        }
    }
}
