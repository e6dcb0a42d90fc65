/*
 * Implementace IIdentity pro guest účet. IIdentity je důležitá pro administaci rolí a funkcí
 * (Volání IsInRole pro Roles nebo GenericPrincipial.IsInRole). IsInRole(meta_popis)
 * 
 * */
using System.Security.Principal;

namespace AlriDor.Security
{
    public class GuestIdentity : IIdentity
    {
        //Instance proměnné
        private string _name;

        //Konstruktor
        public GuestIdentity(string name)
        {
            _name = name;
        }

        public string AuthenticationType
        {
            get { return "Guest"; }
        }

        public bool IsAuthenticated
        {
            get { return false; }
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
