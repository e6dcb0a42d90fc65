using System.Web.UI;
using Telerik.Web.UI;

namespace AlriDor.WebControls
{
    /// <summary>
    /// Static helpers that either use a RadWindowManager with ID RadWindowManager1 on the master
    /// page or register a startup script.
    /// </summary>
    public class MessageBox
    {
        /// <summary>
        /// Zobrazi hlaseni ve formatu: alert('Zmizet hlaseni pro validatory celého formuláře TMultiView')
        /// </summary>
        public static void Show(Control ctrl, string message)
        {
            // JavaScriptStringEncode escapes quotes and line breaks so the message stays inside
            // the single-quoted literal. The fixed key and type mean only the first call in a
            // request is registered.
            ScriptManager.RegisterStartupScript(ctrl, typeof(Page), "MessageBox", "alert('" + System.Web.HttpUtility.JavaScriptStringEncode(message) + "');", true);
        }

        /// <summary>
        /// Zobrazi hlaseni pomoci javascript funkce jAlert pomocí metody FromHtml z BaseMasterPage.js
        /// (pokud jquery alerty nejsou v js načteny, pak se nic nezobrazí)
        /// 
        /// Telerik dodatek viz: http://www.aspsnippets.com/Articles/MessageBox-in-ASPNet-for-Telerik-RadWindow-RadWindowManager-Radwindow-or-toolbox-that-replaces-Alert-MessageBox.aspx 
        /// </summary>
        public static void Alert(Page page, string message)
        {
            // The page must have a master page; Master is dereferenced without a check.
            RadWindowManager m = page.Master.FindControl("RadWindowManager1") as RadWindowManager;
            if (m != null)
            {
                // The dialog is 330 by 100 pixels, with no title and no callback.
                m.RadAlert(message, 330, 100, "", "");
            }
            else
            {
                // A null message is shown as the text "null", but only on the jAlert path.
                if (message == null) message = "null";
                string script = string.Format("jAlert('{0}');", System.Web.HttpUtility.JavaScriptStringEncode(message));
                // Both Alert overloads share the key "jAlert", so at most one jAlert script is
                // registered per request.
                ScriptManager.RegisterStartupScript(page, typeof(Page), "jAlert", script, true);
            }
        }

        /// <summary>
        /// Zobrazi hlaseni pomoci javascript funkce jAlert pomocí metody FromHtml z BaseMasterPage.js
        /// (pokud jquery alerty nejsou v js načteny, pak se nic nezobrazí)
        /// 
        /// Telerik dodatek viz: http://www.aspsnippets.com/Articles/MessageBox-in-ASPNet-for-Telerik-RadWindow-RadWindowManager-Radwindow-or-toolbox-that-replaces-Alert-MessageBox.aspx 
        /// </summary>
        public static void Alert(Page page, string message, string title)
        {
            Alert(page, message, title, "");
        }

        /// <summary>
        /// Zobrazi hlaseni pomoci javascript funkce jAlert pomocí metody FromHtml z BaseMasterPage.js
        /// (pokud jquery alerty nejsou v js načteny, pak se nic nezobrazí)
        /// 
        /// Na conto OK se spusti javascript funkce callBackFnName
        /// 
        /// Telerik dodatek viz: http://www.aspsnippets.com/Articles/MessageBox-in-ASPNet-for-Telerik-RadWindow-RadWindowManager-Radwindow-or-toolbox-that-replaces-Alert-MessageBox.aspx 
        /// </summary>
        public static void Alert(Page page, string message, string title, string callBackFnName)
        {
            RadWindowManager m = page.Master.FindControl("RadWindowManager1") as RadWindowManager;
            if (m != null)
            {
                m.RadAlert(message, 330, 100, title, callBackFnName);
            }
            else
            {
                if (message == null) message = "null";
                string script = string.Format("jAlert('{0}','{1}');", System.Web.HttpUtility.JavaScriptStringEncode(message), System.Web.HttpUtility.JavaScriptStringEncode(title));
                ScriptManager.RegisterStartupScript(page, typeof(Page), "jAlert", script, true);
            }
        }

        /// <summary>
        /// The same as Alert(page, message, title, callBackFnName) in a dialog of the given size (330 by 100 where null).
        /// </summary>
        public static void Alert(Page page, string message, string title, int? width, int? height, string callBackFnName = "")
        {
            RadWindowManager m = page.Master.FindControl("RadWindowManager1") as RadWindowManager;
            if (m != null)
            {
                m.RadAlert(message, width ?? 330, height ?? 100, title, callBackFnName);
            }
            else
            {
                Alert(page, message, title, callBackFnName);
            }
        }

        /// <summary>
        /// Zobrazi potvrzovaci dialog pomoci RadWindowManager (pokud neni na master strance, pak se nic nezobrazí)
        /// 
        /// Na conto OK se spusti javascript funkce callBackFnName
        /// 
        /// Telerik dodatek viz: http://www.aspsnippets.com/Articles/MessageBox-in-ASPNet-for-Telerik-RadWindow-RadWindowManager-Radwindow-or-toolbox-that-replaces-Alert-MessageBox.aspx 
        /// </summary>
        public static void Confirm(Page page, string message, string title, string callBackFnName)
        {
            // Without the manager nothing is shown, and there is no script fallback.
            RadWindowManager m = page.Master.FindControl("RadWindowManager1") as RadWindowManager;
            if (m != null)
            {
                m.RadConfirm(message, callBackFnName, null, null, null, title);
            }
        }

        /// <summary>
        /// The same as Confirm(page, message, title, callBackFnName) in a dialog of the given size.
        /// </summary>
        public static void Confirm(Page page, string message, string title, int? width, int? height, string callBackFnName)
        {
            RadWindowManager m = page.Master.FindControl("RadWindowManager1") as RadWindowManager;
            if (m != null)
            {
                m.RadConfirm(message, callBackFnName, width, height, null, title);
            }
        }

        /// <summary>
        /// Alert box se zavola jen v pripade, ze IsValid z aktualni stránky je true - take ponechavam prepis do funkce NotifikaceInfo s false (vychozi)
        /// Pokud chci vždy zobrazit hlášku při  testValidity - zavolám NotifikaceInfo
        /// </summary>
        public static void Notifikace(string message, bool testValidity = false)
        {
            // Works only while the current request's handler is a Page. Otherwise nothing happens.
            Page p = System.Web.HttpContext.Current.Handler as Page;
            if (p != null)
            {
                if (testValidity)
                {
                    // Validate runs all validators again before IsValid is read.
                    p.Validate();
                    if (!p.IsValid) return;
                }
                string script = "KSMaster.NotifikaceInfo('" + System.Web.HttpUtility.JavaScriptStringEncode(message) + "');";
                // The key is fixed per page type, so only the first notification in a request is
                // registered.
                ScriptManager.RegisterStartupScript(p, p.GetType(), "notif_zobrazeni", script, true);
            }
        }



        /// <summary>
        /// Zobrazi notifikaci pomoci javascript funkce KSMaster.NotifikaceInfo pomocí metody FromHtml z BaseMasterPage.js
        /// (pokud jquery plugin alert není v js načteny, pak se nic nezobrazí)
        /// </summary>
        public static void NotifikaceInfo(string message)
        {
            Notifikace(message);
        }

        /// <summary>
        /// Zobrazi notifikaci pomoci javascript funkce KSMaster.NotifikaceInfo pomocí metody FromHtml z BaseMasterPage.js
        /// (pokud jquery plugin alert není v js načteny, pak se nic nezobrazí)
        /// 
        /// Alert box se zavola jen v pripade, ze IsValid z aktualni stránky je true
        /// </summary>
        public static void NotifikaceInfoUlozeni()
        {
            // Shown only when the page passes validation.
            Notifikace(WebControlHelper.ZmenaTextu("[%Data byla uložena%]"), true);
        }

        /// <summary>
        /// Zobrazi notifikaci pomoci javascript funkce KSMaster.NotifikaceInfo pomocí metody FromHtml z BaseMasterPage.js
        /// (pokud jquery plugin alert není v js načteny, pak se nic nezobrazí)
        /// 
        /// Alert box se zavola jen v pripade, ze IsValid z aktualni stránky je true
        /// </summary>
        public static void NotifikaceInfoMazani()
        {
            Notifikace(WebControlHelper.ZmenaTextu("[%Data byla smazána%]"), true);
        }




    }
}
