using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using AlriDor.Exceptions;

namespace AlriDor.Extensions
{
    /// <summary>
    /// A static class for adding extensions to the Control class. Useful for streamlining controls collection access using recursion
    /// </summary>
    public static class ControlExtensions
    {
        /// <summary>
        /// Searches the right parent for a Control.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="par"></param>
        /// <returns></returns>
        public static T FindParentControl<T>(this Control par)
        {

            // The search starts at the parent, so the control itself is never returned even when
            // it is a T.
            if (par.Parent == null)
                return default(T);
            else
            {
                if (par.Parent is T)
                    return (T)(object)par.Parent;
                else
                    return par.Parent.FindParentControl<T>();
            }
        }

        /// <summary>
        /// Finds the first child control of type-T control, whose ID is matching the provided ID.
        /// </summary>
        /// <typeparam name="T">The type of control to find</typeparam>
        /// <param name="control">The control to search in</param>
        /// <param name="ID">The ID of the control to find</param>
        /// <returns>Returns the found control of type T with matching ID or null if not found</returns>
        public static T FindControlRecursive<T>(this Control control, string ID)
        {
            // Depth-first in child order: a child that matches returns before its own descendants
            // and its later siblings are searched.
            foreach (Control child in control.Controls)
            {

                // ID comparison is ordinal and case-sensitive, and a null ID matches only a null
                // ID.
                if (child is T && child.ID == ID)
                {
                    return (T)(object)child;
                }

                // For a value-type T, default(T) is not null, so the check at the next line would
                // stop the search at the first subtree.
                object control2 = child.FindControlRecursive<T>(ID);
                if (control2 != null)
                {
                    return (T)control2;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Finds all child controls of the provided type-T control type.
        /// </summary>
        /// <typeparam name="T">The type of control to find</typeparam>
        /// <param name="control">The control to search in</param>
        /// <returns>Returns the found list of controls of type T or an empty list, if non were found.</returns>
        public static List<T> FindControlRecursive<T>(this Control control)
        {
            // The list is in pre-order: each match comes before the matches nested inside it.
            List<T> list = new List<T>();

            foreach (Control child in control.Controls)
            {

                if (child is T)
                {
                    list.Add((T) (object) child);
                }

                list.AddRange(child.FindControlRecursive<T>());
            }

            return list;
        }
        
        /// <summary>
        /// Tries to return a parent control of type-t and casts it.
        /// </summary>
        /// <typeparam name="T">The type of the parent control to return</typeparam>
        /// <param name="control">The control to search parents in</param>
        /// <returns>Returns the parent control of type T or the default value of T type</returns>
        public static T GetParentControl<T>(this Control control)
        {
            if (control != null)
            {
                // Starts from the control's parent, so the control itself is not tested. A null
                // control gives default(T).
                for (Control curParentControl = control; curParentControl.Parent != null; curParentControl = curParentControl.Parent)
                {
                    if (curParentControl.Parent is T)
                        return (T)(object)curParentControl.Parent;
                }
            }
            return default(T);
        }

        public static List<Control> ControlsToList(this Control control)
        {
            List<Control> list = new List<Control>();

            // The children are copied into a list first, so the loop walks over a snapshot of the
            // collection.
            foreach (Control child in control.Controls.Cast<object>().ToList<object>().Cast<Control>())
            {
                list.Add(child);
                list.AddRange(child.ControlsToList());
            }

            return list;
        }

        public static void RemoveControlsOfType<T>(this Control parent) where T: Control
        {
            // Goes backwards so RemoveAt does not shift controls that are still to be visited. The
            // children of a removed control are not searched.
            for (int i = parent.Controls.Count - 1; i >= 0; i--)
            {
                Control control = parent.Controls[i];

                if (control is T)
                {
                    parent.Controls.RemoveAt(i);
                }
                else if (control.HasControls())
                {
                    control.RemoveControlsOfType<T>();
                }
            }

        }

        /// <summary>
        /// Získání relativní cesty ke control
        /// </summary>
        /// <param name="control"></param>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        public static string GetClientRelativePath(this Control control, string relativePath)
        {
            // HttpContext.Current itself being null throws NullReferenceException here, before the
            // NoticeException branch.
            if (HttpContext.Current.Request != null)
            {
                //Počet vrstev
                int layerCount = (HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath.Split('/').Length) - 2;

                // Counts the folders below the app root. Example: "~/a/b/page.aspx" splits into 4
                // parts, so 2 layers and "../../". A page at the root gives "./".
                string layers = layerCount == 0 ? "./" : "";

                //Doplnění vrstev do cesty
                for (int i = 0; i < layerCount; i++)
                {
                    layers += "../";
                }

                // Every "~/" in the string is replaced, not just a leading one.
                relativePath = relativePath.Replace("~/", layers); //teď tady máme cestu do E-Reportu
            }
            else
            {
                throw new NoticeException("HttpContext.Current.Request je null. Není možné vytvořit relativní cestu.");
            }

            return relativePath;
        }

        public static string GetClientRelativePathToRoot(this Control control)
        {
            if (HttpContext.Current.Request != null)
            {
                //Počet vrstev
                int layerCount = (HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath.Split('/').Length) - 2;

                string layers = layerCount == 0 ? "./" : "";

                //Doplnění vrstev do cesty
                for (int i = 0; i < layerCount; i++)
                {
                    layers += "../";
                }

                // Drops the trailing slash. Example: "../../" becomes "../.." and "./" becomes
                // ".".
                return layers.Substring(0, layers.Length - 1); //teď tady máme cestu do E-Reportu
            }
            else
            {
                throw new NoticeException("HttpContext.Current.Request je null. Není možné vytvořit relativní cestu.");
            }

            
        }

        /// <summary>Relativní cesta vůči control (GetClientRelativePath).</summary>
        public static string GetClientRelativePath(this string relativePath, Control control)
        {
            return control.GetClientRelativePath(relativePath);
        }
    }
}
