/*
 * Builds and answers the application's permission model: a catalog of numbered actions with
 * menu-path labels, the roles a user holds, and the role-to-action grants valid at the current
 * moment. NabidkaAkci builds the catalog through PridejAkci. PridejAkci filters each id through
 * AkceVisible and, when labels are wanted, rebuilds each label from the application menu, which is
 * held in the web cache for five minutes. GetUserRoleNames and GetUserRoleIDs collect roles from a
 * membership provider, user profiles, configured defaults or work-position attributes, and
 * AkceProRole turns role ids into a grant table. PristupPovolen checks access against a grant
 * table stored in the session and against the catalog that DostupneAkce keeps there, so it returns
 * false until such a table has been stored. The remaining methods read and maintain the role list
 * in prv_role_cisel for data-bound pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.ComponentModel;
using System.Security;
using AlriDor;
using AlriDor.Data;
using AlriDor.Prava;
using AlriDor.Exceptions;
using AlriDor.Diagnostics;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Personal;
using AlriDor.PracovniMista;
using AlriDor.Pozadavky;
using AlriDor.Hodnoceni;
using AlriDor.Dochazka;

namespace AlriDor.Prava
{
    /// <summary>
    /// Holds only static members. The DataObject attribute lets designer data sources find the
    /// class; GetAllRoles, CreateRole, UpdateRole and DeleteRole carry DataObjectMethod attributes
    /// for select, insert, update and delete.
    /// </summary>
    [DataObject]
    public class PravaAkce
    {
        /// <summary>
        /// Private, so the type is reached only through its static members; there is no instance
        /// state.
        /// </summary>
        private PravaAkce()
        {
        }

        /// <summary>
        /// Action ids that may be loaded outside a web application: AkceProRole adds an IN filter
        /// on this list whenever Globals.IsWebApp() is false, so grants for any other action are
        /// not read there. Each access builds a new list, so a caller that edits the returned list
        /// changes nothing for later callers.
        /// </summary>
        public static List<int> PravaAkceProMobilClienta
        {
            get
            {
                return new List<int> { 364, 366, 112, 303, 182, 361, 180, 515, 215, 14, 16 };
            }
        }

        /// <summary>
        /// Adds roleID to rolesIDs, followed by the subrole ids stored for it in prv_role_strom,
        /// keeping each id at most once. GetUserRoleIDs calls it once per directly assigned role,
        /// always with the same list, so a role reached from two assigned roles is listed only
        /// once. The list is changed in place and is the result; nothing is returned.
        /// </summary>
        private static void _AddWithSubRoles(int roleID, ref List<int> rolesIDs)
        {
            // An id already in the list ends the call at once. This keeps ids unique and stops a
            // cycle in prv_role_strom from recursing without end.
            if (rolesIDs.Contains(roleID))
            {
                return;
            }

            rolesIDs.Add(roleID);
            // Rows come back in database order, and that order sets the order of the subroles in
            // the result list.
            using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT subrole_id FROM prv_role_strom WHERE role_id = " + roleID.ToString(), null))
            {
                while (reader.Read())
                {
                    // A null subrole_id reads as 0, and the test below skips it, so role 0 is
                    // never added.
                    int subRoleID = GetNullOrData.GetInt32(reader, 0, 0);
                    if (subRoleID != 0 && !rolesIDs.Contains(subRoleID))
                    {
                        rolesIDs.Add(subRoleID);
                        _AddWithSubRoles(subRoleID, ref rolesIDs);
                    }
                }
            }
        }

        /// <summary>
        /// One node of the application menu as PridejAkci uses it. id and parent link the nodes
        /// into a tree, pravo holds the comma-separated right ids the item stands for, and title is
        /// the menu text without its [% and %] markers. Instances are built from rows of _menu or
        /// _menu_bez_vyjimek, by get_zaznam_z_menu and by the parent walk in PridejAkci.
        /// </summary>
        class zaznam_v_menu
        {
            public zaznam_v_menu()
            {
            }
            public zaznam_v_menu(int? p_id, int? p_parent, string p_pravo, string p_title)
            {
                id = p_id;
                parent = p_parent;
                pravo = p_pravo;
                title = p_title;
            }
            public int? id { get; set; }
            /// <summary>
            /// Id of the enclosing node. The walk in PridejAkci stops when neither menu table has a
            /// row with this id. A null parent also ends the walk, because no row id compares equal
            /// to null.
            /// </summary>
            public int? parent { get; set; }
            public string pravo { get; set; }
            public string title { get; set; }
        }

        /// <summary>
        /// Menu table read by TMenu.GetMenu with its last flag set to true and shared through the
        /// application cache under the key PAMenu for five minutes. All requests in that window see
        /// the same rows, so menu changes reach the action labels only after the entry expires.
        /// When no table is available the getter returns an empty one rather than null, so lookups
        /// simply find nothing.
        /// </summary>
        private static DataTable _menu
        {
            get
            {
                var menu = CacheInfo.GetItemFromCache("PAMenu");

                if (menu == null)
                {
                    menu = TMenu.GetMenu("[%KS Portál%]", -1, TMenu.Media(), false, true);

                    CacheInfo.AddItemToCache("PAMenu", menu, minutes: 5, priority: System.Web.Caching.CacheItemPriority.Normal);
                }

                return menu != null ? (DataTable)menu : new DataTable();
            }
        }
        /// <summary>
        /// The same menu read with the last GetMenu flag set to false, cached separately under
        /// PAMenuBV. Every lookup tries _menu first and falls back to this table, so a node found
        /// only here still places an action in the tree.
        /// </summary>
        private static DataTable _menu_bez_vyjimek
        {
            get
            {
                var menu = CacheInfo.GetItemFromCache("PAMenuBV");

                if (menu == null)
                {
                    menu = TMenu.GetMenu("[%KS Portál%]", -1, TMenu.Media(), false, false);

                    CacheInfo.AddItemToCache("PAMenuBV", menu, minutes: 5, priority: System.Web.Caching.CacheItemPriority.Normal);
                }

                return menu != null ? (DataTable)menu : new DataTable();
            }
        }

        /// <summary>
        /// Shorthand for an action with no fallback right: its label is placed using only its own
        /// id, or an earlier row with the same last segment.
        /// </summary>
        private static void PridejAkci(DataTable akce, bool bez_popisu, int id, string nazev)
        {
            PridejAkci(akce, bez_popisu, id, null, nazev);
        }

        /// <summary>
        /// Adds one row (id, label) to akce when AkceVisible lets the id through. nazev must have
        /// the form path;segments:mode. The part after the colon is kept as the mode, and the path
        /// is rebuilt from the menu tree so the label follows the menu's own structure.
        /// pravo_v_menu names a right whose menu node stands in for this id; this is used for
        /// actions that have no menu entry of their own. With bez_popisu the label is left empty
        /// and no menu lookup is made, which is the cheap form that DostupneAkce asks for.
        /// </summary>
        private static void PridejAkci(DataTable akce, bool bez_popisu, int id, int? pravo_v_menu, string nazev)
        {
            // povolen is true here, so the menu-optimization setting never removes an id at this
            // point. Only the per-id rules in the switch of AkceVisible apply, on top of the
            // conditions NabidkaAkci tests before calling.
            if (AkceVisible(id, true))
            {
                if (bez_popisu)
                {
                    nazev = "";
                }
                else
                {
                    // Split(':')[1] throws IndexOutOfRangeException when nazev has no colon, so
                    // every label passed in must carry a mode after a colon. Example:
                    // Zaměstnanec;Osobní údaje:prohlížení gives menu = prohlížení and nazev =
                    // Zaměstnanec;Osobní údaje.
                    var menu = nazev.Split(':')[1];
                    nazev = nazev.Split(':')[0];
                    // When the first segment equals the root literal tested here, no menu lookup
                    // is made: that segment is dropped and the rest is kept as written. Example: a
                    // dashboard label root;Dashboard;Odkazy:prohlížení becomes
                    // Dashboard;Odkazy:prohlížení.
                    if (nazev.Split(';').First() == "KS Portál")
                    {
                        nazev = string.Join(";", nazev.Split(';').Skip(1)) + ":" + menu;
                    }
                    else
                    {
                        // The node is looked up first by this action's own id and then by
                        // pravo_v_menu; in each lookup the first node whose pravo list contains
                        // the id wins.
                        var z = get_zaznam_z_menu(id);
                        if (z == null && pravo_v_menu != null)
                        {
                            z = get_zaznam_z_menu(pravo_v_menu.Value);
                        }
                        // Last resort: an already added row whose path ends in the same segment as
                        // this label lends its action id, and the node for that id is used. Rows
                        // are added in call order, so this can only find actions registered
                        // earlier in NabidkaAkci.
                        if (z == null)
                        {
                            var r = akce.AsEnumerable().Where(radek =>
                            AlriDor.Data.GetNullOrData.GetString(radek["popis"], "", true).Split(':')[0].Split(';').Last() == nazev.Split(';').Last());
                            int? parent = r.Select(radek => AlriDor.Data.GetNullOrData.GetInt32(radek["akce"])).FirstOrDefault();
                            if (parent != null)
                            {
                                z = get_zaznam_z_menu((int)parent);
                            }
                        }
                        if (z != null)
                        {
                            // Only actions placed without pravo_v_menu have their written path
                            // trimmed. A path given together with pravo_v_menu is kept whole, and
                            // the walk below only puts the ancestors in front of it.
                            if (pravo_v_menu == null)
                            {
                                // The written path is cut so that it starts at the node's own
                                // title, because the walk below adds only that node's ancestors.
                                // Example: path A;B;C with a node titled B becomes B;C. With a
                                // node titled C it becomes C, and with a title that is not among
                                // the segments only C is kept.
                                if (nazev.Split(';').Last() != z.title)
                                {
                                    int q;
                                    bool nalezen = false;
                                    for (q = 0; q < nazev.Split(';').Length; q++)
                                    {
                                        if (nazev.Split(';')[q] == z.title)
                                        {
                                            nalezen = true;
                                            break;
                                        }
                                    }
                                    if (nalezen)
                                    {
                                        // IndexOf finds the first place the matched segment's text
                                        // occurs anywhere in the path, and the cut starts there.
                                        int poz = nazev.IndexOf(nazev.Split(';')[q]);
                                        nazev = nazev.Substring(poz, nazev.Length - poz);
                                    }
                                    else
                                        nazev = nazev.Split(';').Last();
                                }
                                else
                                    nazev = z.title;
                            }

                            // tt keeps the node from the previous step. Once the _menu lookup
                            // returns null, z is null, so the fallback lookup in _menu_bez_vyjimek
                            // has to read the parent id from tt.
                            var tt = z;
                            do
                            {
                                // The lambda reads z while FirstOrDefault runs, before the
                                // assignment, so it compares against the parent of the current
                                // node. Each pass adds one ancestor title at the front, and the
                                // start node's own title is never added by this loop. That is why
                                // the trimming above keeps it, and why labels passed with
                                // pravo_v_menu begin with that node's title. Example: if the start
                                // node's parent is titled P1 and P1's parent is titled P0 with no
                                // further parent, B;C becomes P0;P1;B;C.
                                z = _menu.AsEnumerable().Where(radek =>
                                AlriDor.Data.GetNullOrData.GetInt32(radek["id"], 0) == z.parent).Select(
                                radek => new zaznam_v_menu(
                                GetNullOrData.GetInt32(radek["id"]),
                                GetNullOrData.GetInt32(radek["parent"]),
                                radek["pravo"].SafeString(),
                                AlriDor.Data.GetNullOrData.GetString(radek["value"], "", true).
                                Replace("[%", "").Replace("%]", ""))).FirstOrDefault();
                                if (z == null)
                                {
                                    z = _menu_bez_vyjimek.AsEnumerable().Where(radek =>
                                    AlriDor.Data.GetNullOrData.GetInt32(radek["id"], 0) == tt.parent).Select(
                                    radek => new zaznam_v_menu(
                                    GetNullOrData.GetInt32(radek["id"]),
                                    GetNullOrData.GetInt32(radek["parent"]),
                                    radek["pravo"].SafeString(),
                                    AlriDor.Data.GetNullOrData.GetString(radek["value"], "", true).
                                    Replace("[%", "").Replace("%]", ""))).FirstOrDefault();
                                }
                                if (z != null)
                                {
                                    nazev = z.title + ";" + nazev;
                                }
                                tt = z;
                            } while (z != null);
                            // The mode cut off at the start is put back after the rebuilt path.
                            nazev += ":" + menu;
                        }
                        else
                        {
                            // Actions with no menu node at all go under the fixed first segment
                            // Nezařazeno and keep their written path.
                            nazev = "Nezařazeno;" + nazev + ":" + menu;
                        }
                    }
                }

                // Values go by position into the two columns NabidkaAkci created, akce and then
                // popis. A second call with the same id adds a second row; no check for existing
                // ids is made here.
                akce.Rows.Add(id, nazev);
            }
        }

        /// <summary>
        /// Finds the first menu node whose comma-separated pravo list contains the given id as a
        /// whole entry, searching _menu and then _menu_bez_vyjimek. Both sides are wrapped in
        /// commas, so 12 matches a list 5,12 but not 112 or 120. Returns null when neither table
        /// has such a row; titles come back with the [% and %] markers removed.
        /// </summary>
        private static zaznam_v_menu get_zaznam_z_menu(int pravo)
        {
            zaznam_v_menu z = _menu.AsEnumerable().Where(radek =>
            ("," + radek["pravo"].SafeString("") + ",").Contains("," + pravo.ToString() + ",")).Select(
            radek => new zaznam_v_menu(GetNullOrData.GetInt32(radek["id"]), GetNullOrData.GetInt32(radek["parent"]), radek["pravo"].SafeString(""),
            AlriDor.Data.GetNullOrData.GetString(radek["value"], "", true).Replace("[%", "").Replace("%]", ""))).FirstOrDefault();

            if (z == null)
            {
                z = _menu_bez_vyjimek.AsEnumerable().Where(radek =>
            ("," + radek["pravo"].SafeString("") + ",").Contains("," + pravo.ToString() + ",")).Select(
            radek => new zaznam_v_menu(GetNullOrData.GetInt32(radek["id"]), GetNullOrData.GetInt32(radek["parent"]), radek["pravo"].SafeString(),
            AlriDor.Data.GetNullOrData.GetString(radek["value"], "", true).Replace("[%", "").Replace("%]", ""))).FirstOrDefault();
            }

            return z;
        }

        /// <summary>
        /// Read from the OptimalizaceMenu application setting and false when the setting is
        /// missing. AkceVisible uses it to hide every action asked about with povolen false, unless
        /// the caller passes its own choice.
        /// </summary>
        public static bool DisabledMenuItemHide
        {
            get
            {
                return AppConfiguration.GetAppSetting("OptimalizaceMenu", false);
            }
        }

        /// <summary>
        /// Picks the configured default roles that GetUserRoleNames adds when a user has no roles,
        /// or for every user when VychoziRoleVzdy is a. The VychoziRoleVedouci list, when set, goes
        /// to users that the row-level rights in Globals.RadkovePrava treat as leaders; everyone
        /// else gets VychoziRole. Both settings are lists separated by semicolons, and either may
        /// be empty, which gives an empty result.
        /// </summary>
        public static List<string> VychoziRole(string username = null)
        {
            var VychoziRoleVedouci = AppConfiguration.GetAppSettingList<string>("VychoziRoleVedouci", ";");
            if (VychoziRoleVedouci.Count > 0)
            {
                RadkovePrava rp = Globals.RadkovePrava;
                // With VedouciAlg set to 1 only direct subordinates count. Otherwise any
                // subordinate, or a rights type of VSICHNI, makes the user a leader.
                if (AppConfiguration.GetAppSetting("VedouciAlg", "0") == "1")
                {
                    if (rp.PodrizPrimyExists())
                    {
                        return VychoziRoleVedouci;
                    }
                }
                else
                {
                    if (rp.PodrizExists() || rp.TypPrav == RadpravaTyp.VSICHNI)
                    {
                        return VychoziRoleVedouci;
                    }
                }
            }
            // Reached when no leader list is configured or the user does not count as a leader.
            var VychoziRole = AppConfiguration.GetAppSettingList<string>("VychoziRole", ";");

            return VychoziRole;
        }

        /// <summary>
        /// Returns the trimmed name of the role with the given id, or an empty string when
        /// prv_role_cisel has no such id, because the scalar default is empty. GetRoleFromPPM
        /// depends on the empty result to skip ids that name no role, and the profile branch of
        /// GetUserRoleNames passes it on unchanged.
        /// </summary>
        public static string GetRoleName(int idRole)
        {
            string nazevRole = SqlPrikaz.ExecuteScalarString("select role1 from prv_role_cisel where role_id=" + SqlPrikaz.ValueToString(idRole), "").Trim();

            BraneVio.WriteLine("GetRoleName", "PravaAkce", "idRole='" + idRole.ToString() + "'");

            return nazevRole.Trim();
        }

        /// <summary>
        /// Vrací RoleID z Nazvu role.
        /// </summary>
        /// <param name="nazevRole">
        /// Název role.
        /// </param>
        /// <returns>
        /// RoleID
        /// </returns>
        public static int GetRoleId(string nazevRole)
        {
            // The name is trimmed before the lookup, so padded names from providers or profiles
            // still match the stored role1 value.
            if (nazevRole == null)
                throw new ArgumentNullException("nazevRole");

            nazevRole = nazevRole.Trim();

            BraneVio.WriteLine("IdRole", "PravaAkce", "nazevRole='" + nazevRole + "'");

            string sqlIdRole = @"SELECT role_id FROM prv_role_cisel WHERE role1 = " + SqlPrikaz.ValueToString(nazevRole);
            BraneVio.WriteLine("IdRole", "PravaAkce", "sqlIdRole='" + sqlIdRole + "'");

            // -1 is the scalar default when no row matches, and it also serves as the not-found
            // marker tested below.
            int idRole = SqlPrikaz.ExecuteScalarInt32(sqlIdRole, -1);

            BraneVio.WriteLine("IdRole", "PravaAkce", "idRole='" + idRole.ToString() + "'");

            // An unknown name ends the call with SecurityException. GetUserRoleIDs depends on
            // this: a provider role without a row in prv_role_cisel stops the whole role
            // resolution instead of being skipped.
            if (idRole == -1)
            {
                throw new SecurityException("Role '" + nazevRole + "' není definována v aplikaci PeltaTix.");
            }

            return idRole;
        }

        /// <summary>
        /// Zjisti, zda Role existuje v databazi.
        /// </summary>
        /// <param name="nazevRole">
        /// Nazev role v databazi.
        /// </param>
        /// <returns>
        /// Je role v databazi, true ano, false ne.
        /// </returns>
        public static bool RoleExists(string nazevRole)
        {
            if (nazevRole == null)
                throw new ArgumentNullException("nazevRole");

            nazevRole = nazevRole.Trim();

            BraneVio.WriteLine("RoleExists", "PravaAkce", "nazevRole='" + nazevRole + "'");

            string sqlIdRole = @"SELECT role_id FROM prv_role_cisel WHERE role1 = " + SqlPrikaz.ValueToString(nazevRole);
            BraneVio.WriteLine("RoleExists", "PravaAkce", "sqlIdRole='" + sqlIdRole + "'");

            // Same lookup as GetRoleId, but the not-found case gives false instead of an
            // exception, so callers can test a name before passing it to GetRoleId.
            int idRole = SqlPrikaz.ExecuteScalarInt32(sqlIdRole, -1);

            BraneVio.WriteLine("RoleExists", "PravaAkce", "idRole='" + idRole.ToString() + "'");

            if (idRole == -1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Získá jména rolí pro uživatele.
        /// </summary>
        /// <param name="userName">Uživatelské jméno.</param>
        /// <returns>Pole jmen rolí.</returns>
        public static string[] GetUserRoleNames(string userName)
        {
            BraneVio.WriteLine("GetUserRoleNames start", "PravaAkce");

            if (userName == null)
                throw new ArgumentNullException("userName");

            // With the profiles module on, roles come only from user profiles: this branch adds no
            // provider roles, no position roles and no defaults.
            if (AlriDor.Personal.UzivProfily.ModulProfily())
            {
                var profilRoleNames = new List<string>();
                string[] roleNamesFromDb;

                // Globals.RolePoVystupu, when set, replaces every other source with that single
                // role name, in both branches.
                if (!string.IsNullOrEmpty(Globals.RolePoVystupu))
                {
                    roleNamesFromDb = new string[] { Globals.RolePoVystupu };
                }
                else
                {
                    // For the logged-in user, the roles of the profile selected in the session
                    // (UzivProfily.profil_ID) are used, and with no profile selected the user has
                    // no roles at all. Other users are resolved by name through UzivRole.
                    if (Globals.User == userName)
                    {
                        var uprofilID = AlriDor.Personal.UzivProfily.profil_ID;
                        if (!uprofilID.HasValue)
                        {
                            return new string[] { };
                        }
                        // Each profile role id costs one query in GetRoleName. An id with no row
                        // gives an empty string, which stays in the list rather than being
                        // dropped.
                        foreach (int r in AlriDor.Personal.UzivProfily.UzivRole(uprofilID.Value))
                            profilRoleNames.Add(GetRoleName(r));
                        for (int i = 0; i < profilRoleNames.Count; i++)
                        {
                            BraneVio.WriteLine("GetUserRoleNames roleNames", "PravaAkce", "roleNames[" + i.ToString() + "]" + profilRoleNames[i]);
                        }
                    }
                    else
                    {
                        foreach (int r in AlriDor.Personal.UzivProfily.UzivRole(userName))
                            profilRoleNames.Add(GetRoleName(r));
                        for (int i = 0; i < profilRoleNames.Count; i++)
                        {
                            BraneVio.WriteLine("GetUserRoleNames roleNames", "PravaAkce", "roleNames[" + i.ToString() + "]" + profilRoleNames[i]);
                        }
                    }
                    roleNamesFromDb = profilRoleNames.ToArray();
                }

                var roleNamesList = new List<string>(roleNamesFromDb);
                BraneVio.WriteLine("GetUserRoleNames konec před return", "PravaAkce");
                return roleNamesList.ToArray();
            }


            string[] roleNamesFromProvider;
            if (!string.IsNullOrEmpty(Globals.RolePoVystupu))
            {
                roleNamesFromProvider = new string[] { Globals.RolePoVystupu };
            }
            else
            {
                // Outside a web application with the ASP.NET role manager disabled, a
                // KSRoleProvider is created and asked directly; otherwise the configured provider
                // is used through Roles.
                if (!Globals.IsWebApp() && Roles.Enabled == false)
                {
                    roleNamesFromProvider = new KSRoleProvider().GetRolesForUser(userName);
                }
                else
                {
                    roleNamesFromProvider = Roles.GetRolesForUser(userName);
                }
                // Roles named in work-position attributes are appended after the provider roles,
                // so a name coming from both sources appears twice.
                string[] roleFromPPM = GetRoleFromPPM(userName);
                roleNamesFromProvider = roleNamesFromProvider.Concat(roleFromPPM).ToArray();
            }
            
            List<string> roleNames = new List<string>(roleNamesFromProvider);

            for (int i = 0; i < roleNames.Count; i++)
            {
                BraneVio.WriteLine("GetUserRoleNames roleNames", "PravaAkce", "roleNames[" + i.ToString() + "]" + roleNames[i]);
            }

            // Defaults are added when the user has no role, or always when VychoziRoleVzdy is a.
            // Each default not yet in the list is added, and KSRoleProvider.DoplnitSubrole then
            // extends the same list with its subroles. Example: no provider roles and VychoziRole
            // set to A;B give A, the entries added for A, B, and the entries added for B. B is
            // skipped if A's expansion already contains it.
            if (roleNames.Count == 0 || AppConfiguration.GetAppSetting("VychoziRoleVzdy", "n") == "a")
            {
                BraneVio.WriteLine("GetUserRoleNames roleNames", "PravaAkce", "roleNames.Count=" + roleNames.Count.ToString());
                var VychoziRole = PravaAkce.VychoziRole(userName);
                foreach (string nazevVychrole in VychoziRole)
                {
                    BraneVio.WriteLine("GetUserRoleNames roleNames", "PravaAkce", "nazevVychrole=" + (nazevVychrole == null ? "null" : nazevVychrole));
                    if (nazevVychrole != null && !roleNames.Contains(nazevVychrole))
                    {
                        roleNames.Add(nazevVychrole);
                        KSRoleProvider.DoplnitSubrole(nazevVychrole, ref roleNames);
                    }
                }
            }

            BraneVio.WriteLine("GetUserRoleNames konec před return", "PravaAkce");

            return roleNames.ToArray();
        }

        /// <summary>
        /// Získá ID rolí pro uživatele.
        /// </summary>
        /// <param name="os_cislo">Osobní číslo zaměstnance.</param>
        /// <returns>Pole rolí.</returns>
        public static int[] GetUserRoleIDs(decimal os_cislo)
        {
            // Looks up the login for an employee number in prtl_users and resolves the roles of
            // that login. An unknown number or a blank login gives an empty array without
            // consulting any role source. The number is bound as a decimal parameter.
            string sql = "SELECT login FROM prtl_users WHERE os_cislo = @os_cislo";

            ParametryPrikazu p = new ParametryPrikazu
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo)
            };

            // ?. keeps a missing scalar as null, so the empty test below covers both no row and a
            // blank login.
            string login = SqlPrikaz.ExecuteScalar<string>(sql, ref p)?.Trim();

            if (!string.IsNullOrEmpty(login))
            {
                return GetUserRoleIDs(login);
            }
            else
            {
                return new int[] { };
            }
        }

        /// <summary>
        /// Získá ID rolí pro uživatele.
        /// </summary>
        /// <param name="userName">Uživatelské jméno.</param>
        /// <returns>Pole rolí.</returns>
        public static int[] GetUserRoleIDs(string userName)
        {
            BraneVio.WriteLine("GetUserRoleIDs start", "PravaAkce");

            List<int> roleIDs = new List<int>();
                        
            // A user with a temporary password gets only the PortalDocasneHeslo role, without
            // subroles and whether or not profiles are on. If that role is not defined, GetRoleId
            // throws SecurityException.
            if (Globals.DocasneHeslo)
            {
                BraneVio.WriteLine("GetUserRoleIDs roleNames", "PravaAkce", "Uživatel má dočasné heslo");

                BraneVio.WriteLine("GetUserRoleIDs roleNames", "PravaAkce", "vychoziRoleDocasneHeslo='PortalDocasneHeslo'");
                
                int roleId = GetRoleId("PortalDocasneHeslo");
                
                roleIDs.Add(roleId);
                
                BraneVio.WriteLine("GetUserRoleIDs roleNames", "PravaAkce", "vychoziRoleDocasneHeslo roleId='" + roleId.ToString() + "'");
            }
            else if (!AlriDor.Personal.UzivProfily.ModulProfily())
            {
                // Without profiles, names from GetUserRoleNames are converted one by one. Blank
                // names, such as the empty result GetRoleName gives for an unknown id, are
                // skipped, while any other unknown name throws from GetRoleId.
                string[] roleNames = GetUserRoleNames(userName);

                BraneVio.WriteLine("GetUserRoleIDs roleNames", "PravaAkce", "Uživatel nemá dočasné heslo");

                foreach (string r in roleNames)
                {
                    BraneVio.WriteLine("GetUserRoleIDs roleNames", "PravaAkce", "role='" + r + "'");
                    string rr = r.Trim();

                    if (!string.IsNullOrEmpty(rr))
                    {
                        int roleId = GetRoleId(rr);

                        BraneVio.WriteLine("GetUserRoleIDs roleNames", "PravaAkce", "roleId='" + roleId.ToString() + "'");

                        roleIDs.Add(roleId);
                    }
                }

                // Having no role denies access with SecurityException, except for
                // Globals.SuperUser, who goes on with an empty list.
                if (roleIDs.Count == 0 && !Globals.SuperUser)
                {
                    throw new SecurityException("Uživatel " + userName + " nemá přiřazenu žádnou roli. Přístup byl zamítnut.");
                }

                // Subrole expansion runs only in this branch. The result is ordered by assigned
                // role, each followed by what _AddWithSubRoles adds for it, with repeated ids kept
                // once.
                if (roleIDs.Count > 0)
                {
                    List<int> roleIDsWithSubs = new List<int>();
                    foreach (int roleID in roleIDs)
                    {
                        _AddWithSubRoles(roleID, ref roleIDsWithSubs);
                    }
                    roleIDs = roleIDsWithSubs;
                }
            }
            else
            {
                BraneVio.WriteLine("GetUserRoleIDs roleNames", "PravaAkce", "Uživatel nemá dočasné heslo");
                // With profiles, ids from UzivRole are returned as they are: there is no subrole
                // expansion and no empty-roles check, so an empty array can come back from this
                // branch.
                if (Globals.User == userName)
                {
                    var uprofilID = AlriDor.Personal.UzivProfily.profil_ID;
                    if (!uprofilID.HasValue)
                    {
                        return roleIDs.ToArray();
                    }
                    foreach (int r in AlriDor.Personal.UzivProfily.UzivRole(uprofilID.Value))
                    {
                        roleIDs.Add(r);
                        BraneVio.WriteLine("GetUserRoleIDs roleNames", "PravaAkce", "roleId='" + r.ToString() + "'");
                    }
                }
                else
                    foreach (int r in AlriDor.Personal.UzivProfily.UzivRole(userName))
                    {
                        roleIDs.Add(r);
                        BraneVio.WriteLine("GetUserRoleIDs roleNames", "PravaAkce", "roleId='" + r.ToString() + "'");
                    }
            }

            BraneVio.WriteLine("GetUserRoleIDs konec před return", "PravaAkce");

            return roleIDs.ToArray();
        }

        /// <summary>
        /// Loads the grants of the given roles that are valid now, as rows of role_id, akce and
        /// stav in a TDataTable. Validity compares dat_od and dat_do with the current time
        /// formatted by DateTimeToString17 and bound as a string, so the comparison runs on that
        /// text form; a null dat_do means no end. One action granted by several rows or several
        /// roles gives several rows, and PristupPovolen chooses among them by stav.
        /// </summary>
        public static TDataTable AkceProRole(int[] roleIDs)
        {
            bool wwwPravaAkceProRole = string.Join(",", roleIDs) == "";

            TDataTable roleAkce = new TDataTable();
            string cas = F_DateTime.DateTimeToString17(DateTime.Now);

            roleAkce.Columns.Add(new DataColumn("role_id", typeof(int)));
            roleAkce.Columns.Add(new DataColumn("akce", typeof(Int16)));
            roleAkce.Columns.Add(new DataColumn("stav", typeof(Int16)));

            ParametryPrikazu p = new ParametryPrikazu();
            // The whole id array is bound as one list parameter for IN(@roleIDs).
            p.Add(new VelmeZo("roleIDs", roleIDs, new int[1]));
            p.Add(new VelmeZo("cas", cas, DbType.String));
            string sql = "select role_id, akce, stav from prtl_role_akce where role_id in(@roleIDs) ";
            // Outside a web application only the actions in PravaAkceProMobilClienta are loaded.
            if (!Globals.IsWebApp())
            {
                sql += " and akce in(@akce)";
                p.Add(new VelmeZo("akce", DbType.Int32, PravaAkce.PravaAkceProMobilClienta));
            }
            sql += " and dat_od<=@cas and (dat_do>=@cas or dat_do is null)";
            using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, p))
            {
                while (reader.Read())
                {
                    var row = roleAkce.Rows.Add();
                    // Null columns read as 0, and a stav of 0 never grants access in
                    // PristupPovolen.
                    row["role_id"] = GetNullOrData.GetInt32(reader, 0, 0);
                    row["akce"] = GetNullOrData.GetInt16(reader, 1, 0);
                    row["stav"] = GetNullOrData.GetInt16(reader, 2, 0);
                }
            }

            return roleAkce;
        }

        /// <summary>
        /// Ids of the actions offered under the current installation's configuration.
        /// PristupPovolen uses them to refuse grants for actions not in the catalog. In a web
        /// application the list is kept in the session under PravaNabidkaAkci and built once per
        /// session, so configuration changes reach a user only in a new session; elsewhere it is
        /// rebuilt on each access. NabidkaAkci(true) is used because no labels are needed, which
        /// skips every menu lookup.
        /// </summary>
        public static List<int> DostupneAkce
        {
            get
            {
                object akceUzivatele = null;
                if (Globals.IsWebApp())
                {
                    akceUzivatele = SessionInfo.GetVariable("PravaNabidkaAkci");
                }
                if (akceUzivatele != null)
                {
                    return akceUzivatele as List<int>;
                }
                // ToList with the anonymous template maps the akce column to x.akce, and each id
                // is checked once more by AkceVisible with povolen true before the ids are
                // collected.
                var a = NabidkaAkci(true).ToList(new { akce = 0 }).FindAll(x => AkceVisible(x.akce, true)).Select(x => x.akce).ToList();
                // The list is written to the session on every rebuild, but it is read back only
                // when Globals.IsWebApp() is true.
                SessionInfo.SetVariable("PravaNabidkaAkci", a);
                return a;
            }
        }

        /// <summary>
        /// Catalog with labels; the same as NabidkaAkci(false).
        /// </summary>
        public static DataTable NabidkaAkci()
        {
            return NabidkaAkci(false);
        }

        /// <summary>
        /// Registers every action the application knows, each behind the conditions under which it
        /// exists: installed modules (Zakaznik.HasModul), the current customer
        /// (Zakaznik.IsCurrent), portal parameters (Parametry.ParametrCti), activated extensions
        /// (Globals.RAActive) and a few feature checks. An id appears only when both its guard here
        /// and AkceVisible allow it. In the calls with four arguments after akce, the second number
        /// is the right whose menu node stands in for the action. The table is sorted by popis and
        /// returned as a new table.
        /// </summary>
        public static DataTable NabidkaAkci(bool bez_popisu)
        {
            DataTable akce = new DataTable();
            akce.Columns.Add("akce", typeof(int));
            akce.Columns.Add("popis", typeof(string));

            // skrytMesic holds Pomucky.NovyModulPomu. Where it is true, the aids actions guarded
            // by !skrytMesic are left out, and the block guarded by skrytMesic near the end adds a
            // different set in their place.
            bool skrytMesic = Pomucky.NovyModulPomu;
            // docModul guards the attendance (Docházka) actions throughout this method; each
            // attendance block checks it again.
            bool docModul = Zakaznik.HasModul(AppModul.Dochazka);

            PridejAkci(akce, bez_popisu, 1, "Zaměstnanec;Osobní údaje:prohlížení");
            PridejAkci(akce, bez_popisu, 5, "Zaměstnanec;Předchozí zaměstnání:prohlížení");
            PridejAkci(akce, bez_popisu, 7, "Zaměstnanec;Pracovní poměry:prohlížení");
            PridejAkci(akce, bez_popisu, 8, "Zaměstnanec;Dovolená na zotavenou:prohlížení");
            PridejAkci(akce, bez_popisu, 9, "PIS;Popis PM:prohlížení");
            PridejAkci(akce, bez_popisu, 10, "Zaměstnanec;Vzdělávání;Kvalifikační karta:prohlížení");
            PridejAkci(akce, bez_popisu, 11, "Zaměstnanec;Vzdělávání;Individuální plán vzdělávání:prohlížení");
            PridejAkci(akce, bez_popisu, 12, "Zaměstnanec;Vzdělávání;Hodnocení školících akcí:prohlížení");
            PridejAkci(akce, bez_popisu, 13, "PIS;Hodnocení;Hodnotící akce:prohlížení");
            // Attendance actions. 14 is also left out for one named customer, matching case 14 in
            // AkceVisible, so both checks agree.
            if (docModul)
            {
                if (!Zakaznik.IsCurrent("TALTANO"))
                    PridejAkci(akce, bez_popisu, 14, "Docházka;Terminál:editace");
                PridejAkci(akce, bez_popisu, 15, "Docházka;Automatické generování:prohlížení");
                PridejAkci(akce, bez_popisu, 16, "Docházka;Měsíční sumace:prohlížení");
            }
            if (docModul)
            {
                PridejAkci(akce, bez_popisu, 20, "Docházka;Zpracování:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 22, "Nastavení;Nastavení docházky;Položky:prohlížení");
            PridejAkci(akce, bez_popisu, 23, "Nastavení;Nastavení docházky;Položky:editace");
            PridejAkci(akce, bez_popisu, 24, "Nastavení;Nastavení docházky;Modely prac. doby - číselník:prohlížení");
            PridejAkci(akce, bez_popisu, 25, "Nastavení;Nastavení docházky;Modely prac. doby - číselník:editace");
            PridejAkci(akce, bez_popisu, 26, "PIS;Systemizace:prohlížení");
            // 27 to 29 borrow right 16's menu node when the menu has no node for their own ids.
            // Their label is then the ancestors of that node followed by the text given here,
            // since the node's own title is not added. 29 is also left out for one named customer,
            // as in case 29 of AkceVisible.
            if (docModul)
            {
                PridejAkci(akce, bez_popisu, 27, 16, "Rozdělení přesčasů:prohlížení");
                PridejAkci(akce, bez_popisu, 28, 16, "Rozdělení přesčasů:editace");
                if (!Zakaznik.IsCurrent("TALTANO"))
                    PridejAkci(akce, bez_popisu, 29, 16, "Terminál-ruční opravy:editace");
            }
            PridejAkci(akce, bez_popisu, 31, "Zaměstnanci-přehledy;Seznam zaměstnanců:prohlížení");
            PridejAkci(akce, bez_popisu, 32, "Nastavení;Změna hesla:editace");
            PridejAkci(akce, bez_popisu, 33, "Zaměstnanci-přehledy;Souhrn nákladů za zaměstnance:prohlížení");
            PridejAkci(akce, bez_popisu, 34, "Zaměstnanci-přehledy;Zkrácená mzdová statistika:prohlížení");
            PridejAkci(akce, bez_popisu, 36, "Zaměstnanci-přehledy;Pracovní poměry:prohlížení");
            PridejAkci(akce, bez_popisu, 37, "Zaměstnanec;Vzdělávání;Školící akce:prohlížení");
            PridejAkci(akce, bez_popisu, 38, "Zaměstnanec;Vzdělávání;Plán vzdělávání BOZP:prohlížení");
            PridejAkci(akce, bez_popisu, 39, "Zaměstnanci-přehledy;Vzdělávání;Plán vzdělávání BOZP:prohlížení");
            PridejAkci(akce, bez_popisu, 40, "Manažerské výstupy;Stavy zaměstnanců;Pohyby zaměstnanců:prohlížení");
            PridejAkci(akce, bez_popisu, 41, "Manažerské výstupy;Evidenční grafy;Vzdělanostní:prohlížení");
            PridejAkci(akce, bez_popisu, 42, "Manažerské výstupy;Stavy zaměstnanců;V období:prohlížení");
            PridejAkci(akce, bez_popisu, 43, "Manažerské výstupy;Stavy zaměstnanců;Neobsazené pozice:prohlížení");
            PridejAkci(akce, bez_popisu, 44, "Zaměstnanci-přehledy;Tabulka organizačního složení:prohlížení");
            PridejAkci(akce, bez_popisu, 45, "Manažerské výstupy;Stavy zaměstnanců;Personální statistika:prohlížení");
            PridejAkci(akce, bez_popisu, 46, "Manažerské výstupy;Evidenční grafy;Jazykový:prohlížení");
            PridejAkci(akce, bez_popisu, 47, "Manažerské výstupy;Evidenční grafy;Věkový:prohlížení");
            if (Zakaznik.HasModul(AppModul.SocialniProgram))
            {
                PridejAkci(akce, bez_popisu, 48, "Zaměstnanec;Sociální program;Osobní účet:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 49, "Zaměstnanec;Lékařská evidence;Plán lékařských prohlídek:prohlížení");
            PridejAkci(akce, bez_popisu, 51, "Zaměstnanec;Výplatní lístek:prohlížení");
            // Old aids page 52, present only while the new aids module is off; the same applies to
            // 59, 340, 351, 376 and 398 further down.
            if (!skrytMesic)
                PridejAkci(akce, bez_popisu, 52, "Zaměstnanec;Pracovní pomůcky:prohlížení");
            PridejAkci(akce, bez_popisu, 53, "Zaměstnanec;Vzdělávání;Přihlášení ke školícím akcím:prohlížení");
            PridejAkci(akce, bez_popisu, 54, "Zaměstnanci-přehledy;Lékařská evidence;Plán lékařských prohlídek:prohlížení");
            PridejAkci(akce, bez_popisu, 55, "Manažerské výstupy;Statistika příjmů:prohlížení");
            PridejAkci(akce, bez_popisu, 56, "Manažerské výstupy;Personální přehledy;Vzdělanostní struktura:prohlížení");
            PridejAkci(akce, bez_popisu, 57, "Manažerské výstupy;Personální přehledy;Fluktuace:prohlížení");
            PridejAkci(akce, bez_popisu, 58, "PIS;Výběrová řízení;Probíhající výběrová řízení:prohlížení");
            if (!skrytMesic)
                PridejAkci(akce, bez_popisu, 59, "Zaměstnanci-přehledy;Pracovní pomůcky;Nárok na pomůcky:prohlížení");
            if (docModul)
            {
                PridejAkci(akce, bez_popisu, 60, "Docházka;Tiskové výstupy;Plánované směny:prohlížení");
                PridejAkci(akce, bez_popisu, 61, "Docházka;Tiskové výstupy;Zaměstnanci-kalendáře:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 62, "Nastavení;Nastavení docházky;Parametry:prohlížení");
            PridejAkci(akce, bez_popisu, 63, "Zaměstnanec;Pracovní místo:prohlížení");
            PridejAkci(akce, bez_popisu, 64, "Zaměstnanci-přehledy;Přehled dovolené:prohlížení");
            PridejAkci(akce, bez_popisu, 65, "Zaměstnanci-přehledy;Uživatelské sestavy:prohlížení");
            PridejAkci(akce, bez_popisu, 66, "Zaměstnanci-přehledy;Odchody do důchodu:prohlížení");
            PridejAkci(akce, bez_popisu, 67, "Zaměstnanci-přehledy;Mimoevidenční stavy:prohlížení");
            PridejAkci(akce, bez_popisu, 68, "Zaměstnanci-přehledy;Prac. poměry - mzd. údaje:prohlížení");
            PridejAkci(akce, bez_popisu, 69, "Zaměstnanec;Dokumenty přijaté:prohlížení");
            // 343 is the edit right for received documents and borrows right 69's node.
            PridejAkci(akce, bez_popisu, 343, 69, "Dokumenty přijaté:editace");
            PridejAkci(akce, bez_popisu, 70, "Zaměstnanci-přehledy;Vzdělávání;Platné vzd. aktivity:prohlížení");
            PridejAkci(akce, bez_popisu, 71, "Zaměstnanci-přehledy;Vzdělávání;Plán školících akcí zaměstnanců:prohlížení");
            PridejAkci(akce, bez_popisu, 72, "Zaměstnanec;Poznámky:prohlížení");
            PridejAkci(akce, bez_popisu, 73, "Zaměstnanec;Praktické zkušenosti:prohlížení");
            PridejAkci(akce, bez_popisu, 74, "Zaměstnanci-přehledy;Vzdělávání;Individuální plán vzdělávání:prohlížení");
            PridejAkci(akce, bez_popisu, 75, "PIS;Uchazeči;Seznam uchazečů:prohlížení");
            PridejAkci(akce, bez_popisu, 77, "Zaměstnanec;Dokumenty vystavené:prohlížení");
            if (docModul)
            {
                PridejAkci(akce, bez_popisu, 78, "Docházka;Tiskové výstupy;Kontrola nepřítomností:prohlížení");
            }

            // Right 80 is the parent node for request actions. Every request type below passes 80
            // and writes the text that follows right 80's node in the menu path as the first
            // segment of its own label, so the rebuilt path runs through that node.
            PridejAkci(akce, bez_popisu, 80, "Zaměstnanec;Požadavky;Zobrazení stránky:prohlížení");
            PridejAkci(akce, bez_popisu, 81, 80, "Požadavky;Mazání požadavků:editace");
            PridejAkci(akce, bez_popisu, 82, "Zaměstnanec;Mzdové údaje:prohlížení");
            // Bulk approval is offered unless PozadavekSeznam.VyloucitHromSchvaleni excludes it.
            if (!AlriDor.Pozadavky.PozadavekSeznam.VyloucitHromSchvaleni)
                PridejAkci(akce, bez_popisu, 83, 80, "Požadavky;Hromadné schvalování:prohlížení");
            // Customer-specific pages. Their labels sit under the Zákaznické speciality segment,
            // which is replaced by the real menu path whenever the menu has a node for the id.
            if (Zakaznik.IsCurrent("MOR SLEZ KRAJ") || Zakaznik.IsCurrent("KU ELNEDEX"))
            {
                PridejAkci(akce, bez_popisu, 84, "Zákaznické speciality;Oprávnění zaměstnance:prohlížení");
                PridejAkci(akce, bez_popisu, 85, "Zákaznické speciality;Oprávnění - přehled:prohlížení");
            }
            if (docModul)
            {
                PridejAkci(akce, bez_popisu, 86, "Docházka;Uzávěrka:prohlížení");
                PridejAkci(akce, bez_popisu, 87, "Docházka;Měsíční sumace 2:prohlížení");
                PridejAkci(akce, bez_popisu, 88, "Docházka;Převedené přesčasy:prohlížení");
                PridejAkci(akce, bez_popisu, 89, "Docházka;Převedené přesčasy:editace");
            }
            PridejAkci(akce, bez_popisu, 90, "Zaměstnanci-přehledy;Plánované dovolené:prohlížení");
            PridejAkci(akce, bez_popisu, 91, "Zaměstnanci-přehledy;Kontakty zaměstnanců:prohlížení");
            PridejAkci(akce, bez_popisu, 92, "Zaměstnanec;Vzdělávání;Evidenční karta BOZP:prohlížení");

            if (docModul)
            {
                PridejAkci(akce, bez_popisu, 94, "Docházka;Tiskové výstupy;Rekapitulace:prohlížení");
            }

            PridejAkci(akce, bez_popisu, 95, "Zaměstnanec;Odeslání emailu:prohlížení");

            if (docModul)
            {
                PridejAkci(akce, bez_popisu, 96, "Docházka;Tiskové výstupy;Tvorba pracovních listů:prohlížení");
                PridejAkci(akce, bez_popisu, 97, "Docházka;Tiskové výstupy;Rekapitulace po dnech:prohlížení");
            }
            if (Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                PridejAkci(akce, bez_popisu, 99, "Zaměstnanec;Služební cesty;Zobrazení stránky:prohlížení");
                PridejAkci(akce, bez_popisu, 100, 99, "Služební cesty;Editace záloh, průběhu, stravného, výdajů:editace");
            }

            if (Zakaznik.HasModul(AppModul.SocialniProgram))
            {
                PridejAkci(akce, bez_popisu, 104, "Zaměstnanec;Sociální program;Běžné účty:prohlížení");
            }

            PridejAkci(akce, bez_popisu, 108, "PIS;Popis pracovního místa:prohlížení");
            PridejAkci(akce, bez_popisu, 109, "PIS;Další kompetence:prohlížení");
            PridejAkci(akce, bez_popisu, 110, "Zaměstnanec;Vzdělávání;Průkazy:prohlížení");
            PridejAkci(akce, bez_popisu, 112, "Zaměstnanec;Zapnutí zástupu:prohlížení");
            PridejAkci(akce, bez_popisu, 113, "Nastavení;Povolení zástupu:prohlížení");
            if (Zakaznik.HasModul(AppModul.AdaptacniProces))
            {
                PridejAkci(akce, bez_popisu, 114, "PIS;Adaptační plány:prohlížení");
                PridejAkci(akce, bez_popisu, 115, "PIS;Adaptační plány:editace");
            }

            // Reads attribute group numbers and names from atrib_skup and registers four rights
            // per known group under right 108: viewing, editing, editing of one's own position
            // (Vlastní místo) and report (sestava). Only group numbers 1 to 12, 14 and 20 to 23
            // have rights; other numbers in the table are ignored, and groups absent from the
            // table add nothing. Example: a row with number 3 and name X gives 118 viewing, 134
            // editing, 246 own-position editing and 265 report.
            using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT cis_skup_atr, naz_skup_atr FROM atrib_skup"))
            {
                Hashtable hash = new Hashtable();
                while (reader.Read())
                {
                    // Keys are the group numbers and values the names; a later row with the same
                    // number overwrites an earlier one.
                    hash[GetNullOrData.GetInt32(reader, 0)] = GetNullOrData.GetString(reader, 1, true);
                }

                if (hash.ContainsKey(1))
                    PridejAkci(akce, bez_popisu, 116, 108, "Popis pracovního místa; 01-" + hash[1]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(2))
                    PridejAkci(akce, bez_popisu, 117, 108, "Popis pracovního místa; 02-" + hash[2]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(3))
                    PridejAkci(akce, bez_popisu, 118, 108, "Popis pracovního místa; 03-" + hash[3]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(4))
                    PridejAkci(akce, bez_popisu, 119, 108, "Popis pracovního místa; 04-" + hash[4]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(5))
                    PridejAkci(akce, bez_popisu, 120, 108, "Popis pracovního místa; 05-" + hash[5]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(6))
                    PridejAkci(akce, bez_popisu, 121, 108, "Popis pracovního místa; 06-" + hash[6]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(7))
                    PridejAkci(akce, bez_popisu, 122, 108, "Popis pracovního místa; 07-" + hash[7]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(8))
                    PridejAkci(akce, bez_popisu, 123, 108, "Popis pracovního místa; 08-" + hash[8]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(9))
                    PridejAkci(akce, bez_popisu, 124, 108, "Popis pracovního místa; 09-" + hash[9]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(10))
                    PridejAkci(akce, bez_popisu, 125, 108, "Popis pracovního místa; 10-" + hash[10]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(11))
                    PridejAkci(akce, bez_popisu, 126, 108, "Popis pracovního místa; 11-" + hash[11]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(12))
                    PridejAkci(akce, bez_popisu, 127, 108, "Popis pracovního místa; 12-" + hash[12]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(14))
                    PridejAkci(akce, bez_popisu, 379, 108, "Popis pracovního místa; 14-" + hash[14]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(20))
                    PridejAkci(akce, bez_popisu, 128, 108, "Popis pracovního místa; 20-" + hash[20]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(21))
                    PridejAkci(akce, bez_popisu, 129, 108, "Popis pracovního místa; 21-" + hash[21]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(22))
                    PridejAkci(akce, bez_popisu, 130, 108, "Popis pracovního místa; 22-" + hash[22]?.ToString() + ":prohlížení");
                if (hash.ContainsKey(23))
                    PridejAkci(akce, bez_popisu, 131, 108, "Popis pracovního místa; 23-" + hash[23]?.ToString() + ":prohlížení");
                // Editing rights per group: 132 to 147 for groups 1 to 12 and 20 to 23, with 380
                // for group 14.
                if (hash.ContainsKey(1))
                    PridejAkci(akce, bez_popisu, 132, 108, "Popis pracovního místa; 01-" + hash[1]?.ToString() + ":editace");
                if (hash.ContainsKey(2))
                    PridejAkci(akce, bez_popisu, 133, 108, "Popis pracovního místa; 02-" + hash[2]?.ToString() + ":editace");
                if (hash.ContainsKey(3))
                    PridejAkci(akce, bez_popisu, 134, 108, "Popis pracovního místa; 03-" + hash[3]?.ToString() + ":editace");
                if (hash.ContainsKey(4))
                    PridejAkci(akce, bez_popisu, 135, 108, "Popis pracovního místa; 04-" + hash[4]?.ToString() + ":editace");
                if (hash.ContainsKey(5))
                    PridejAkci(akce, bez_popisu, 136, 108, "Popis pracovního místa; 05-" + hash[5]?.ToString() + ":editace");
                if (hash.ContainsKey(6))
                    PridejAkci(akce, bez_popisu, 137, 108, "Popis pracovního místa; 06-" + hash[6]?.ToString() + ":editace");
                if (hash.ContainsKey(7))
                    PridejAkci(akce, bez_popisu, 138, 108, "Popis pracovního místa; 07-" + hash[7]?.ToString() + ":editace");
                if (hash.ContainsKey(8))
                    PridejAkci(akce, bez_popisu, 139, 108, "Popis pracovního místa; 08-" + hash[8]?.ToString() + ":editace");
                if (hash.ContainsKey(9))
                    PridejAkci(akce, bez_popisu, 140, 108, "Popis pracovního místa; 09-" + hash[9]?.ToString() + ":editace");
                if (hash.ContainsKey(10))
                    PridejAkci(akce, bez_popisu, 141, 108, "Popis pracovního místa; 10-" + hash[10]?.ToString() + ":editace");
                if (hash.ContainsKey(11))
                    PridejAkci(akce, bez_popisu, 142, 108, "Popis pracovního místa; 11-" + hash[11]?.ToString() + ":editace");
                if (hash.ContainsKey(12))
                    PridejAkci(akce, bez_popisu, 143, 108, "Popis pracovního místa; 12-" + hash[12]?.ToString() + ":editace");
                if (hash.ContainsKey(14))
                    PridejAkci(akce, bez_popisu, 380, 108, "Popis pracovního místa; 14-" + hash[14]?.ToString() + ":editace");
                if (hash.ContainsKey(20))
                    PridejAkci(akce, bez_popisu, 144, 108, "Popis pracovního místa; 20-" + hash[20]?.ToString() + ":editace");
                if (hash.ContainsKey(21))
                    PridejAkci(akce, bez_popisu, 145, 108, "Popis pracovního místa; 21-" + hash[21]?.ToString() + ":editace");
                if (hash.ContainsKey(22))
                    PridejAkci(akce, bez_popisu, 146, 108, "Popis pracovního místa; 22-" + hash[22]?.ToString() + ":editace");
                if (hash.ContainsKey(23))
                    PridejAkci(akce, bez_popisu, 147, 108, "Popis pracovního místa; 23-" + hash[23]?.ToString() + ":editace");
                // Editing rights limited to one's own position: 244 to 259, with 381 for group 14,
                // each with an extra Vlastní místo segment.
                if (hash.ContainsKey(1))
                    PridejAkci(akce, bez_popisu, 244, 108, "Popis pracovního místa;Vlastní místo; 01-" + hash[1]?.ToString() + ":editace");
                if (hash.ContainsKey(2))
                    PridejAkci(akce, bez_popisu, 245, 108, "Popis pracovního místa;Vlastní místo; 02-" + hash[2]?.ToString() + ":editace");
                if (hash.ContainsKey(3))
                    PridejAkci(akce, bez_popisu, 246, 108, "Popis pracovního místa;Vlastní místo; 03-" + hash[3]?.ToString() + ":editace");
                if (hash.ContainsKey(4))
                    PridejAkci(akce, bez_popisu, 247, 108, "Popis pracovního místa;Vlastní místo; 04-" + hash[4]?.ToString() + ":editace");
                if (hash.ContainsKey(5))
                    PridejAkci(akce, bez_popisu, 248, 108, "Popis pracovního místa;Vlastní místo; 05-" + hash[5]?.ToString() + ":editace");
                if (hash.ContainsKey(6))
                    PridejAkci(akce, bez_popisu, 249, 108, "Popis pracovního místa;Vlastní místo; 06-" + hash[6]?.ToString() + ":editace");
                if (hash.ContainsKey(7))
                    PridejAkci(akce, bez_popisu, 250, 108, "Popis pracovního místa;Vlastní místo; 07-" + hash[7]?.ToString() + ":editace");
                if (hash.ContainsKey(8))
                    PridejAkci(akce, bez_popisu, 251, 108, "Popis pracovního místa;Vlastní místo; 08-" + hash[8]?.ToString() + ":editace");
                if (hash.ContainsKey(9))
                    PridejAkci(akce, bez_popisu, 252, 108, "Popis pracovního místa;Vlastní místo; 09-" + hash[9]?.ToString() + ":editace");
                if (hash.ContainsKey(10))
                    PridejAkci(akce, bez_popisu, 253, 108, "Popis pracovního místa;Vlastní místo; 10-" + hash[10]?.ToString() + ":editace");
                if (hash.ContainsKey(11))
                    PridejAkci(akce, bez_popisu, 254, 108, "Popis pracovního místa;Vlastní místo; 11-" + hash[11]?.ToString() + ":editace");
                if (hash.ContainsKey(12))
                    PridejAkci(akce, bez_popisu, 255, 108, "Popis pracovního místa;Vlastní místo; 12-" + hash[12]?.ToString() + ":editace");
                if (hash.ContainsKey(14))
                    PridejAkci(akce, bez_popisu, 381, 108, "Popis pracovního místa;Vlastní místo; 14-" + hash[14]?.ToString() + ":editace");
                if (hash.ContainsKey(20))
                    PridejAkci(akce, bez_popisu, 256, 108, "Popis pracovního místa;Vlastní místo; 20-" + hash[20]?.ToString() + ":editace");
                if (hash.ContainsKey(21))
                    PridejAkci(akce, bez_popisu, 257, 108, "Popis pracovního místa;Vlastní místo; 21-" + hash[21]?.ToString() + ":editace");
                if (hash.ContainsKey(22))
                    PridejAkci(akce, bez_popisu, 258, 108, "Popis pracovního místa;Vlastní místo; 22-" + hash[22]?.ToString() + ":editace");
                if (hash.ContainsKey(23))
                    PridejAkci(akce, bez_popisu, 259, 108, "Popis pracovního místa;Vlastní místo; 23-" + hash[23]?.ToString() + ":editace");
                // Report rights per group: 263 to 278, with 382 for group 14.
                if (hash.ContainsKey(1))
                    PridejAkci(akce, bez_popisu, 263, 108, "Popis pracovního místa; 01-" + hash[1]?.ToString() + ":sestava");
                if (hash.ContainsKey(2))
                    PridejAkci(akce, bez_popisu, 264, 108, "Popis pracovního místa; 02-" + hash[2]?.ToString() + ":sestava");
                if (hash.ContainsKey(3))
                    PridejAkci(akce, bez_popisu, 265, 108, "Popis pracovního místa; 03-" + hash[3]?.ToString() + ":sestava");
                if (hash.ContainsKey(4))
                    PridejAkci(akce, bez_popisu, 266, 108, "Popis pracovního místa; 04-" + hash[4]?.ToString() + ":sestava");
                if (hash.ContainsKey(5))
                    PridejAkci(akce, bez_popisu, 267, 108, "Popis pracovního místa; 05-" + hash[5]?.ToString() + ":sestava");
                if (hash.ContainsKey(6))
                    PridejAkci(akce, bez_popisu, 268, 108, "Popis pracovního místa; 06-" + hash[6]?.ToString() + ":sestava");
                if (hash.ContainsKey(7))
                    PridejAkci(akce, bez_popisu, 269, 108, "Popis pracovního místa; 07-" + hash[7]?.ToString() + ":sestava");
                if (hash.ContainsKey(8))
                    PridejAkci(akce, bez_popisu, 270, 108, "Popis pracovního místa; 08-" + hash[8]?.ToString() + ":sestava");
                if (hash.ContainsKey(9))
                    PridejAkci(akce, bez_popisu, 271, 108, "Popis pracovního místa; 09-" + hash[9]?.ToString() + ":sestava");
                if (hash.ContainsKey(10))
                    PridejAkci(akce, bez_popisu, 272, 108, "Popis pracovního místa; 10-" + hash[10]?.ToString() + ":sestava");
                if (hash.ContainsKey(11))
                    PridejAkci(akce, bez_popisu, 273, 108, "Popis pracovního místa; 11-" + hash[11]?.ToString() + ":sestava");
                if (hash.ContainsKey(12))
                    PridejAkci(akce, bez_popisu, 274, 108, "Popis pracovního místa; 12-" + hash[12]?.ToString() + ":sestava");
                if (hash.ContainsKey(14))
                    PridejAkci(akce, bez_popisu, 382, 108, "Popis pracovního místa; 14-" + hash[14]?.ToString() + ":sestava");
                if (hash.ContainsKey(20))
                    PridejAkci(akce, bez_popisu, 275, 108, "Popis pracovního místa; 20-" + hash[20]?.ToString() + ":sestava");
                if (hash.ContainsKey(21))
                    PridejAkci(akce, bez_popisu, 276, 108, "Popis pracovního místa; 21-" + hash[21]?.ToString() + ":sestava");
                if (hash.ContainsKey(22))
                    PridejAkci(akce, bez_popisu, 277, 108, "Popis pracovního místa; 22-" + hash[22]?.ToString() + ":sestava");
                if (hash.ContainsKey(23))
                    PridejAkci(akce, bez_popisu, 278, 108, "Popis pracovního místa; 23-" + hash[23]?.ToString() + ":sestava");
            }

            // Business-trip rights that borrow right 99's node; AkceVisible case 99 requires the
            // same SluzebniCesty module.
            if (Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                PridejAkci(akce, bez_popisu, 148, 99, "Služební cesty;Nová SC bez workflow:editace");
                PridejAkci(akce, bez_popisu, 149, 99, "Služební cesty;Změna údajů v hlavičce:editace");
                PridejAkci(akce, bez_popisu, 150, 99, "Služební cesty;Smazat SC:editace");
            }

            // Daily entry (153) is left out here for one named customer, and AkceVisible case 153
            // allows it only for a different named customer, so it appears only where both
            // conditions hold.
            if (docModul && !Zakaznik.IsCurrent("TALTANO"))
                PridejAkci(akce, bez_popisu, 153, "Docházka;Denní pořizování:editace");
            // 154 and 155 borrow right 11's node. AkceVisible allows them only with the Urad
            // module or in a test application, and for 154 also for one named customer.
            PridejAkci(akce, bez_popisu, 154, 11, "Individuální plán vzdělávání;Plán:editace");
            PridejAkci(akce, bez_popisu, 155, 11, "Individuální plán vzdělávání;Aktivity plánu:editace");
            // 156 and 157 borrow right 108's node, like the attribute group rights above.
            PridejAkci(akce, bez_popisu, 156, 108, "Popis pracovního místa;Pracovní místo:prohlížení");
            PridejAkci(akce, bez_popisu, 157, 108, "Popis pracovního místa;Pracovní místo:editace");
            if (docModul)
                PridejAkci(akce, bez_popisu, 159, "Docházka;Tiskové výstupy;Rekapitulace přenesených dat:prohlížení");
            PridejAkci(akce, bez_popisu, 160, "Zaměstnanec;Zprávy:prohlížení");
            PridejAkci(akce, bez_popisu, 161, "Nastavení;Zprávy:prohlížení");
            // 162 and 163 exist for one named customer; cases 162 and 163 in AkceVisible test the
            // same customer.
            if (Zakaznik.IsCurrent("TALTANO"))
                PridejAkci(akce, bez_popisu, 162, "Docházka;Tiskové výstupy;Rekapitulace po činnostech:prohlížení");
            if (Zakaznik.IsCurrent("TALTANO"))
                PridejAkci(akce, bez_popisu, 163, "Docházka;Kalendář-činnosti;Kalendář-činnosti:editace");
            PridejAkci(akce, bez_popisu, 164, "Zaměstnanec;Prac. poměry - mzd. údaje:prohlížení");
            if (Zakaznik.IsCurrent("KU ELNEDEX"))
                PridejAkci(akce, bez_popisu, 165, "Zaměstnanci-přehledy;Přehled odměn:prohlížení");
            // The five personal-data subgroup rights exist when parameter PrávoNaSkupinyOU is a or
            // for two named customers; cases 166 to 170 in AkceVisible repeat the same test.
            if (Parametry.ParametrCti("PrávoNaSkupinyOU") == "a" || Zakaznik.IsCurrent("TALTANO") || Zakaznik.IsCurrent("ALVEBEX"))
            {
                PridejAkci(akce, bez_popisu, 166, 1, "Osobní údaje;Osobní údaje zaměstance:prohlížení");
                PridejAkci(akce, bez_popisu, 167, 1, "Osobní údaje;Vzdělání:prohlížení");
                PridejAkci(akce, bez_popisu, 168, 1, "Osobní údaje;Jazykové znalosti:prohlížení");
                PridejAkci(akce, bez_popisu, 169, 1, "Osobní údaje;Kontakty:prohlížení");
                PridejAkci(akce, bez_popisu, 170, 1, "Osobní údaje;Rodinní příslušníci:prohlížení");
            }
            // Reward requests (171) are offered to every installation; the related viewing right
            // 332 exists only with PravaNaCitlivePozadavky.
            PridejAkci(akce, bez_popisu, 171, 80, "Požadavky;Odměny:editace");
            if (Zakaznik.IsCurrent("DALRANIA") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 172, 80, "Požadavky;Ověřování:editace");
                PridejAkci(akce, bez_popisu, 174, "Zákaznické speciality;Seznam ověřování a řešení konfliktů:prohlížení");
                PridejAkci(akce, bez_popisu, 175, "Zaměstnanci-přehledy;Ověřování:prohlížení");
                PridejAkci(akce, bez_popisu, 178, "Zákaznické speciality;Prohlášení Compliance:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 176, "Nastavení;Systémové informace:prohlížení");
            // 177 is registered by this branch and by the next one, which tests another named
            // customer; with bez_popisu false, each branch that runs adds its own row.
            if (Zakaznik.IsCurrent("ALVEBEX") || Zakaznik.IsCurrent("BLANKYT_VZOR"))
            {
                PridejAkci(akce, bez_popisu, 179, "Zákaznické speciality;Valorizace mezd THP:editace");
            }
            if (Zakaznik.IsCurrent("ALVEBEX") || Zakaznik.IsCurrent("BLANKYT_VZOR"))
            {
                PridejAkci(akce, bez_popisu, 177, "Zákaznické speciality;Výkonnostní odměny THP (pololetní):editace");
            }
            if (Zakaznik.IsCurrent("ALVEVAN_EVBELIO_SRO"))
            {
                PridejAkci(akce, bez_popisu, 177, "Zákaznické speciality;Výkonnostní odměny THP (pololetní):editace");
            }
            // Request types offered to every installation, all placed under right 80's node.
            PridejAkci(akce, bez_popisu, 180, 80, "Požadavky;Nepřítomnost na pracovišti:editace");
            PridejAkci(akce, bez_popisu, 181, 80, "Požadavky;Storno nepřítomnosti:editace");
            PridejAkci(akce, bez_popisu, 182, 80, "Požadavky;Služební cesty - vytvoření požadavku:editace");
            PridejAkci(akce, bez_popisu, 183, 80, "Požadavky;Přihlášení na školení:editace");
            PridejAkci(akce, bez_popisu, 184, 80, "Požadavky;Náhradní volno:editace");
            PridejAkci(akce, bez_popisu, 185, 80, "Požadavky;Benefit:editace");
            if (Zakaznik.IsCurrent("KU ELNEDEX") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 186, "PIS;Úkoly a odměny;Seznam úkolů:prohlížení");
                PridejAkci(akce, bez_popisu, 187, "PIS;Úkoly a odměny;Prostředky pro vedoucí oddělení:prohlížení");
                PridejAkci(akce, bez_popisu, 188, "PIS;Úkoly a odměny;Zaměstnanci na úkolech:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 189, "Nastavení;Nastavení docházky;Pomůcky:prohlížení");
            if (Zakaznik.IsCurrent("KU ELNEDEX") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 190, "PIS;Úkoly a odměny;Úkoly pro zaměstnance:prohlížení");
                PridejAkci(akce, bez_popisu, 191, "PIS;Úkoly a odměny;Sestavy;Návrh na poskytnutí odměn:prohlížení");
                PridejAkci(akce, bez_popisu, 192, "PIS;Úkoly a odměny;Sestavy;Zadávací list úkolů:prohlížení");
                PridejAkci(akce, bez_popisu, 193, "PIS;Úkoly a odměny;Sestavy;Souhrn odměn:prohlížení");
                PridejAkci(akce, bez_popisu, 194, "PIS;Úkoly a odměny;Sestavy;Rekapitulace:prohlížení");
            }
            // The favourite-items attendance right needs the attendance module and one of three
            // named customers.
            if (docModul)
                if (Zakaznik.IsCurrent("JALRALIX") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
                    PridejAkci(akce, bez_popisu, 195, "Docházka;Oblíbené SPP prvky:editace");
            // Bonus fund pages for three named customers. 197 and 198 borrow right 196's node, as
            // does 313 further down.
            if (Zakaznik.IsCurrent("GALTATIA") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 196, "PIS;Prémie a odměny;Prostředky na odměny:prohlížení");
                PridejAkci(akce, bez_popisu, 197, 196, "Prostředky na odměny - pouze přesuny:editace");
                PridejAkci(akce, bez_popisu, 198, 196, "Prostředky na odměny - vše:editace");
                PridejAkci(akce, bez_popisu, 199, "PIS;Prémie a odměny;Čerpání odměn:prohlížení");
                PridejAkci(akce, bez_popisu, 200, "PIS;Prémie a odměny;Čerpání odměn:editace");
            }
            if (Zakaznik.IsCurrent("DALRANIA") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 201, "Zaměstnanci-přehledy;Prohlášení Compliance:prohlížení");
            }
            if (Zakaznik.IsCurrent("JALRALIX") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 202, "Zákaznické speciality;Exporty z docházky:prohlížení");
            }
            if (Zakaznik.IsCurrent("DALRANIA"))
            {
                PridejAkci(akce, bez_popisu, 203, "Zaměstnanci-přehledy;Konflikty:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 205, "Zaměstnanec;Lékařská evidence;Evidence úrazu:prohlížení");
            PridejAkci(akce, bez_popisu, 206, "Zaměstnanec;Lékařská evidence;Evidence úrazu:editace");
            if (Zakaznik.IsCurrent("KU ELNEDEX") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 207, "PIS;Úkoly a odměny;Sestavy;Vyplacené odměny:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 208, 80, "Požadavky;Změna v p.p.v.:editace");
            PridejAkci(akce, bez_popisu, 209, 80, "Požadavky;Nový zaměstnanec:editace");
            if (Zakaznik.IsCurrent("JALRALIX") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
                PridejAkci(akce, bez_popisu, 210, "Zákaznické speciality;Projekty-hodiny:prohlížení");
            PridejAkci(akce, bez_popisu, 211, "Zaměstnanec;Vzdělávání;Získané vzd. aktivity:prohlížení");
            PridejAkci(akce, bez_popisu, 212, "Zaměstnanci-přehledy;Vzdělávání;Souhrn kvalifikačních požadavků:prohlížení");
            if (docModul)
            {
                PridejAkci(akce, bez_popisu, 213, "Docházka;Tiskové výstupy;Kontrola chyb:prohlížení");
                // Shift planning exists only when PlanovaniSmen.JeDostupny. 214 and 330 are the
                // page rights, and the rest borrow 214's node.
                if (PlanovaniSmen.JeDostupny)
                {
                    PridejAkci(akce, bez_popisu, 214, "Docházka;Plánování směn:prohlížení");
                    PridejAkci(akce, bez_popisu, 330, "Docházka;Plánování směn:editace");
                    PridejAkci(akce, bez_popisu, 368, 214, "Plánování směn;Skupina pracijících:editace");
                    PridejAkci(akce, bez_popisu, 286, 214, "Plánování směn;Předvyplnit z individuálních kalendářů:prohlížení");
                    PridejAkci(akce, bez_popisu, 312, 214, "Plánování směn;Předvyplnit z kalendářů:prohlížení");
                    PridejAkci(akce, bez_popisu, 287, 214, "Plánování směn;Založit individuální kalendáře:prohlížení");
                    PridejAkci(akce, bez_popisu, 288, 214, "Plánování směn;Export do docházky:prohlížení");
                    PridejAkci(akce, bez_popisu, 369, 214, "Plánování směn;Export do externího systému:prohlížení");
                }
            }
            PridejAkci(akce, bez_popisu, 215, 80, "Požadavky;Změna os. údajů:editace");
            PridejAkci(akce, bez_popisu, 216, "Zaměstnanci-přehledy;Vzdělávání;Souhrn individuálních plánů:prohlížení");
            PridejAkci(akce, bez_popisu, 217, 80, "Požadavky;Doba na projektech:editace");
            if (Zakaznik.IsCurrent("JALRALIX") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 218, "Zákaznické speciality;Schvalovatel-zaměstnanci:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 219, "Nastavení;Nastavení docházky;Modely prac. doby - zaměstnanci:prohlížení");
            PridejAkci(akce, bez_popisu, 220, "Nastavení;Nastavení docházky;Modely prac. doby - zaměstnanci:editace");
            if (Zakaznik.IsCurrent("JALRALIX") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 221, "Zákaznické speciality;Všechny projekty:prohlížení");
                PridejAkci(akce, bez_popisu, 222, "Zákaznické speciality;Protokol o práci:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 223, "Zaměstnanec;Kalendář:prohlížení");
            // Per-calendar and per-request viewing rights under right 223's node exist only when
            // parameter KalPrávoProhlížení is a.
            if (Parametry.ParametrCti("KalPrávoProhlížení") == "a")
            {
                PridejAkci(akce, bez_popisu, 478, 223, "Kalendář;Kalendáře;Dovolená:prohlížení");
                PridejAkci(akce, bez_popisu, 479, 223, "Kalendář;Kalendáře;Benefitní volno:prohlížení");
                PridejAkci(akce, bez_popisu, 480, 223, "Kalendář;Kalendáře;Náhradní volno:prohlížení");
                PridejAkci(akce, bez_popisu, 481, 223, "Kalendář;Kalendáře;Nepřítomnost:prohlížení");
                PridejAkci(akce, bez_popisu, 482, 223, "Kalendář;Kalendáře;Homeoffice:prohlížení");
                PridejAkci(akce, bez_popisu, 509, 223, "Kalendář;Kalendáře;Homeoffice ze smlouvy:prohlížení");
                PridejAkci(akce, bez_popisu, 483, 223, "Kalendář;Kalendáře;Služební cesta:prohlížení");
                PridejAkci(akce, bez_popisu, 484, 223, "Kalendář;Kalendáře;Školení:prohlížení");
                PridejAkci(akce, bez_popisu, 485, 223, "Kalendář;Kalendáře;Pracovní doba:prohlížení");
                PridejAkci(akce, bez_popisu, 486, 223, "Kalendář;Kalendáře;Pracovní doba Homeoffice:prohlížení");
                PridejAkci(akce, bez_popisu, 487, 223, "Kalendář;Kalendáře;Plán docházky:prohlížení");
                PridejAkci(akce, bez_popisu, 488, 223, "Kalendář;Kalendáře;Schůzka:prohlížení");
                PridejAkci(akce, bez_popisu, 489, 223, "Kalendář;Kalendáře;Vlastní:prohlížení");
                PridejAkci(akce, bez_popisu, 547, 223, "Kalendář;Kalendáře;Svátek:prohlížení");
                PridejAkci(akce, bez_popisu, 548, 223, "Kalendář;Kalendáře;Narozeniny:prohlížení");
                PridejAkci(akce, bez_popisu, 549, 223, "Kalendář;Kalendáře;Jubilea:prohlížení");
                PridejAkci(akce, bez_popisu, 490, 223, "Kalendář;Požadavky;Dovolená:prohlížení");
                PridejAkci(akce, bez_popisu, 491, 223, "Kalendář;Požadavky;Služební cesta:prohlížení");
                PridejAkci(akce, bez_popisu, 492, 223, "Kalendář;Požadavky;Školení:prohlížení");
                PridejAkci(akce, bez_popisu, 493, 223, "Kalendář;Požadavky;Nepřítomnost na pracovišti:prohlížení");
                PridejAkci(akce, bez_popisu, 494, 223, "Kalendář;Požadavky;Homeoffice:prohlížení");
                PridejAkci(akce, bez_popisu, 495, 223, "Kalendář;Požadavky;Benefitní volno:prohlížení");
                PridejAkci(akce, bez_popisu, 496, 223, "Kalendář;Požadavky;Náhradní volno:prohlížení");
                PridejAkci(akce, bez_popisu, 497, 223, "Kalendář;Požadavky;Plán dovolené:prohlížení");
            }
            // SQL report generator rights. They are on with the SQL_GENERATOR extension or for
            // some named customers, and for two further customers only until fixed cut-off dates
            // compared with today's date, so for those customers the rights leave the catalog once
            // the date has passed.
            if (Globals.RAActive("SQL_GENERATOR") || Zakaznik.IsCurrent("BLANKYT")
                || Zakaznik.IsCurrent("PENZION_BLANKYT") || Zakaznik.IsCurrent("ALRIDOR")
                || (Zakaznik.IsCurrent("PHOENIX GROUP") && DateTime.Now.Date <= new DateTime(2019, 5, 1))
                || (Zakaznik.IsCurrent("SOLBEDEX") && DateTime.Now.Date <= new DateTime(2019, 3, 31)))
            {
                PridejAkci(akce, bez_popisu, 224, "Zaměstnanci-přehledy;SQL sestavy generátoru:prohlížení");
                PridejAkci(akce, bez_popisu, 282, "Zaměstnanci-přehledy;SQL sestavy generátoru:editace");
            }
            PridejAkci(akce, bez_popisu, 225, "Zaměstnanci-přehledy;Jubilea:prohlížení");
            PridejAkci(akce, bez_popisu, 226, "PIS;Systemizační schéma:prohlížení");
            if (Zakaznik.IsCurrent("ALVEBEX"))
            {
                PridejAkci(akce, bez_popisu, 227, "Zákaznické speciality;Pracovní poměry - nadřízený:prohlížení");
            }
            if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Zakaznik.IsCurrent("GALTATIA"))
            {
                PridejAkci(akce, bez_popisu, 228, 80, "Požadavky;Prémie:editace");
            }
            if (Zakaznik.IsCurrent("ALVEBEX"))
            {
                PridejAkci(akce, bez_popisu, 229, "Zákaznické speciality;Stanovení manažerských bonusů:editace");
            }
            if (Zakaznik.IsCurrent("ALVEBEX") || Zakaznik.IsCurrent("BLANKYT_VZOR"))
            {
                PridejAkci(akce, bez_popisu, 230, "Zákaznické speciality;Valorizace mezd manažerů:editace");
            }
            PridejAkci(akce, bez_popisu, 231, "Nastavení;Systemizační schémata:editace");
            PridejAkci(akce, bez_popisu, 232, "Zaměstnanec;Pracovní postup:prohlížení");
            PridejAkci(akce, bez_popisu, 395, 232, "Pracovní postup;Poznámka:prohlížení");
            PridejAkci(akce, bez_popisu, 407, 232, "Pracovní postup;Neuzavřené období:prohlížení");
            PridejAkci(akce, bez_popisu, 233, 80, "Požadavky;Plán dovolené:editace");
            PridejAkci(akce, bez_popisu, 234, "Zaměstnanci-přehledy;Plán dovolené-generování:prohlížení");
            PridejAkci(akce, bez_popisu, 235, "Zaměstnanec;Závazky:prohlížení");
            PridejAkci(akce, bez_popisu, 476, 235, "Závazky:editace");
            // 236 is registered for every installation and placed under right 98's node.
            PridejAkci(akce, bez_popisu, 236, 98, "Odemknutí mimo termín:prohlížení");
            if (Zakaznik.IsCurrent("CSI") || Zakaznik.IsCurrent("VELNEVIO"))
            {
                PridejAkci(akce, bez_popisu, 237, "Zákaznické speciality;Přenos dat do ISoSS:editace");
            }
            if (Zakaznik.IsCurrent("ALVEBEX"))
            {
                PridejAkci(akce, bez_popisu, 238, "Zákaznické speciality;Seznam externích zaměstnanců:prohlížení");
            }
            if (docModul)
            {
                PridejAkci(akce, bez_popisu, 239, "Docházka;Tiskové výstupy;Sestava přesčasů:prohlížení");
            }
            if (Zakaznik.IsCurrent("DALVEREX_GROUP"))
            {
                PridejAkci(akce, bez_popisu, 240, "PIS;Vzdělávání;Prezenční listiny:prohlížení");
            }
            if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Zakaznik.IsCurrent("LORVITO"))
            {
                PridejAkci(akce, bez_popisu, 241, 80, "Požadavky;PrémieLorvito:editace");
            }
            PridejAkci(akce, bez_popisu, 242, "Zaměstnanec;Lékařská evidence;Uskutečněné lékařské prohlídky:prohlížení");
            PridejAkci(akce, bez_popisu, 243, "Zaměstnanec;Lékařská evidence;Uskutečněné lékařské prohlídky:editace");
            PridejAkci(akce, bez_popisu, 260, "Zaměstnanec;Lékařská evidence;Dodatečné lékařské prohlídky:prohlížení");
            PridejAkci(akce, bez_popisu, 261, "Zaměstnanec;Lékařská evidence;Dodatečné lékařské prohlídky:editace");
            // General expense requests exist only with the Vydaje module.
            if (Zakaznik.HasModul(AppModul.Vydaje))
            {
                PridejAkci(akce, bez_popisu, 262, 80, "Požadavky;Běžné výdaje:editace");
            }
            if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
            {
                PridejAkci(akce, bez_popisu, 279, "Zaměstnanci-přehledy;Požadavky na odměny:prohlížení");
            }
            if (docModul)
            {
                PridejAkci(akce, bez_popisu, 280, "Docházka;Práce ve svátek:prohlížení");
                PridejAkci(akce, bez_popisu, 283, 16, "Terminál-předvyplnění data a času:editace");
            }
            PridejAkci(akce, bez_popisu, 284, 80, "Požadavky;Dokument:editace");
            if (Zakaznik.IsCurrent("DRATENO"))
            {
                PridejAkci(akce, bez_popisu, 285, "Zákaznické speciality;Export dovolené:prohlížení");
            }
            // The dictionary page exists only when parameter PřekladDat is a.
            if (Parametry.ParametrCti("PřekladDat") == "a")
            {
                PridejAkci(akce, bez_popisu, 291, "Nastavení;Slovník:editace");
            }
            if (docModul)
                if (Zakaznik.IsCurrent("BELTARIX"))
                    PridejAkci(akce, bez_popisu, 292, "Docházka;Úkolový výkaz práce:prohlížení");
            PridejAkci(akce, bez_popisu, 293, "Zaměstnanci-přehledy;Kontrola limitů:prohlížení");
            PridejAkci(akce, bez_popisu, 294, "Nastavení;Metrika:prohlížení");
            if (docModul)
            {
                PridejAkci(akce, bez_popisu, 295, 16, "Rozdělení práce ve svátek:prohlížení");
                PridejAkci(akce, bez_popisu, 296, 16, "Rozdělení práce ve svátek:editace");
            }
            if (docModul)
                PridejAkci(akce, bez_popisu, 298, "Docházka;Průchody:prohlížení");
            if (Zakaznik.IsCurrent("PELRONO"))
                PridejAkci(akce, bez_popisu, 299, "Manažerské výstupy;Personální přehledy;Kariérní postup:prohlížení");
            // Open positions need the VybRiz module.
            if (Zakaznik.HasModul(AppModul.VybRiz))
                PridejAkci(akce, bez_popisu, 300, "Pis;Volné pozice:prohlížení");
            PridejAkci(akce, bez_popisu, 301, "Nastavení;Formulář pro uchazeče:editace");
            PridejAkci(akce, bez_popisu, 302, 80, "Požadavky;Pracovní místo:editace");
            PridejAkci(akce, bez_popisu, 303, 80, "Požadavky;Změna účtu:editace");
            if (Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                PridejAkci(akce, bez_popisu, 304, 99, "Služební cesty;Přehled cest vozidel:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 305, "Zaměstnanci-přehledy;Vzdělávání;Osobní požadavky:prohlížení");
            PridejAkci(akce, bez_popisu, 306, "Zaměstnanci-přehledy;Vzdělávání;Osobní požadavky:editace");
            // The following blocks depend on activated extensions tested by Globals.RAActive, some
            // also on a named customer. 308 and 311 share the GDPR extension.
            if (Globals.RAActive("ROZKONTACE PODLE TRIVI") || Zakaznik.IsCurrent("SOLVEVO_GROUP"))
            {
                PridejAkci(akce, bez_popisu, 307, "Zákaznické speciality;Rozkontace:editace");
            }
            if (Globals.RAActive("GDPR"))
            {
                PridejAkci(akce, bez_popisu, 308, "Zaměstnanec;Úplný přehled evidovaných dat:prohlížení");
            }
            if (Globals.RAActive("SC UJETE KM"))
            {
                PridejAkci(akce, bez_popisu, 310, "Zaměstnanec;Ujeté km:prohlížení");
            }
            if (Globals.RAActive("GDPR"))
            {
                PridejAkci(akce, bez_popisu, 311, "Nastavení;Výpis práv:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 313, 196, "Požadavky na odměny:prohlížení");
            PridejAkci(akce, bez_popisu, 314, "Školící akce zaměstnanců:prohlížení");
            if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("PENZION_BLANKYT") || Zakaznik.IsCurrent("ALRIDOR")
                || Zakaznik.IsCurrent("PELRONO"))
            {
                PridejAkci(akce, bez_popisu, 315, "PIS;Fond odměn;Budgety:prohlížení");
                PridejAkci(akce, bez_popisu, 316, "PIS;Fond odměn;Budgety:editace");
                PridejAkci(akce, bez_popisu, 317, "PIS;Fond odměn;Čerpání:prohlížení");
                PridejAkci(akce, bez_popisu, 318, "PIS;Fond odměn;Čerpání:editace");
            }
            if (Globals.RAActive("DANOVKA"))
            {
                PridejAkci(akce, bez_popisu, 319, 80, "Požadavky;Prohlášení k dani:editace");
                PridejAkci(akce, bez_popisu, 320, 80, "Požadavky;Žádost o roční zúčtování:editace");
            }
            PridejAkci(akce, bez_popisu, 321, 164, "Prac. poměry - mzd. údaje;Limity:prohlížení");
            PridejAkci(akce, bez_popisu, 322, 80, "Požadavky;Odměny sloupcově:editace");
            PridejAkci(akce, bez_popisu, 323, "Zaměstnanci-přehledy;Benefitní volno:prohlížení");
            PridejAkci(akce, bez_popisu, 325, 234, "Plán dovolené-generování;Pro vybranou jednotku:prohlížení");
            if (Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                PridejAkci(akce, bez_popisu, 326, "Zaměstnanci-přehledy;Obsazenost firemních vozidel:prohlížení");
            }
            if (Globals.RAActive("DANOVKA"))
            {
                PridejAkci(akce, bez_popisu, 327, 80, "Požadavky;Prohlášení k dani:prohlížení");
                PridejAkci(akce, bez_popisu, 328, 80, "Požadavky;Žádost o roční zúčtování:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 329, "Nastavení;Nastavení docházky;Zapnutí/ vypnutí zpracování docházky:editace");
            // Viewing rights for sensitive request types exist only when PravaNaCitlivePozadavky
            // is true; the matching edit rights are registered for everyone earlier.
            if (PravaNaCitlivePozadavky)
            {
                PridejAkci(akce, bez_popisu, 370, 80, "Požadavky;Nový zaměstnanec:prohlížení");
                PridejAkci(akce, bez_popisu, 331, 80, "Požadavky;Odměny sloupcově:prohlížení");
                PridejAkci(akce, bez_popisu, 332, 80, "Požadavky;Odměny:prohlížení");
                PridejAkci(akce, bez_popisu, 333, 80, "Požadavky;Změna os. údajů:prohlížení");
                PridejAkci(akce, bez_popisu, 334, 80, "Požadavky;Změna účtu:prohlížení");
                PridejAkci(akce, bez_popisu, 335, 80, "Požadavky;Změna v p.p.v.:prohlížení");
                PridejAkci(akce, bez_popisu, 336, 80, "Požadavky;Pracovní místo:prohlížení");
                PridejAkci(akce, bez_popisu, 337, 80, "Požadavky;Benefit:prohlížení");
                if (Zakaznik.IsCurrent("DALRANIA"))
                    PridejAkci(akce, bez_popisu, 387, 80, "Požadavky;Výroční prohlášení:prohlížení");
            }
            if (Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                PridejAkci(akce, bez_popisu, 338, "Zaměstnanci-přehledy;Obsazenost firemních vozidel:editace");
            }
            // 339 borrows right 68's node, the payroll data overview registered earlier.
            PridejAkci(akce, bez_popisu, 339, 68, "Prac. poměry - mzd. údaje;Sloupece prémií:prohlížení");
            if (Zakaznik.HasModul(AppModul.Pomucky))
            {
                if (!skrytMesic)
                    PridejAkci(akce, bez_popisu, 340, "Zaměstnanci-přehledy;Pracovní pomůcky;Správa pomůcek:prohlížení");
            }
            // Premium requests for three named customers; their viewing right again needs
            // PravaNaCitlivePozadavky.
            if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Zakaznik.IsCurrent("PELRONO"))
            {
                PridejAkci(akce, bez_popisu, 341, 80, "Požadavky;Prémie FO:editace");
                if (PravaNaCitlivePozadavky)
                    PridejAkci(akce, bez_popisu, 342, 80, "Požadavky;Prémie FO:prohlížení");
            }
            if (Zakaznik.IsCurrent("DORRITIA_NORRENEX"))
            {
                PridejAkci(akce, bez_popisu, 344, "Zákaznické speciality;Import ze Shoppy:prohlížení");
            }
            if (Globals.RAActive("VZD_PRESENCE") || Zakaznik.IsCurrent("RENVENOR_GROUP") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 345, "PIS;Vzdělávání;Prezenční listina:prohlížení");
            }
            // && binds tighter than ||, so this holds either for the Pomucky module together with
            // one of two named customers, or for two other named customers with or without the
            // module.
            if (Zakaznik.HasModul(AppModul.Pomucky)
                && (Zakaznik.IsCurrent("JALRITOR") || Zakaznik.IsCurrent("BELLEFEN"))
                || (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR")))
            {
                if (!skrytMesic)
                    PridejAkci(akce, bez_popisu, 351, "Zaměstnanec;Pracovní pomůcky;Určení velikostí:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 346, "Zaměstnanec;Založit požadavek;Zobrazení stránky:prohlížení");
            // Document template and editor rights exist with the BEZPAPIROVE_HR extension or for
            // two named customers.
            if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Globals.RAActive("BEZPAPIROVE_HR"))
            {
                PridejAkci(akce, bez_popisu, 347, "PIS;Dokumenty;Šablony:prohlížení");
                PridejAkci(akce, bez_popisu, 348, "PIS;Dokumenty;Šablony:editace");
                PridejAkci(akce, bez_popisu, 349, "PIS;Dokumenty;Editor:prohlížení");
                PridejAkci(akce, bez_popisu, 350, "PIS;Dokumenty;Editor:editace");
            }
            // Notice board rights. The polls subset also needs the ANKETY_VYVESKA extension or the
            // same named customers, and 508 borrows right 366's node.
            if (Globals.RAActive("VYVESKA") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 354, "Zaměstnanec;Vývěska;Vývěska:prohlížení");
                PridejAkci(akce, bez_popisu, 355, "Zaměstnanec;Vývěska;Vývěska:editace");
                PridejAkci(akce, bez_popisu, 363, "Zaměstnanec;Vývěska;Statistika:prohlížení");
                PridejAkci(akce, bez_popisu, 364, "Zaměstnanec;Vývěska;Vývěska - Přečtené:prohlížení");
                if (Globals.RAActive("ANKETY_VYVESKA") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
                {
                    PridejAkci(akce, bez_popisu, 366, "Zaměstnanec;Vývěska;Ankety:prohlížení");
                    PridejAkci(akce, bez_popisu, 368, "Zaměstnanec;Vývěska;Ankety:editace");
                    PridejAkci(akce, bez_popisu, 508, 366, "Ankety;Šablony:editace");
                }
            }
            if (Globals.RAActive("KATALOG_VZDELAVACICH_AKTIVIT"))
            {
                PridejAkci(akce, bez_popisu, 352, "Zaměstnanec;Vzdělávání;Katalog vzdělávacích aktivit:prohlížení");
                PridejAkci(akce, bez_popisu, 353, 80, "Požadavky;Katalog vzdělávacích aktivit:editace");
            }
            // Signing rights. 391, 390, 358 and 507 borrow the node of 356, 357, 77 and 383
            // respectively, and 365 sits under requests.
            if (Globals.RAActive("BEZPAPIROVE_HR") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 356, "Zamestnanec;Dokumenty k podpisu:prohlížení");
                PridejAkci(akce, bez_popisu, 391, 356, "Dokumenty k podpisu;Mzdové údaje:prohlížení");
                PridejAkci(akce, bez_popisu, 357, "Zamestnanec;Všechny dokumenty k podpisu:prohlížení");
                PridejAkci(akce, bez_popisu, 390, 357, "Všechny dokumenty k podpisu;Mzdové údaje:prohlížení");
                PridejAkci(akce, bez_popisu, 358, 77, "Dokumenty vystavené;Předat k podpisu:prohlížení");
                PridejAkci(akce, bez_popisu, 365, 80, "Požadavky;Podpis dokumentu:prohlížení");
                PridejAkci(akce, bez_popisu, 383, "Manažer;Dokumenty;Dokumenty vystavené:prohlížení");
                PridejAkci(akce, bez_popisu, 507, 383, "Dokumenty vystavené;Smazat podpisy:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 565, "Manažer;Dokumenty;Dokumenty přijaté:prohlížení");
            if (!Zakaznik.IsCurrent("PHOENIX GROUP"))
            {
                PridejAkci(akce, bez_popisu, 360, 164, "Prac. poměry - mzd. údaje;Příplatky:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 361, 80, "Požadavky;Dovolená:editace");
            PridejAkci(akce, bez_popisu, 362, "Nastavení;Odkazy:editace");
            if (Zakaznik.IsCurrent("FENRALOR"))
            {
                PridejAkci(akce, bez_popisu, 367, "Controling;Hodiny na projektech:prohlížení");
            }
            if (Zakaznik.IsCurrent("BRAMEZO"))
            {
                PridejAkci(akce, bez_popisu, 371, "Zákaznické speciality;Import do docházky:prohlížení");
                PridejAkci(akce, bez_popisu, 372, "Zákaznické speciality;Kontroly po importu docházky:prohlížení");
            }
            else if (Zakaznik.IsCurrent("TELVIVIO_TALDETEC"))
            {
                PridejAkci(akce, bez_popisu, 371, "Zákaznické speciality;Import do docházky:prohlížení");
            }
            // Payroll statistics rights for every installation; 374 and 375 borrow right 373's
            // node.
            PridejAkci(akce, bez_popisu, 373, "Controlling;Mzdové statistiky;Mzdové položky:prohlížení");
            PridejAkci(akce, bez_popisu, 374, 373, "Mzdové položky;Varianty:editace");
            PridejAkci(akce, bez_popisu, 375, 373, "Mzdové položky;Filtry:editace");
            if (Zakaznik.IsCurrent("RPG") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Globals.RAActive("POMUCKY_IMPORT_SKLADY"))
            {
                if (!skrytMesic)
                    PridejAkci(akce, bez_popisu, 376, "Manažer;Pracovní pomůcky;Pomůcky import sklady:editace");
            }
            if (Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                if (Zakaznik.IsCurrent("DALRANIA") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
                    PridejAkci(akce, bez_popisu, 377, 80, "Požadavky;Přidání vozidla:editace");
            }
            if (Zakaznik.IsCurrent("SENAT") || Globals.RAActive("WF_PREPRAVA"))
            {
                PridejAkci(akce, bez_popisu, 378, 80, "Požadavky;Přeprava:editace");
            }
            PridejAkci(akce, bez_popisu, 384, 80, "Požadavky;Převod dovolené:editace");
            PridejAkci(akce, bez_popisu, 385, "Zaměstnanci-přehledy;Lékařská evidence;Evidence úrazů:prohlížení");
            PridejAkci(akce, bez_popisu, 386, "Zaměstnanci-přehledy;Lékařská evidence;Evidence úrazů:editace");
            PridejAkci(akce, bez_popisu, 387, 242, "Uskutečněné testy COVID:editace");
            if (Zakaznik.IsCurrent("DALRANIA"))
            {
                PridejAkci(akce, bez_popisu, 388, "Manažer;Seznam výročních prohlášení:prohlížení");
                PridejAkci(akce, bez_popisu, 389, "Manažer;Generování výročních prohlášení:prohlížení");
            }
            if (Globals.RAActive("STYLOVANI_PORTALU") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 392, "Nastavení;Stylování portálu:editace");
            }
            // ePodání needs one of the e-filing extensions tested by EpodaniPristup or one of two
            // named customers.
            if (EpodaniPristup() || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 393, "Manažer;ePodání:editace");
            }
            // Budget rights: 394 is the page, and 449 to 451 and 501 to 504 borrow its node.
            if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Zakaznik.IsCurrent("LANVIVEL")
                || Globals.RAActive("BUDGETY"))
            {
                PridejAkci(akce, bez_popisu, 394, "Manažer;Správa:editace");
                PridejAkci(akce, bez_popisu, 451, 394, "Budgety;Nápočet pro rozpad:editace");
                PridejAkci(akce, bez_popisu, 449, 394, "Budgety;Zakládání budgetů:editace");
                PridejAkci(akce, bez_popisu, 450, 394, "Budgety;Generování budgetů:editace");
                PridejAkci(akce, bez_popisu, 501, 394, "Budgety;Druh pohybu-Počáteční vklad:editace");
                PridejAkci(akce, bez_popisu, 502, 394, "Budgety;Druh pohybu-Jiný vklad:editace");
                PridejAkci(akce, bez_popisu, 503, 394, "Budgety;Druh pohybu-Převod do jiného budgetu:editace");
                PridejAkci(akce, bez_popisu, 504, 394, "Budgety;Druh pohybu-Rozpad do podřízených budgetů:editace");
            }
            if (Globals.RAActive("SABLONY_NOTIF_EMAILU") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 396, 80, "Požadavky;Slučovací pole notifikačních emailů:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 397, 80, "Požadavky;Vytvořit školení:editace");
            // Inventory (398) needs InventuraPristup, the old aids set (skrytMesic false) and the
            // Pomucky module, plus one of several named customers; InventuraPristup runs a query
            // on every catalog build.
            if (InventuraPristup() && !skrytMesic && Zakaznik.HasModul(AppModul.Pomucky))
                if (Zakaznik.IsCurrent("JALRITOR") || Zakaznik.IsCurrent("PHOENIX GROUP")
                    || Zakaznik.IsCurrent("RPG") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
                    PridejAkci(akce, bez_popisu, 398, "Manažer;Pracovní pomůcky;Inventura:editace");
            // Dashboard rights exist only when parameter DashboardVisible is práva. Their labels
            // start with the root segment that PridejAkci drops, so they keep their written path
            // with no menu lookup.
            if (Parametry.ParametrCti("DashboardVisible") == "práva")
            {
                PridejAkci(akce, bez_popisu, 399, "KS Portál;Dashboard;Požadavky:prohlížení");
                PridejAkci(akce, bez_popisu, 466, "KS Portál;Dashboard;Nový požadavek:prohlížení");
                PridejAkci(akce, bez_popisu, 400, "KS Portál;Dashboard;Odkazy:prohlížení");
                PridejAkci(akce, bez_popisu, 401, "KS Portál;Dashboard;Oznámení:prohlížení");
                PridejAkci(akce, bez_popisu, 402, "KS Portál;Dashboard;Schválené nepřítomnosti:prohlížení");
                PridejAkci(akce, bez_popisu, 403, "KS Portál;Dashboard;Volné pozice:prohlížení");
                if (Globals.RAActive("VYVESKA") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
                {
                    PridejAkci(akce, bez_popisu, 404, "KS Portál;Dashboard;Vývěska:prohlížení");
                }
                if (Globals.RAActive("ANKETY_VYVESKA") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
                {
                    PridejAkci(akce, bez_popisu, 405, "KS Portál;Dashboard;Ankety:prohlížení");
                }
                PridejAkci(akce, bez_popisu, 515, "KS Portál;Dashboard;Jubilea:prohlížení");
            }
            if (docModul)
                PridejAkci(akce, bez_popisu, 406, 239, "Rekapitulace po střediscích:prohlížení");
            // Up to five extra column-based reward request types. Each enabled type with a
            // non-empty caption adds an edit right and a view right labelled with that caption.
            // Type n uses ids 405+2n for editing and 406+2n for viewing, so type 1 gives 407 and
            // 408 and type 5 gives 415 and 416.
            if (Pozadavekodmenysl.SloupcoveOdmenyExtraTypy(1))
            {
                string sloupoveOdmenyPopisek = new Pozadavekodmenysl1().GetPopisek(true);
                if (!string.IsNullOrEmpty(sloupoveOdmenyPopisek))
                {
                    PridejAkci(akce, bez_popisu, 407, 80, "Požadavky;" + sloupoveOdmenyPopisek + ":editace");
                    PridejAkci(akce, bez_popisu, 408, 80, "Požadavky;" + sloupoveOdmenyPopisek + ":prohlížení");
                }
            }
            if (Pozadavekodmenysl.SloupcoveOdmenyExtraTypy(2))
            {
                string sloupoveOdmenyPopisek = new Pozadavekodmenysl2().GetPopisek(true);
                if (!string.IsNullOrEmpty(sloupoveOdmenyPopisek))
                {
                    PridejAkci(akce, bez_popisu, 409, 80, "Požadavky;" + sloupoveOdmenyPopisek + ":editace");
                    PridejAkci(akce, bez_popisu, 410, 80, "Požadavky;" + sloupoveOdmenyPopisek + ":prohlížení");
                }
            }
            if (Pozadavekodmenysl.SloupcoveOdmenyExtraTypy(3))
            {
                string sloupoveOdmenyPopisek = new Pozadavekodmenysl3().GetPopisek(true);
                if (!string.IsNullOrEmpty(sloupoveOdmenyPopisek))
                {
                    PridejAkci(akce, bez_popisu, 411, 80, "Požadavky;" + sloupoveOdmenyPopisek + ":editace");
                    PridejAkci(akce, bez_popisu, 412, 80, "Požadavky;" + sloupoveOdmenyPopisek + ":prohlížení");
                }
            }
            if (Pozadavekodmenysl.SloupcoveOdmenyExtraTypy(4))
            {
                string sloupoveOdmenyPopisek = new Pozadavekodmenysl4().GetPopisek(true);
                if (!string.IsNullOrEmpty(sloupoveOdmenyPopisek))
                {
                    PridejAkci(akce, bez_popisu, 413, 80, "Požadavky;" + sloupoveOdmenyPopisek + ":editace");
                    PridejAkci(akce, bez_popisu, 414, 80, "Požadavky;" + sloupoveOdmenyPopisek + ":prohlížení");
                }
            }
            if (Pozadavekodmenysl.SloupcoveOdmenyExtraTypy(5))
            {
                string sloupoveOdmenyPopisek = new Pozadavekodmenysl5().GetPopisek(true);
                if (!string.IsNullOrEmpty(sloupoveOdmenyPopisek))
                {
                    PridejAkci(akce, bez_popisu, 415, 80, "Požadavky;" + sloupoveOdmenyPopisek + ":editace");
                    PridejAkci(akce, bez_popisu, 416, 80, "Požadavky;" + sloupoveOdmenyPopisek + ":prohlížení");
                }
            }
            if (Zakaznik.IsCurrent("DALRANIA"))
            {
                PridejAkci(akce, bez_popisu, 417, 80, "Požadavky;Prohlášení - předpisy a normy:prohlížení");
                PridejAkci(akce, bez_popisu, 418, 178, "Prohlášení - předpisy a normy:prohlížení");
            }
            // Terminal prefill rights under right 16's node, together with 283 registered earlier.
            if (docModul)
            {
                PridejAkci(akce, bez_popisu, 419, 16, "Terminál-předvyplnění času:editace");
                PridejAkci(akce, bez_popisu, 421, 16, "Terminál-předvyplnění střediska:editace");
            }
            PridejAkci(akce, bez_popisu, 420, 80, "Požadavky;Dokument:prohlížení");
            // Reward module for one named customer: 423 borrows 293's node, 424 to 426 borrow
            // 362's node, and 575 borrows 423's node.
            if (Zakaznik.IsCurrent("JALRITOR"))
            {
                PridejAkci(akce, bez_popisu, 423, 293, "Modul odměňování:editace");
                PridejAkci(akce, bez_popisu, 424, 362, "Modul odměňování;Důvody:editace");
                PridejAkci(akce, bez_popisu, 425, 362, "Modul odměňování;Šablony:editace");
                PridejAkci(akce, bez_popisu, 426, 362, "Modul odměňování;Aplikace garance:editace");
                PridejAkci(akce, bez_popisu, 575, 423, "Modul odměň.-dynamický zástup:editace");
            }
            // The same reward set for four other named customers, without 426.
            if (Zakaznik.IsCurrent("BRIVONIA_GROUP") || Zakaznik.IsCurrent("LOM") || Zakaznik.IsCurrent("CZ FENNERO") || Zakaznik.IsCurrent("PHOENIX GROUP"))
            {
                PridejAkci(akce, bez_popisu, 423, 293, "Modul odměňování:editace");
                PridejAkci(akce, bez_popisu, 424, 362, "Modul odměňování;Důvody:editace");
                PridejAkci(akce, bez_popisu, 425, 362, "Modul odměňování;Šablony:editace");
                PridejAkci(akce, bez_popisu, 575, 423, "Modul odměň.-dynamický zástup:editace");
            }
            PridejAkci(akce, bez_popisu, 427, "Nastavení;QR čtečka:prohlížení");
            if (Zakaznik.IsCurrent("JALRITOR"))
            {
                PridejAkci(akce, bez_popisu, 428, "PIS;Sestavy modulu odměňování;Průběžná sestava:prohlížení");
                PridejAkci(akce, bez_popisu, 429, "PIS;Sestavy modulu odměňování;Seznam importů:prohlížení");
            }
            if (Zakaznik.IsCurrent("LOM"))
            {
                PridejAkci(akce, bez_popisu, 428, "PIS;Sestavy modulu odměňování;Průběžná sestava:prohlížení");
                PridejAkci(akce, bez_popisu, 575, 423, "Modul odměň.-dynamický zástup:editace");
            }
            if (Zakaznik.IsCurrent("PHOENIX GROUP"))
            {
                PridejAkci(akce, bez_popisu, 428, "PIS;Sestavy modulu odměňování;Průběžná sestava:prohlížení");
            }
            if (Zakaznik.IsCurrent("AUTOMOTIV") || Zakaznik.IsCurrent("ELVOVIA") || Zakaznik.IsCurrent("PRINEZO_GROUP") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR")
               || Globals.RAActive("AUTENTIZACE_RFID"))
            {
                PridejAkci(akce, bez_popisu, 430, "Nastavení;Správa karet:editace");
            }
            // Employee evaluation exists only with the HodnoceniZamestnancu module. 281 also needs
            // evaluation parameter rozv_do_vzdelavani to be 1, and the tab rights need
            // syst_zal_prava to be 1.
            if (Zakaznik.HasModul(AppModul.HodnoceniZamestnancu))
            {
                PridejAkci(akce, bez_popisu, 93, "Zaměstnanec;Hodnocení:prohlížení");
                PridejAkci(akce, bez_popisu, 98, "PIS;Hodnocení;Hodnocení:prohlížení");
                PridejAkci(akce, bez_popisu, 101, "PIS;Hodnocení;Sestavy;Doporučené vzdělávání:prohlížení");
                PridejAkci(akce, bez_popisu, 102, "PIS;Hodnocení;Sestavy;Hodnocení kompetencí:prohlížení");
                PridejAkci(akce, bez_popisu, 103, "PIS;Hodnocení;Sestavy;Hodnocení slovní:prohlížení");
                PridejAkci(akce, bez_popisu, 105, "PIS;Hodnocení;Sestavy;Hodnocení cílů:prohlížení");
                PridejAkci(akce, bez_popisu, 106, "PIS;Hodnocení;Sestavy;Hodnocení vzdělávacích akcí:prohlížení");
                PridejAkci(akce, bez_popisu, 107, "PIS;Hodnocení;Sestavy;Osobní motivace:prohlížení");
                PridejAkci(akce, bez_popisu, 111, "PIS;Hodnocení;Sestavy;Celkové hodnocení:prohlížení");
                PridejAkci(akce, bez_popisu, 158, "PIS;Hodnocení;Sestavy;Přenos do mezd:prohlížení");
                if (ParamsH.Get("rozv_do_vzdelavani") == "1")
                {
                    PridejAkci(akce, bez_popisu, 281, "PIS;Hodnocení;Schválení vzdělávání:prohlížení");
                }
                PridejAkci(akce, bez_popisu, 289, "Pis;Hodnocení;Přenos do mezd:prohlížení");
                PridejAkci(akce, bez_popisu, 290, "Pis;Hodnocení;Přenos do mezd:editace");
                PridejAkci(akce, bez_popisu, 297, "Pis;Hodnocení;Sestavy;Přehled hodnocení:prohlížení");
                if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Zakaznik.IsCurrent("JALLEREX"))
                    PridejAkci(akce, bez_popisu, 309, "Pis;Hodnocení;Sestavy;Souhrn krácení odměn:prohlížení");
                if (Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR") || Zakaznik.IsCurrent("PELRONO"))
                {
                    PridejAkci(akce, bez_popisu, 324, "PIS;Hodnocení;Sestavy;Souhrn cílů:prohlížení");
                }
                // Tab rights in pairs: 431 to 438 under right 98's node and 439 to 445 under right
                // 93's node, one for each tab of the two evaluation pages.
                if (ParamsH.Get("syst_zal_prava") == "1")
                {
                    PridejAkci(akce, bez_popisu, 431, 98, "Hodnocení;Záložka Hodnocení kompetencí:prohlížení");
                    PridejAkci(akce, bez_popisu, 432, 98, "Hodnocení;Záložka Hodnocení cílů:prohlížení");
                    PridejAkci(akce, bez_popisu, 433, 98, "Hodnocení;Záložka Následné cíle:prohlížení");
                    PridejAkci(akce, bez_popisu, 434, 98, "Hodnocení;Záložka Hodnocení slovní:prohlížení");
                    PridejAkci(akce, bez_popisu, 435, 98, "Hodnocení;Záložka Osobní motivace:prohlížení");
                    PridejAkci(akce, bez_popisu, 436, 98, "Hodnocení;Záložka Hodnocení vzdělávacích akcí:prohlížení");
                    PridejAkci(akce, bez_popisu, 437, 98, "Hodnocení;Záložka Doporučené vzdělávání:prohlížení");
                    PridejAkci(akce, bez_popisu, 438, 98, "Hodnocení;Záložka Celkové hodnocení:prohlížení");
                    PridejAkci(akce, bez_popisu, 439, 93, "Hodnocení;Záložka Hodnocení kompetencí:prohlížení");
                    PridejAkci(akce, bez_popisu, 440, 93, "Hodnocení;Záložka Hodnocení cílů:prohlížení");
                    PridejAkci(akce, bez_popisu, 441, 93, "Hodnocení;Záložka Následné cíle:prohlížení");
                    PridejAkci(akce, bez_popisu, 442, 93, "Hodnocení;Záložka Hodnocení slovní:prohlížení");
                    PridejAkci(akce, bez_popisu, 443, 93, "Hodnocení;Záložka Osobní motivace:prohlížení");
                    PridejAkci(akce, bez_popisu, 444, 93, "Hodnocení;Záložka Doporučené vzdělávání:prohlížení");
                    PridejAkci(akce, bez_popisu, 445, 93, "Hodnocení;Záložka Celkové hodnocení:prohlížení");
                }

            }
            if (docModul)
            {
                if (Zakaznik.IsCurrent("J&T GROUP"))
                {
                    PridejAkci(akce, bez_popisu, 446, "Docházka;Tiskové výstupy;Průchody:prohlížení");
                }
            }
            if (Zakaznik.IsCurrent("KANCELAR_POSLANECKE_SNEMOVNY"))
            {
                PridejAkci(akce, bez_popisu, 447, 80, "Požadavky;Žádost o služební vozidlo:editace");
            }
            // With skrytMesic true, this set takes the place of the older aids actions skipped
            // above. It needs the Pomucky module or one of two named customers. Most labels here
            // have a single segment, so their place in the label comes entirely from the menu.
            if (skrytMesic)
            {
                if (Zakaznik.HasModul(AppModul.Pomucky) || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
                {
                    PridejAkci(akce, bez_popisu, 448, "Pracovní pomůcky;Správa pomůcek:editace");
                    PridejAkci(akce, bez_popisu, 453, "Výdej a vracení:editace");
                    PridejAkci(akce, bez_popisu, 468, 453, "Výdej a vracení;Výdej podle pracovního místa:editace");
                    PridejAkci(akce, bez_popisu, 459, "Inventura:editace");
                    PridejAkci(akce, bez_popisu, 460, "Nárok zaměstnanců:editace");
                    PridejAkci(akce, bez_popisu, 461, "Správa skladů:editace");
                    PridejAkci(akce, bez_popisu, 462, "Předpokládaný výdej:editace");
                    PridejAkci(akce, bez_popisu, 457, "Zaměstnanec;Pracovní pomůcky:prohlížení");
                    if (Zakaznik.IsCurrent("JALRITOR") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
                    {
                        PridejAkci(akce, bez_popisu, 463, "Amortizace:editace");
                    }
                }

            }
            if (Zakaznik.IsCurrent("JALRITOR"))
            {
                PridejAkci(akce, bez_popisu, 451, "PIS;Sestavy modulu odměňování;Souhrnná sestava:prohlížení");
            }
            if (docModul)
            {
                PridejAkci(akce, bez_popisu, 452, "Docházka;Tiskové výstupy;Rekapitulace po vykázaných střediscích:prohlížení");
            }
            // Medical appointment booking. The same condition guards three blocks, and cases 454
            // to 458 in AkceVisible repeat it.
            if (Globals.RAActive("REZ_SYSTEM_LP") || Zakaznik.IsCurrent("BLANKYT")
                || Zakaznik.IsCurrent("BRIVONIA_GROUP"))
            {
                PridejAkci(akce, bez_popisu, 454, "Zaměstnanec;Lékařská evidence;Rezervace lékařské prohlídky:prohlížení");
                PridejAkci(akce, bez_popisu, 498, "Zaměstnanec;Lékařská evidence;Rezervace lékařské prohlídky:editace");
            }
            if (Globals.RAActive("REZ_SYSTEM_LP") || Zakaznik.IsCurrent("BLANKYT")
                || Zakaznik.IsCurrent("BRIVONIA_GROUP"))
            {
                PridejAkci(akce, bez_popisu, 455, "Manažer;Lékařská evidence;Rezervační systém termínů:prohlížení");
                PridejAkci(akce, bez_popisu, 456, "Manažer;Lékařská evidence;Rezervační systém termínů:editace");
            }
            if (Globals.RAActive("REZ_SYSTEM_LP") || Zakaznik.IsCurrent("BLANKYT")
                || Zakaznik.IsCurrent("BRIVONIA_GROUP"))
            {
                PridejAkci(akce, bez_popisu, 458, "Manažer;Lékařská evidence;Rezervační systém sestava:prohlížení");
            }

            // Extended attendance reports for one named customer, the DOCHAZKA_D4 extension or
            // another named customer. 470 and 477 borrow right 469's node.
            if (Zakaznik.IsCurrent("ELTAVEL_GROUP") || Globals.RAActive("DOCHAZKA_D4")
                || Zakaznik.IsCurrent("ALRIDOR"))
            {
                PridejAkci(akce, bez_popisu, 464, "Docházka;Tiskové výstupy;Přehledový výkaz:prohlížení");
                PridejAkci(akce, bez_popisu, 465, "Docházka;Tiskové výstupy;Produktivita:prohlížení");
                PridejAkci(akce, bez_popisu, 564, "Docházka;Tiskové výstupy;Směny navíc:prohlížení");
                PridejAkci(akce, bez_popisu, 467, "Docházka;Tiskové výstupy;Stravenky:prohlížení");
                PridejAkci(akce, bez_popisu, 469, "Docházka;Tiskové výstupy;Dovolené salda, NV, přesčasy:prohlížení");
                PridejAkci(akce, bez_popisu, 470, 469, "Změny dat po zpracování docházky:prohlížení");
                PridejAkci(akce, bez_popisu, 472, "Docházka;Tiskové výstupy;Přehled přesčasů:prohlížení");
                PridejAkci(akce, bez_popisu, 500, "Docházka;Tiskové výstupy;Přehled HomeOffice:prohlížení");
                PridejAkci(akce, bez_popisu, 473, "Docházka;Tiskové výstupy;Editace dat-archiv:prohlížení");
                PridejAkci(akce, bez_popisu, 474, "Docházka;Tiskové výstupy;Editace mzdových složek:prohlížení");
                PridejAkci(akce, bez_popisu, 475, "Docházka;Tiskové výstupy;Hromadná dovolená:prohlížení");
                PridejAkci(akce, bez_popisu, 477, 469, "Přehled nepřítomností:prohlížení");
                PridejAkci(akce, bez_popisu, 566, "Docházka;Tiskové výstupy;Poznámky:prohlížení");
            }
            if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
            {
                PridejAkci(akce, bez_popisu, 505, "Docházka;Tiskové výstupy;Parkovací Místa:prohlížení");
            }
            if (docModul)
            {
                PridejAkci(akce, bez_popisu, 471, "Docházka;Tiskové výstupy;Přítomnost na pracovišti:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 499, "Zaměstnanec;Lékařská evidence;Plán lékařských prohlídek:editace");
            if (Zakaznik.IsCurrent("SCS_SW"))
            {
                PridejAkci(akce, bez_popisu, 510, "Manažer;Odměňování;Požadavky na Změnu v pracovně právním vztahu:prohlížení");
            }
            PridejAkci(akce, bez_popisu, 511, "Nastavení;Povolení zástupu:editace");
            if (Zakaznik.IsCurrent("PRINEZO_GROUP"))
            {
                PridejAkci(akce, bez_popisu, 512, "Zaměstnanec;Rozpad hodin na projekty:prohlížení");
                PridejAkci(akce, bez_popisu, 513, "Manažer;Schvalování rozpadu hodin na projekty:prohlížení");
            }
            if (Globals.RAActive("EPODANI_CSSZ_NEMPRI25"))
            {
                PridejAkci(akce, bez_popisu, 514, 80, "Požadavky;Žádost o DNP:editace");
            }
            if (Zakaznik.IsCurrent("ALRIDOR") || Zakaznik.IsCurrent("BLANKYT"))
            {
                // These ids come from the request classes. .Value throws InvalidOperationException
                // if a class leaves its id null, which would stop the whole catalog build.
                PridejAkci(akce, bez_popisu, new Pozadavekzavazek().IdPravaProhlizeni.Value, 80, "Požadavky;Závazky:prohlížení");
                PridejAkci(akce, bez_popisu, new Pozadavekzavazek().IdPravaEditace.Value, 80, "Požadavky;Závazky:editace");
            }
            // Extra typed requests: up to 10 document types and 5 commitment types, each adding
            // its rights under right 80's node through doplnExtraPozadavek.
            doplnExtraPozadavek(ref akce, 10, "dokument", bez_popisu);
            doplnExtraPozadavek(ref akce, 5, "zavazek", bez_popisu);
            // Aids requests exist only when Pozadavekpomucky.EnabledProZakaznika is true,
            // including their up to 5 extra types.
            if (Pozadavekpomucky.EnabledProZakaznika)
            {
                PridejAkci(akce, bez_popisu, 550, 80, "Požadavky;Pracovní pomůcky:prohlížení");
                PridejAkci(akce, bez_popisu, 551, 80, "Požadavky;Pracovní pomůcky:editace");
                doplnExtraPozadavek(ref akce, 5, "pomucky", bez_popisu);
            }
            PridejAkci(akce, bez_popisu, 546, 234, "Plán dovolené-generování;Pro všechny:prohlížení");
            if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
            {
                PridejAkci(akce, bez_popisu, 563, "Docházka; Tiskové výstupy; Plán dovolené a benefitních volen:prohlížení");
            }

            // Medical examination, onboarding, offboarding and long-term vehicle requests take
            // their right ids from their classes for every installation; the same .Value rule
            // applies.
            PridejAkci(akce, bez_popisu, new Pozadaveklekprohl().IdPravaProhlizeni.Value, 80, "Požadavky;Lékařské prohlídky:prohlížení");
            PridejAkci(akce, bez_popisu, new Pozadaveklekprohl().IdPravaEditace.Value, 80, "Požadavky;Lékařské prohlídky:editace");
            PridejAkci(akce, bez_popisu, new Pozadavekonboard().IdPravaProhlizeni.Value, 80, "Požadavky;Onboarding:prohlížení");
            PridejAkci(akce, bez_popisu, new Pozadavekonboard().IdPravaEditace.Value, 80, "Požadavky;Onboarding:editace");
            PridejAkci(akce, bez_popisu, new Pozadavekoffboard().IdPravaProhlizeni.Value, 80, "Požadavky;Offboarding:prohlížení");
            PridejAkci(akce, bez_popisu, new Pozadavekoffboard().IdPravaEditace.Value, 80, "Požadavky;Offboarding:editace");
            PridejAkci(akce, bez_popisu, new Pozadavekdlouzapvoz().IdPravaProhlizeni.Value, 80, "Požadavky;Dlouhodobé zap. vozidla:prohlížení");
            PridejAkci(akce, bez_popisu, new Pozadavekdlouzapvoz().IdPravaEditace.Value, 80, "Požadavky;Dlouhodobé zap. vozidla:editace");

            PridejAkci(akce, bez_popisu, 576, "Nastavení;Uživatelská nastavení agend:prohlížení");
            PridejAkci(akce, bez_popisu, 577, "Nastavení;Uživatelská nastavení agend:editace");
            if (Zakaznik.IsCurrent("MP_PELBEREX"))
            {
                PridejAkci(akce, bez_popisu, 578, "Docházka;Pohotovosti:prohlížení");
                PridejAkci(akce, bez_popisu, 579, "Docházka;Pohotovosti:editace");
            }
            
            // Rights for managing pending requests; the last registrations before the sort.
            PridejAkci(akce, bez_popisu, 580, "Nastavení;Správa nevyřízených požadavků:prohlížení");
            PridejAkci(akce, bez_popisu, 581, "Nastavení;Správa nevyřízených požadavků:editace");

            // Sorting by popis and copying with ToTable returns the rows in label order as a new
            // table. With bez_popisu every label is empty, so the order of the rows carries no
            // meaning.
            akce.DefaultView.Sort = "popis ASC";
            return akce.DefaultView.ToTable();
        }

        /// <summary>
        /// Povoluje konkrétní úkon?
        /// </summary>
        /// <param name="idPrava">ID práva</param>
        /// <param name="povolen">
        /// True - seznam všech možných práv bez ohledu na konfiguraci.
        /// False - seznam práv přístupný aktuálnímu zákazníkovi.
        /// </param>
        /// <returns>Povoluje/zakazuje přístup ke konkrétnímu úkonu.</returns>
        public static bool AkceVisible(int idPrava, bool povolen)
        {
            // Uses the OptimalizaceMenu setting through DisabledMenuItemHide as the hiding switch.
            return AkceVisible(idPrava, povolen, null);
        }

        /// <summary>
        /// Decides whether an action exists for the current installation. With povolen false and
        /// hiding on (optimalizuj_menu when given, otherwise DisabledMenuItemHide), every id is
        /// hidden. Otherwise a few ids follow rules based on module, customer, parameter or
        /// extension, and any id not listed in the switch is visible. PridejAkci always passes
        /// povolen true, so only the switch affects the catalog.
        /// </summary>
        public static bool AkceVisible(int idPrava, bool povolen, bool? optimalizuj_menu)
        {
            if (!povolen)
            {
                if (optimalizuj_menu ?? DisabledMenuItemHide)
                {
                    return false;
                }
            }

            switch (idPrava)
            {
                // The individual education plan (11), its overview (74) and plan editing (154)
                // share one rule: the Urad module, a test application or one named customer. Case
                // 155 drops the customer exception.
                case 11:
                    if (Zakaznik.HasModul(AppModul.Urad) || Globals.IsTestApp || Zakaznik.IsCurrent("ALVEVAN_EVBELIO"))
                    {
                        return true;
                    }

                    return false;
                // 13 is hidden for every installation, and so are 18 and 87 below. NabidkaAkci
                // still calls PridejAkci for 13 and 87, and those calls add nothing.
                case 13:
                    return false;
                // 14 and 29 are hidden for one named customer; NabidkaAkci tests the same customer
                // before registering them.
                case 14:
                    if (Zakaznik.IsCurrent("TALTANO"))
                    {
                        return false;
                    }
                    return true;
                case 16: // Měsíční sumace
                    return true;
                case 18:
                    return false;
                case 29:
                    if (Zakaznik.IsCurrent("TALTANO"))
                    {
                        return false;
                    }
                    return true;
                // Module rules for 48, 99, 104 and 114 repeat the module tests that NabidkaAkci
                // makes before registering them.
                case 48:
                    return Zakaznik.HasModul(AppModul.SocialniProgram);
                // 65 (user reports) exists only for two named customers.
                case 65:
                    if (Zakaznik.IsCurrent("MOR SLEZ KRAJ"))
                    {
                        return true;
                    }
                    if (Zakaznik.IsCurrent("QUALATRO_KRAJ"))
                    {
                        return true;
                    }
                    return false;
                case 74:
                    if (Zakaznik.HasModul(AppModul.Urad) || Globals.IsTestApp || Zakaznik.IsCurrent("ALVEVAN_EVBELIO"))
                    {
                        return true;
                    }
                    return false;
                case 77:
                    return true;
                case 78:
                    if (Zakaznik.IsCurrent("GTS"))
                    {
                        return true;
                    }
                    if (Zakaznik.IsCurrent("GTS CZECH"))
                    {
                        return true;
                    }
                    if (Zakaznik.IsCurrent("BLANKYT"))
                    {
                        return true;
                    }
                    if (Zakaznik.IsCurrent("TELREVIA"))
                    {
                        return true;
                    }
                    return true;
                // 79 is allowed for three named customers and hidden for the rest.
                case 79:
                    if (Zakaznik.IsCurrent("GTS"))
                    {
                        return true;
                    }
                    if (Zakaznik.IsCurrent("GTS CZECH"))
                    {
                        return true;
                    }
                    if (Zakaznik.IsCurrent("BLANKYT"))
                    {
                        return true;
                    }
                    return false;
                case 80:
                    return true;
                case 87:
                    return false;
                // 95 (sending an email) is allowed for two named customers and hidden for all
                // others.
                case 95:
                    if (Zakaznik.IsCurrent("GTS"))
                    {
                        return true;
                    }
                    if (Zakaznik.IsCurrent("GTS CZECH"))
                    {
                        return true;
                    }
                    return false;
                case 99:
                    return Zakaznik.HasModul(AppModul.SluzebniCesty);
                case 104:
                    return Zakaznik.HasModul(AppModul.SocialniProgram);
                // 109 exists for one named customer.
                case 109:
                    if (Zakaznik.IsCurrent("KRAJ_VYSOCINA"))
                    {
                        return true;
                    }
                    return false;
                case 112:
                    return true;
                case 113:
                    return true;
                case 114:
                    return Zakaznik.HasModul(AppModul.AdaptacniProces);
                // 153 exists for one named customer; NabidkaAkci also excludes another named
                // customer.
                case 153:
                    if (Zakaznik.IsCurrent("ALLATOR_GROUP"))
                    {
                        return true;
                    }
                    return false;
                case 154:
                    if (Zakaznik.HasModul(AppModul.Urad) || Globals.IsTestApp || Zakaznik.IsCurrent("ALVEVAN_EVBELIO"))
                    {
                        return true;
                    }
                    return false;
                case 155:
                    if (Zakaznik.HasModul(AppModul.Urad) || Globals.IsTestApp)
                    {
                        return true;
                    }
                    return false;
                // 162 and 163 exist only for one named customer.
                case 162:
                    if (Zakaznik.IsCurrent("TALTANO"))
                    {
                        return true;
                    }
                    return false;
                case 163:
                    if (Zakaznik.IsCurrent("TALTANO"))
                    {
                        return true;
                    }
                    return false;
                case 165:
                    if (Zakaznik.IsCurrent("KU ELNEDEX"))
                    {
                        return true;
                    }
                    return false;
                // The five personal-data subgroup rights: parameter PrávoNaSkupinyOU set to a, or
                // two named customers.
                case 166:
                case 167:
                case 168:
                case 169:
                case 170:
                    if (Parametry.ParametrCti("PrávoNaSkupinyOU") == "a" || Zakaznik.IsCurrent("TALTANO") || Zakaznik.IsCurrent("ALVEBEX"))
                    {
                        return true;
                    }
                    return false;
                case 205: // Evidence úrazu - prohlížení
                case 206: // Evidence úrazu - editace
                    return true;
                // 352 depends on the KATALOG_VZDELAVACICH_AKTIVIT extension, the same test
                // NabidkaAkci makes.
                case 352:
                    if (Globals.RAActive("KATALOG_VZDELAVACICH_AKTIVIT"))
                    {
                        return true;
                    }
                    return false;
                // Booking rights: the REZ_SYSTEM_LP extension or two named customers.
                case 454:
                case 455:
                case 456:
                case 458:
                    if (Globals.RAActive("REZ_SYSTEM_LP") || Zakaznik.IsCurrent("BLANKYT")
                        || Zakaznik.IsCurrent("BRIVONIA_GROUP"))
                    {
                        return true;
                    }
                    return false;
                // Any id without its own case is visible.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns true for every id, so this test in PristupPovolen never refuses anything on its
        /// own.
        /// </summary>
        public static bool PristupPodleZakaznika(int idPrava)
        {
            return true;
        }

        /// <summary>
        /// True as soon as one of the ids is allowed, and false for an empty list. The same astav
        /// variable is passed to every check, so after a true result it holds the stav of the
        /// granting row.
        /// </summary>
        public static bool PristupPovolen(List<int> idPrvs)
        {
            int astav = 0;
            foreach (var idPrav in idPrvs)
            {
                if (PristupPovolen(idPrav, ref astav))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Vrací, zda je povolen přístup k akci.
        /// V zásobníku musí existovat tabulka TDataTable
        /// se sloupci "role_id" a "akce".
        /// </summary>
        /// <param name="idPrava">
        /// ID Práva.
        /// </param>
        /// <param name="astav">
        /// Stav akce.
        /// 0 – nepovolen,
        /// 1 – povolen, OS_CISLO nemusí být rovné OSOB_CIS uživatele (jméno), kterému je toto oprávnění přiřazeno.
        /// 2 – povolen, OS_CISLO musí být rovné OSOB_CIS uživatele (jméno), kterému je toto oprávnění přiřazeno.
        /// </param>
        public static bool PristupPovolen(int idPrava, ref int astav)
        {
            // The grant table is read from the session under GlobalsKeySessions.PravaAkce. Without
            // it nothing is allowed, not even id 0, because this test comes first.
            TDataTable akcePovoleneUzivateli = (TDataTable)SessionInfo.GetVariable(GlobalsKeySessions.PravaAkce.Key);
            if (akcePovoleneUzivateli == null)
                return false;

            if (!PristupPodleZakaznika(idPrava))
                return false;

            // 0 means no right is needed.
            if (idPrava == 0)
                return true;

            // -1 is open to a superuser. For anyone else it falls through, skips the catalog test
            // (which covers positive ids only) and finds no grant rows, so the result is false.
            if (idPrava == -1 && Globals.SuperUser)
                return true;

            // A positive id missing from DostupneAkce is refused even when a role grants it, so
            // grants for actions not offered to this installation have no effect.
            if (idPrava > 0 && DostupneAkce.Contains(idPrava) == false)
                return false;

            bool results = false;
            // Rows are read in ascending stav, so a stav 1 row comes before a stav 2 row. Example:
            // rows with stav 2 and 1 give access through the stav 1 row, and astav becomes 1. Rows
            // with stav 0 and 2, while the employee being viewed is someone else, give no access,
            // and astav ends at 2. With no rows, astav keeps its incoming value.
            foreach (DataRow row in akcePovoleneUzivateli.Select("akce='" + idPrava.ToString() + @"'", "stav Asc"))
            {
                Convert.ToInt32(row["role_id"]);
                int stav = Convert.ToInt32(row["stav"]);
                astav = stav;

                // stav 1 grants access for any employee. stav 2 grants it only when
                // Globals.OsCislo equals Globals.OsCisloAktUser. Any other stav never grants.
                if (stav == 1)
                {
                    results = true;
                }
                else if (stav == 2 && Globals.OsCislo == Globals.OsCisloAktUser)
                {
                    results = true;
                }
                if (results)
                {
                    break;
                }
            }
            return results;
        }

        /// <summary>
        /// Vrací, zda je povolen přístup k akci.
        /// V zásobníku musí existovat tabulka TDataTable
        /// se sloupci "role_id" a "akce".
        /// </summary>
        /// <param name="idPrava">
        /// ID Práva.
        /// </param>
        public static bool PristupPovolen(int idPrava)
        {
            // astav starts at -1 and is thrown away; callers that need the stav use the overload
            // with ref.
            int astav = -1;
            return PristupPovolen(idPrava, ref astav);
        }

        /// <summary>
        /// Získá všechny role.
        /// </summary>
        /// <returns>Tabulka rolí.</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable GetAllRoles(bool addEmptyRow)
        {
            // Columns role_id and role1 are repeated as roleId and roleName with the same values,
            // so bindings can use either pair of names.
            DataTable results = new DataTable();
            results.Columns.Add("role_id", typeof(int));
            results.Columns.Add("role1", typeof(string));
            results.Columns.Add("roleId", typeof(int));
            results.Columns.Add("roleName", typeof(string));
            results.Columns.Add("zastup", typeof(bool));

            using (IDataReader reader = SqlPrikaz.ExecuteReader("select role_id, role1, zastup from prv_role_cisel order by role1", null))
            {
                while (reader.Read())
                {
                    DataRow row = results.Rows.Add();
                    row["role_id"] = GetNullOrData.GetInt32(reader, 0);
                    row["role1"] = GetNullOrData.GetString(reader, 1, string.Empty).Trim();
                    row["roleId"] = GetNullOrData.GetInt32(reader, 0);
                    row["roleName"] = GetNullOrData.GetString(reader, 1, string.Empty).Trim();
                    string zastup = GetNullOrData.GetString(reader, 2, string.Empty).Trim();
                    // zastup is true only for the stored text a; null or any other value reads as
                    // false.
                    row["zastup"] = zastup == "a";
                }
                reader.Close();
            }

            // The optional extra row is inserted at index 0, with every column null.
            if (addEmptyRow)
            {
                DataRow row = results.NewRow();
                results.Rows.InsertAt(row, 0);
            }

            return results;
        }

        /// <summary>
        /// Získá všechny role.
        /// </summary>
        /// <returns>Tabulka rolí.</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable GetAllRoles()
        {
            return GetAllRoles(false);
        }

        /// <summary>
        /// Adds a role to prv_role_cisel under a new id. A name that already exists raises
        /// NoticeException, and a null name raises ArgumentNullException. zastup is stored as a, or
        /// as null when false, matching what GetAllRoles reads back.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void CreateRole(string roleName, bool zastup)
        {
            string zastupString = null;
            if (zastup)
            {
                zastupString = "a";
            }

            if (roleName == null)
                throw new ArgumentNullException("roleName");

            if (SqlPrikaz.ExecuteScalarInt32("select count(*) from prv_role_cisel where role1 = " + SqlPrikaz.ValueToString(roleName), 0) > 0)
            {
                throw new NoticeException("Role " + roleName + " už existuje.");
            }

            // The new id is one above the current maximum, or 1 for an empty table because the
            // default 0 stands in for a null max. The id is then raised while prv_user_role still
            // has rows for it, so an id whose role was deleted but which still has user
            // assignments is not reused. Example: max 7 and rows for 8 in prv_user_role give 9,
            // provided 9 has none.
            int idRole = SqlPrikaz.ExecuteScalarInt32("select max(role_id) from prv_role_cisel", 0) + 1;

            int roleId = SqlPrikaz.ExecuteScalarInt32("select count(*) from prv_user_role where role_id = " + idRole.ToString(), 0);
            while (roleId > 0)
            {
                idRole++;
                roleId = SqlPrikaz.ExecuteScalarInt32("select count(*) from prv_user_role where role_id = " + idRole.ToString(), 0);
            }

            SqlPrikaz.ExecuteNonQuery("insert into prv_role_cisel (role_id, role1, zastup) values (" + idRole.ToString() + "," + SqlPrikaz.ValueToString(roleName) + "," + SqlPrikaz.ValueToString(zastupString) + ")", true, null);
        }

        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void CreateRole(string roleName)
        {
            CreateRole(roleName, false);
        }

        /// <summary>
        /// Renames a role and rewrites its zastup flag. The duplicate check runs only when the name
        /// changes, so saving a role under its own name is allowed. Rows are matched by the
        /// original name, and a null original matches the empty name.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdateRole(string roleName, string original_roleName, bool zastup)
        {
            string zastupString = null;
            if (zastup)
            {
                zastupString = "a";
            }

            if (roleName == null)
                throw new ArgumentNullException("roleName");

            if (original_roleName != roleName && SqlPrikaz.ExecuteScalarInt32("select count(*) from prv_role_cisel where role1 = " + SqlPrikaz.ValueToString(roleName), 0) > 0)
            {
                throw new NoticeException("Role " + roleName + " už existuje.");
            }

            SqlPrikaz.ExecuteNonQuery("update prv_role_cisel set role1 = " + SqlPrikaz.ValueToString(roleName) + ",zastup=" + SqlPrikaz.ValueToString(zastupString) + " where role1 = " + SqlPrikaz.ValueToString(original_roleName ?? string.Empty), true, null);
        }

        /// <summary>
        /// Deletes a role by its original name. An unknown name throws SecurityException from
        /// GetRoleId.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void DeleteRole(string roleName, string original_roleName)
        {
            // Current time in the DateTimeToString17 form, the same form AkceProRole uses for its
            // validity test.
            string cas = F_DateTime.DateTimeToString17(DateTime.Now);

            if (original_roleName == null)
                throw new ArgumentNullException("roleName");

            int idRole = GetRoleId(original_roleName);

            // Only assignments valid now block the delete. Expired or not yet started assignments
            // do not, and CreateRole later skips any id that still has prv_user_role rows.
            if (SqlPrikaz.ExecuteScalarInt32("select count(*) from prv_user_role where role_id = " + idRole.ToString() + " and dat_od<='" + cas + "' and (dat_do>='" + cas + "' or dat_do is null)", 0) > 0)
            {
                throw new NoticeException("Role " + original_roleName + " je přiřazená uživatelům. Nelze ji smazat.");
            }

            // This statement removes only the row in prv_role_cisel.
            SqlPrikaz.ExecuteNonQuery("delete from prv_role_cisel where role_id = " + idRole.ToString(), true, null);
        }

        /// <summary>
        /// Read from parameter PravaCitlivePoz on each access. NabidkaAkci uses it to decide
        /// whether the viewing rights for sensitive request types exist.
        /// </summary>
        public static bool PravaNaCitlivePozadavky
        {
            get
            {
                return Parametry.ParametrCti("PravaCitlivePoz") == "a";
            }
        }

        /// <summary>
        /// Returns the names of roles named in a work-position attribute of the employee behind
        /// username. For the logged-in user it also stores their ids, comma-separated, in the
        /// session variable RoleDlePPM. GetUserRoleNames appends the result to the provider roles
        /// outside the profiles branch.
        /// </summary>
        public static string[] GetRoleFromPPM(string username)
        {
            List<string> roleNames = new List<string>();

            string rolePPM = "";
            // With parameter Prava_vPopisech not starting with a, position roles are off:
            // RoleDlePPM is cleared for any username and the result is empty.
            if (!Parametry.ParametrCti("Prava_vPopisech").StartsWith("a"))
            {
                SessionInfo.SetVariable("RoleDlePPM", "");
                return roleNames.ToArray();
            }

            BraneVio.WriteLine("GetRoleFromPPM roleNames", "PravaAkce", "start");

            List<StrOsCisloPodnik> osCisloPodnik = new List<StrOsCisloPodnik>();
            decimal osCislo = SpravaUziv.OsCisloUzivatele(username, ref osCisloPodnik);
            // A number of 0 or less means no employee for the login. No roles are read, but
            // RoleDlePPM is still written for the logged-in user, as an empty string.
            if (osCislo > 0)
            {
                // Attribute 112 of all the employee's work positions, valid today, is read, and
                // each value that parses as an int is treated as a role id.
                List<int> pmIDs = PracMista.ZamPM(osCislo).ToList();
                List<Int16> atrIDs = new List<short>();
                atrIDs.Add(112);
                PracMistAtrib atributyPracMist = new PracMistAtrib(pmIDs, atrIDs, null, DateTime.Today, null, false);
                foreach (StrPracmistoVlastnost strVlastnost in atributyPracMist.AtributyList)
                {
                    int ii;
                    // Values that are not integers, or whose id has no role name, are skipped.
                    // Example: values 4, x and 9, where 9 has no row, give the name of role 4
                    // only, and RoleDlePPM becomes 4.
                    if(int.TryParse(strVlastnost.Hodnota, out ii))
                    {
                        var role = GetRoleName(ii);
                        if (!string.IsNullOrWhiteSpace(role))
                        {
                            if (rolePPM.Length > 0)
                                rolePPM += ",";
                            rolePPM += ii.ToString();
                            roleNames.Add(role);
                            BraneVio.WriteLine("GetRoleFromPPM roleNames", "PravaAkce", ii.ToString() + "=" + role);
                        }
                    }
                }
            }

            // The session copy is kept only for the logged-in user, so resolving another user's
            // roles does not overwrite it.
            if (Globals.User == username)
            {
                SessionInfo.SetVariable("RoleDlePPM", rolePPM);
            }

            BraneVio.WriteLine("GetRoleFromPPM roleNames", "PravaAkce", "end");

            return roleNames.ToArray();
        }

        /// <summary>
        /// True when any of the listed e-filing extensions is active; NabidkaAkci uses it for right
        /// 393.
        /// </summary>
        public static bool EpodaniPristup()
        {
            return Globals.RAActive("EPODANI") || Globals.RAActive("EPODANI_CSSZ") || Globals.RAActive("EPODANI_CSSZ_NEMPRI") || Globals.RAActive("EPODANI_CSSZ_POSTP") || Globals.RAActive("EPODANI_CSSZ_ONZ") || Globals.RAActive("EPODANI_CSSZ_RELDP") || Globals.RAActive("EPODANI_CSSZ_PVPOJ") || Globals.RAActive("VPDPP") || Globals.RAActive("EPODANI_CSSZ_NEMPRI25");
        }

        /// <summary>
        /// True when e_param has a row pomucky_servis1 with the value a. It runs one query per
        /// call.
        /// </summary>
        public static bool InventuraPristup()
        {
            return SqlPrikaz.ExecuteScalarInt32("select count(*) from e_param where polozka='pomucky_servis1' and hodnota='a'", 0) > 0;
        }

        /// <summary>
        /// Adds request rights for the extra slots of one request kind: dokument, zavazek or
        /// pomucky. For each slot from 1 to pocet that ExtraTypy reports enabled, GetPopisekPrava
        /// returns a caption and the view and edit right ids for the key made of kind and slot
        /// number, such as dokument3. Any other kind adds nothing.
        /// </summary>
        private static void doplnExtraPozadavek(ref DataTable akce, int pocet, string typ, bool bez_popisu)
        {
            int? prava_ex_prohl = null;
            int? prava_ex_edit = null;
            string nazev = string.Empty;
            for (int i = 1; i <= pocet; i++)
            {
                if ((typ == "dokument" && Pozadavekdokument.ExtraTypy(i)) || (typ == "zavazek" && Pozadavekzavazek.ExtraTypy(i)) || (typ == "pomucky" && Pozadavekpomucky.ExtraTypy(i)))
                {
                    (nazev, prava_ex_prohl, prava_ex_edit) = PozadavekZpracovaniAbstract.GetPopisekPrava(typ + i.ToString(), true);
                    // A slot with an empty caption adds nothing, and a null id skips just that one
                    // right.
                    if (!string.IsNullOrEmpty(nazev))
                    {
                        if (prava_ex_edit != null)
                        {
                            // For each slot the edit right is added before the view right, both
                            // under right 80's node with Požadavky as the first segment.
                            PridejAkci(akce, bez_popisu, prava_ex_edit.Value, 80, "Požadavky;" + nazev + ":editace");
                        }
                        if (prava_ex_prohl != null)
                        {
                            PridejAkci(akce, bez_popisu, prava_ex_prohl.Value, 80, "Požadavky;" + nazev + ":prohlížení");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rights checked by name; the values are the action ids registered above.
        /// </summary>
        public enum TypAkce
        {
            /// <summary>"Nastavení;Povolení zástupu:editace": substitutions of any employee.</summary>
            UmoznitZastupAZmenaClovekaZdroje = 511,
        }
    }
}
