/*
 * Queues calls to a client-side info panel on a page as ScriptManager startup scripts. It also
 * stores a message and its type in session state under "InfoPanelMess". InfoPanelStruct pairs the
 * text with its type.
 */
namespace AlriDor.Obecne
{
    [AuthorAttribute("XY", "2016-04-11")]
    
    public class InfoPanel
    {
        public static void ShowInfoPanel(System.Web.UI.Page page, InfoPanelStruct mess)
        {
            // The text is JavaScript-string-encoded so quotes and line breaks in it stay inside
            // the single-quoted literal. A second call with the same "showmess" key and page type
            // adds no second script.
            System.Web.UI.ScriptManager.RegisterStartupScript(page, page.GetType(), "showmess", "showInfoPanel('" + System.Web.HttpUtility.JavaScriptStringEncode(mess.Message) + "', '" + mess.Typ.ToString() + "');", true);

        }

        public static void HideInfoPanel(System.Web.UI.Page page)
        {
            System.Web.UI.ScriptManager.RegisterStartupScript(page, page.GetType(), "hidemess", "hideInfoPanel();", true);
        }

        public static void SetMessage(string message, InfoPanelTyp typ)
        {
            InfoPanelStruct mess = new InfoPanelStruct();
            mess.Message = message;
            mess.Typ = typ;
            SessionInfo.SetVariable("InfoPanelMess", mess);
        }
    }

    public class InfoPanelStruct
    {
        public string Message;
        public InfoPanelTyp Typ;
    }
}
