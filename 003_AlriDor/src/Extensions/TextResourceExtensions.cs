/*
 * Passes string-extension calls through to ReadGlobalResource.ZmenaTextu, so application texts can
 * be translated as text.ZmenaTextu() or text.ZmenaTextu(args).
 */
using AlriDor.Obecne;

namespace AlriDor.Extensions
{
    /// <summary>
    /// Překlad textů aplikace ("[%...%]") ve tvaru rozšíření (ReadGlobalResource.ZmenaTextu).
    /// </summary>
    public static class TextResourceExtensions
    {
        public static string ZmenaTextu(this string text)
        {
            return ReadGlobalResource.ZmenaTextu(text);
        }

        public static string ZmenaTextu(this string text, params object[] args)
        {
            return ReadGlobalResource.ZmenaTextu(text, args);
        }
    }
}
