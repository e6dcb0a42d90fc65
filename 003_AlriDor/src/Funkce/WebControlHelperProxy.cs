/*
 * Calls helpers in the WebControls assembly without a compile-time reference. Each public method
 * resolves the target method by name and exact parameter types, then invokes it with its arguments
 * packed into an object array. No state is kept between calls. When a lookup finds no method, mi
 * is null and the Invoke call throws NullReferenceException. Exceptions thrown inside a target
 * arrive wrapped in TargetInvocationException.
 */
using System;

using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace AlriDor.Funkce
{
   /// <summary>
   /// Forwards calls by reflection to AlriDor.WebControls.WebControlHelper in the WebControls
   /// assembly, loaded by name at run time; each call creates a fresh instance.
   /// </summary>
   public class WebControlHelperProxy
   {
      /// <summary>
      /// The callback type passed through ProjdiControls. Its lookup asks for a parameter of this
      /// very type from this assembly, so the target must declare it too.
      /// </summary>
      public delegate void ControlManipulationDelegate(Control control, object param);

      private static object WC_MessageBox_service
      {
         get
         {
            return Activator.CreateInstance(Assembly.Load("WebControls").GetType("AlriDor.WebControls.MessageBox"));
         }
      }

      /// <summary>
      /// Every read runs Assembly.Load and creates a new instance. If the type name is not found,
      /// GetType returns null and CreateInstance throws ArgumentNullException.
      /// </summary>
      private static object WCH_service
      {
         get
         {
            return Activator.CreateInstance(Assembly.Load("WebControls").GetType("AlriDor.WebControls.WebControlHelper"));
         }
      }

      public static Control FindControl(Control ctrl, string id)
      {
         // Each false marks a parameter as passed by value; the modifier's length matches the
         // parameter count of the requested signature.
         ParameterModifier par_mod_1 = new ParameterModifier(2);
         par_mod_1[0] = false;
         par_mod_1[1] = false;
         ParameterModifier[] par_mod_top_lvl = new ParameterModifier[] { par_mod_1 };

         object o = WCH_service;
         MethodInfo mi = o.GetType().GetMethod("FindControl", new Type[] { typeof(Control), typeof(string) }, par_mod_top_lvl);

         object[] prms = new object[] { ctrl, id };
         return (Control)mi.Invoke(o, prms);
      }

      /// <summary>
      /// Each ZmenaTextu overload looks up the target by its own exact type array, so the target
      /// must declare the same parameter types in the same order.
      /// </summary>
      public static string ZmenaTextu(string text)
      {
         ParameterModifier par_mod_1 = new ParameterModifier(1);
         par_mod_1[0] = false;
         ParameterModifier[] par_mod_top_lvl = new ParameterModifier[] { par_mod_1 };

         object[] prms = new object[] { text };
         object o = WCH_service;
         MethodInfo mi = o.GetType().GetMethod("ZmenaTextu", new Type[] { typeof(string) }, par_mod_top_lvl);
         return (string)mi.Invoke(o, prms);
      }

      public static void ZmenaTextu(Control ctrl)
      {
         ParameterModifier par_mod_1 = new ParameterModifier(1);
         par_mod_1[0] = false;
         ParameterModifier[] par_mod_top_lvl = new ParameterModifier[] { par_mod_1 };

         object[] prms = new object[] { ctrl };
         object o = WCH_service;
         MethodInfo mi = o.GetType().GetMethod("ZmenaTextu", new Type[] { typeof(Control) }, par_mod_top_lvl);
         mi.Invoke(o, prms);
      }

      public static void ZmenaTextu(Control ctrl, object param)
      {
         ParameterModifier par_mod_1 = new ParameterModifier(2);
         par_mod_1[0] = false;
         par_mod_1[1] = false;
         ParameterModifier[] par_mod_top_lvl = new ParameterModifier[] { par_mod_1 };

         object[] prms = new object[] { ctrl, param };
         object o = WCH_service;
         MethodInfo mi = o.GetType().GetMethod("ZmenaTextu", new Type[] { typeof(Control), typeof(object) }, par_mod_top_lvl);
         mi.Invoke(o, prms);
      }

      /// <summary>
      /// The lookup asks for object, object, Page, so a target whose first parameter is typed more
      /// narrowly would not be found.
      /// </summary>
      public static void ZmenaTextu(object object1, object param, Page page)
      {
         ParameterModifier par_mod_1 = new ParameterModifier(3);
         par_mod_1[0] = false;
         par_mod_1[1] = false;
         par_mod_1[2] = false;
         ParameterModifier[] par_mod_top_lvl = new ParameterModifier[] { par_mod_1 };

         object[] prms = new object[] { object1, param, page };
         object o = WCH_service;
         MethodInfo mi = o.GetType().GetMethod("ZmenaTextu", new Type[] { typeof(object), typeof(object), typeof(Page) }, par_mod_top_lvl);

         mi.Invoke(o, prms);
      }

      public static string ZmenaTextu(Page page, string text)
      {
         ParameterModifier par_mod_1 = new ParameterModifier(2);
         par_mod_1[0] = false;
         par_mod_1[1] = false;
         ParameterModifier[] par_mod_top_lvl = new ParameterModifier[] { par_mod_1 };

         object[] prms = new object[] { page, text };
         object o = WCH_service;
         MethodInfo mi = o.GetType().GetMethod("ZmenaTextu", new Type[] { typeof(Page), typeof(string) }, par_mod_top_lvl);
         return (string)mi.Invoke(o, prms);
      }

      public static string ZmenaTextu(string text, string parametr1)
      {
         ParameterModifier par_mod_1 = new ParameterModifier(2);
         par_mod_1[0] = false;
         par_mod_1[1] = false;
         ParameterModifier[] par_mod_top_lvl = new ParameterModifier[] { par_mod_1 };

         object[] prms = new object[] { text, parametr1 };
         object o = WCH_service;
         MethodInfo mi = o.GetType().GetMethod("ZmenaTextu", new Type[] { typeof(string), typeof(string) }, par_mod_top_lvl);
         return (string)mi.Invoke(o, prms);
      }

      /// <summary>
      /// The argument and result pass through as plain object; the caller casts the returned clone.
      /// </summary>
      public static object CloneControls(object o)
      {
         ParameterModifier par_mod_1 = new ParameterModifier(1);
         par_mod_1[0] = false;
         ParameterModifier[] par_mod_top_lvl = new ParameterModifier[] { par_mod_1 };

         object[] prms = new object[] { o };
         object oSer = WCH_service;
         MethodInfo mi = oSer.GetType().GetMethod("CloneControls", new Type[] { typeof(object) }, par_mod_top_lvl);
         return mi.Invoke(oSer, prms);
      }

      /// <summary>
      /// constructorParameters travels as a single object[] argument. The lookup asks for a first
      /// parameter typed object, not Page, and the result is cast to UserControl.
      /// </summary>
      public static UserControl LoadControl(Page page, string UserControlPath, params object[] constructorParameters)
      {
         ParameterModifier par_mod_1 = new ParameterModifier(3);
         par_mod_1[0] = false;
         par_mod_1[1] = false;
         par_mod_1[2] = false;
         ParameterModifier[] par_mod_top_lvl = new ParameterModifier[] { par_mod_1 };

         object[] prms = new object[] { page, UserControlPath, constructorParameters };
         object o = WCH_service;
         MethodInfo mi = o.GetType().GetMethod("LoadControl", new Type[] { typeof(object), typeof(string), typeof(object[]) }, par_mod_top_lvl);
         return (UserControl)mi.Invoke(o, prms);
      }

      /// <summary>
      /// The delegate instance is passed to the target as is.
      /// </summary>
      public static void ProjdiControls(Control ctrl, object param, WebControlHelperProxy.ControlManipulationDelegate del)
      {
         ParameterModifier par_mod_1 = new ParameterModifier(3);
         par_mod_1[0] = false;
         par_mod_1[1] = false;
         par_mod_1[2] = false;
         ParameterModifier[] par_mod_top_lvl = new ParameterModifier[] { par_mod_1 };

         object[] prms = new object[] { ctrl, param, del };
         object o = WCH_service;
         MethodInfo mi = o.GetType().GetMethod("ProjdiControls", new Type[] { typeof(Control), typeof(object), typeof(WebControlHelperProxy.ControlManipulationDelegate) }, par_mod_top_lvl);
         mi.Invoke(o, prms);
      }

      /// <summary>
      /// Forwards the control and parameter with no result.
      /// </summary>
      public static void SaveUserSettingOnPage(Control ctrl, object param)
      {
         ParameterModifier par_mod_1 = new ParameterModifier(2);
         par_mod_1[0] = false;
         par_mod_1[1] = false;
         ParameterModifier[] par_mod_top_lvl = new ParameterModifier[] { par_mod_1 };

         object[] prms = new object[] { ctrl, param };
         object o = WCH_service;
         MethodInfo mi = o.GetType().GetMethod("SaveUserSettingOnPage", new Type[] { typeof(Control), typeof(object) }, par_mod_top_lvl);
         mi.Invoke(o, prms);
      }

      /// <summary>
      /// Acts only during an HTTP request whose handler is a Page; otherwise it returns without
      /// showing anything.
      /// </summary>
      public static void Alert(string message, string title)
      {
         if (HttpContext.Current != null)
         {
            Page page = HttpContext.Current.Handler as Page;
            if (page != null)
            {
               Type type = Assembly.Load("WebControls").GetType("AlriDor.WebControls.MessageBox");

               // je nutne vrtat diru do webCntroles ...
               object o = Activator.CreateInstance(type);

               // Alert is invoked as a public static member, so the created instance passed as
               // target is ignored.
               type.InvokeMember("Alert", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public, null, o, new object[] { page, message, title });
            }
         }
      }
   }

}
