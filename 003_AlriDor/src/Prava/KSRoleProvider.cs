/*
 * Supplies ASP.NET role membership from database tables. A user's roles are the names of role rows
 * linked to the login and valid at the current time, expanded recursively with every role beneath
 * them in the role tree. Lookups, existence checks and listings query the database on each call.
 * Creating and deleting roles goes through PravaAkce, and the user-to-role assignment operations
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;
using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.Prava
{
    /// <summary>
    /// Poskytovatel roli portalu (web.config roleManager, name="KSRoleProvider"): role uzivatele
    /// z prv_user_role platne k dnesku, nazvy z prv_role_cisel, podrizene role z prv_role_strom.
    /// </summary>
    public class KSRoleProvider : RoleProvider
    {
        public override string ApplicationName { get; set; }

        /// <summary>Nazvy roli prihlasovaciho jmena platnych ted, vcetne podrizenych roli.</summary>
        public override string[] GetRolesForUser(string username)
        {
            // The current local time, formatted by DateTimeToString17, is compared with dat_od and
            // dat_do; a null dat_do means the assignment has no end.
            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZoString("login", username),
                new VelmeZoString("now", F_DateTime.DateTimeToString17(DateTime.Now))
            };
            List<string> role = SqlPrikaz.ExecuteScalarList<string>("SELECT c.role1 FROM prv_user_role u, prv_role_cisel c WHERE c.role_id = u.role_id" +
                " AND u.userna = @login AND u.dat_od <= @now AND (u.dat_do >= @now OR u.dat_do IS NULL)", null, ref pars);
            List<string> vysledek = new List<string>();
            // Empty names are skipped, and a name already gathered, directly or as a subrole, is
            // neither added nor expanded again. Example: with direct roles A and B and tree A→C,
            // the result is A, C, B.
            foreach (string nazev in role.Where(r => !string.IsNullOrEmpty(r)))
            {
                if (!vysledek.Contains(nazev))
                {
                    vysledek.Add(nazev);
                    DoplnitSubrole(nazev, ref vysledek);
                }
            }
            return vysledek.ToArray();
        }

        /// <summary>Prida do seznamu nazvy vsech podrizenych roli (prv_role_strom) dane role, ktere v nem jeste nejsou.</summary>
        public static void DoplnitSubrole(string nazevRole, ref List<string> role)
        {
            // Each new subrole is added before its own subroles are read, so a cycle such as A→C→A
            // stops at the Contains check instead of recursing forever; the result is in
            // depth-first order.
            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZoString("role", nazevRole) };
            List<string> podrizene = SqlPrikaz.ExecuteScalarList<string>("SELECT c.role1 FROM prv_role_cisel r, prv_role_strom s, prv_role_cisel c" +
                " WHERE r.role1 = @role AND s.role_id = r.role_id AND c.role_id = s.subrole_id", null, ref pars);
            foreach (string nazev in podrizene.Where(r => !string.IsNullOrEmpty(r)))
            {
                if (!role.Contains(nazev))
                {
                    role.Add(nazev);
                    DoplnitSubrole(nazev, ref role);
                }
            }
        }

        /// <summary>
        /// Builds the whole expanded role list, with all its queries, on every call; the name
        /// comparison is case-sensitive.
        /// </summary>
        public override bool IsUserInRole(string username, string roleName) => GetRolesForUser(username).Contains(roleName);

        public override bool RoleExists(string roleName)
        {
            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZoString("role", roleName) };
            // True when at least one prv_role_cisel row has exactly that name.
            return SqlPrikaz.ExecuteScalar<int>("SELECT COUNT(*) FROM prv_role_cisel WHERE role1 = @role", 0, ref pars) > 0;
        }

        public override string[] GetAllRoles()
        {
            ParametryPrikazu pars = new ParametryPrikazu();
            // Unlike GetRolesForUser, lists every role name, sorted, without skipping empty names
            // or checking validity dates.
            return SqlPrikaz.ExecuteScalarList<string>("SELECT role1 FROM prv_role_cisel ORDER BY role1", null, ref pars).ToArray();
        }

        public override void CreateRole(string roleName) => PravaAkce.CreateRole(roleName);

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            // The name goes to PravaAkce.DeleteRole as both arguments, and true is returned
            // whatever that call does.
            PravaAkce.DeleteRole(roleName, roleName);
            return true;
        }

        // Prirazovani uzivatelu k rolim dela portal sam (PortalUsers), pres poskytovatele se nedela.
        public override void AddUsersToRoles(string[] usernames, string[] roleNames) => throw new NotSupportedException();
        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames) => throw new NotSupportedException();
        public override string[] GetUsersInRole(string roleName) => throw new NotSupportedException();
        public override string[] FindUsersInRole(string roleName, string usernameToMatch) => throw new NotSupportedException();
    }
}
