/*
 * Checks that a web installation matches the configuration and files the code expects, and reports
 * the first group of problems as an HTML message. Check loads web.config from the given folder as
 * XML and tests it in stages: the runtime binding redirects, then the authorization rule, then the
 * target framework, then the running application's appSettings, and finally the native pdfium.dll
 * under Pdfium\x64. Each stage stops the method as soon as it finds a failure, so later stages run
 * only when earlier ones pass. The result is true when everything matches, and also when the code
 * is not running as a web application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using AlriDor.Extensions;
using System.Configuration;
using AlriDor.Ciselniky;
using AlriDor.Obecne;
using System.IO;
using System.Web.Configuration;

namespace AlriDor.Funkce
{
	/// <summary>
	/// Funkce pro kontrolu nastavení či chybných souborů v instalaci
	/// </summary>
	public class F_WebConfig
	{
		/// <summary>
		/// Kontrola web.config - běží jen na webu
		/// </summary>
		/// <param name="path">Cesta</param>
		/// <param name="Message">Hlášení o chybě</param>
        /// <returns>Jestli funguje</returns>
		public static bool Check(string path, out string Message)
		{
            // Starts as true, so any path that never sets it to false returns success, including
            // when the check is skipped because the code is not a web application.
            bool FC_Result = true;
            Message = "";

            if (Globals.IsWebApp())
            {
                // Any exception inside the checks is swallowed, and the method then returns
                // whatever FC_Result held at that moment. For example, a missing web.config under
                // path throws in Load before any check has run, so the result is true with an
                // empty Message.
                try
                {
                    // Compared as an exact string, both with the httpRuntime targetFramework
                    // attribute and with the compilation section's TargetFramework.
                    string CompressTargetFramework = "4.8";

                    // Redirects that must be present; each entry holds the assembly name, the
                    // exact oldVersion range and the exact newVersion, read back as d.name,
                    // d.oldVersion and d.newVersion.
                    List<cw<string, string, string>> RuntimeAssemblies1 = new cw<string, string, string>[]
                   {
                       new cw<string, string, string>("Newtonsoft.Json", "0.0.0.0-13.0.0.0", "13.0.0.0"),
                       new cw<string, string, string>("System.Runtime.CompilerServices.Unsafe", "0.0.0.0-6.0.0.0", "6.0.0.0"),
                       new cw<string, string, string>("System.Memory", "0.0.0.0-4.0.2.0", "4.0.2.0"),
                       new cw<string, string, string>("System.Buffers", "0.0.0.0-4.0.4.0", "4.0.4.0")
                   }.ToList();
                    // Assemblies that must have no dependentAssembly entry at all; their version
                    // strings appear only in the error text.
                    List<cw<string, string, string>> RuntimeAssemblies2 = new cw<string, string, string>[]
                   {
                       new cw<string, string, string>("Syncfusion.Compression.Base", "0.0.0.0-29.2462.10.0", "29.2462.4.0"),
                       new cw<string, string, string>("Syncfusion.Pdf.Base", "0.0.0.0-29.2462.10.0", "29.2462.4.0"),
                       new cw<string, string, string>("Syncfusion.PdfToImageConverter.Base", "0.0.0.0-29.2462.10.0", "29.2462.4.0")
                   }.ToList();
                    // Each entry holds an appSettings key, its expected value and help HTML that
                    // is appended to Message when that key fails.
                    List<cx<string, string, string>> AppSettings = new cx<string, string, string>[]
                    {
                    new cx<string, string, string>("ValidationSettings:UnobtrusiveValidationMode", "None", ReadGlobalResource.ZmenaTextu("<a href=\"{0}\" target=\"_blank\">[%Viz dokumentace%]</a>", "https://manuals.example/index.php?title=Roz%C5%A1%C3%AD%C5%99en%C3%AD_a_%C3%BApravy_web.config#2024/03")),
                    new cx<string, string, string>("Telerik.Web.UI.RenderMode", "Lightweight", ReadGlobalResource.ZmenaTextu("<a href=\"{0}\" target=\"_blank\">[%Viz dokumentace%]</a>", "https://manuals.example/index.php?title=Roz%C5%A1%C3%AD%C5%99en%C3%AD_a_%C3%BApravy_web.config#2024/03")),
                    new cx<string, string, string>("Telerik.Skin", "Metro", ReadGlobalResource.ZmenaTextu("<a href=\"{0}\" target=\"_blank\">[%Viz dokumentace%]</a>", "https://manuals.example/index.php?title=Roz%C5%A1%C3%AD%C5%99en%C3%AD_a_%C3%BApravy_web.config#2024/03")),
                    new cx<string, string, string>("Telerik.ScriptManager.TelerikCdn", "Disabled", ReadGlobalResource.ZmenaTextu("<a href=\"{0}\" target=\"_blank\">[%Viz dokumentace%]</a>", "https://manuals.example/index.php?title=Roz%C5%A1%C3%AD%C5%99en%C3%AD_a_%C3%BApravy_web.config#2024/03")),
                    new cx<string, string, string>("Telerik.StyleSheetManager.TelerikCdn", "Disabled", ReadGlobalResource.ZmenaTextu("<a href=\"{0}\" target=\"_blank\">[%Viz dokumentace%]</a>", "https://manuals.example/index.php?title=Roz%C5%A1%C3%AD%C5%99en%C3%AD_a_%C3%BApravy_web.config#2024/03")),
                    new cx<string, string, string>("Telerik.EnableEmbeddedSkins","true", ReadGlobalResource.ZmenaTextu("<a href=\"{0}\" target=\"_blank\">[%Viz dokumentace%]</a>", "https://manuals.example/index.php?title=Roz%C5%A1%C3%AD%C5%99en%C3%AD_a_%C3%BApravy_web.config#2024/03")),
                    new cx<string, string, string>("ChartImageHandler", "storage=memory;timeout=20;url=~/Temp/;", ReadGlobalResource.ZmenaTextu("<a href=\"{0}\" target=\"_blank\">[%Viz dokumentace%]</a>", "https://manuals.example/index.php?title=Roz%C5%A1%C3%AD%C5%99en%C3%AD_a_%C3%BApravy_web.config#2024/03"))
                    }.ToList();
                    // The native DLL's folder is built from path, and its file version must equal
                    // this string exactly, with no numeric comparison.
                    var RequiredDirectory = new cz<string, string>(path + @"\Pdfium\x64", "29.1.0");


                    // Only the XML loaded here is used for the runtime, authorization and
                    // httpRuntime checks; compilation and appSettings are read from the running
                    // application's configuration instead.
                    var doc = XDocument.Load(path + "\\web.config");

                    //-------------------------
                    //Runtime
                    //-------------------------
                    if (doc.Root.Descendants().ToList().FindAll(x => x.Name.LocalName.ToLower() == "runtime").Count() == 1)
                    {
                        // Collects dependentAssembly elements from anywhere in the document,
                        // matched case-sensitively, not only those under runtime.
                        var dependentAssemblyList = doc.Root.Descendants().ToList().FindAll(x => x.Name.LocalName == "dependentAssembly");

                        foreach (var d in RuntimeAssemblies1)
                        {
                            // Takes the first dependentAssembly that contains an assemblyIdentity
                            // whose name attribute equals the required name; if several match,
                            // only the first is checked.
                            var s = dependentAssemblyList.FirstOrDefault(x => x.Descendants().ToList().Exists(n =>
                             {
                                 if (n.Name.LocalName == "assemblyIdentity") return n.Attribute("name")?.Value == d.name;
                                 return false;
                             }));
                            // Reads oldVersion and newVersion from the first bindingRedirect
                            // inside that entry; a missing element or attribute yields null and
                            // fails the comparison below.
                            var oldVersion = s?.Descendants().FirstOrDefault(n => n.Name.LocalName == "bindingRedirect")?.Attribute("oldVersion")?.Value;
                            var newVersion = s?.Descendants().FirstOrDefault(n => n.Name.LocalName == "bindingRedirect")?.Attribute("newVersion")?.Value;
                            if (s == null || oldVersion != d.oldVersion || newVersion != d.newVersion)
                            {
                                // Message is assigned rather than appended, so when several
                                // assemblies fail, only the last one is reported.
                                Message = ReadGlobalResource.ZmenaTextu("[%V části '{0}' nebyla nalezena direktiva '{1}' pro '{2}' s direktivou '{3}' s parametry {4}='{5}' a {6}='{7}'%]",
                                    "<runtime>".HtmlEncode(),
                                    "<dependentAssembly>".HtmlEncode(),
                                    d.name,
                                    "<bindingRedirect>".HtmlEncode(),
                                    "oldVersion",
                                    d.oldVersion,
                                    "newVersion",
                                    d.newVersion
                                    );
                                FC_Result = false;
                            }
                        }

                        foreach (var d in RuntimeAssemblies2)
                        {
                            // The same lookup as above, but here finding any entry counts as a
                            // failure.
                            var s = dependentAssemblyList.FirstOrDefault(x => x.Descendants().ToList().Exists(n =>
                            {
                                if (n.Name.LocalName == "assemblyIdentity") return n.Attribute("name")?.Value == d.name;
                                return false;
                            }));
                            if (s != null)
                            {
                                Message = ReadGlobalResource.ZmenaTextu("[%V části '{0}' byla nalezena direktiva '{1}' pro '{2}' s direktivou '{3}' s parametry {4}='{5}' a {6}='{7}', která není kompatibilní s aktuální verzí knihoven.%]",
                                    "<runtime>".HtmlEncode(),
                                    "<dependentAssembly>".HtmlEncode(),
                                    d.name,
                                    "<bindingRedirect>".HtmlEncode(),
                                    "oldVersion",
                                    d.oldVersion,
                                    "newVersion",
                                    d.newVersion
                                    );
                                FC_Result = false;
                            }
                        }
                    }
                    else
                    {
                        // Zero runtime elements, or more than one (matched case-insensitively
                        // anywhere in the document), ends up here.
                        Message = ReadGlobalResource.ZmenaTextu("[%Část '{0}' nebyla nalezena nebo se vyskytuje vícekrát.%]", "<runtime>".HtmlEncode());
                        FC_Result = false;
                    }

                    // Stops after the runtime stage and adds a documentation link, so the later
                    // stages run only when the redirects are correct.
                    if (!FC_Result)
                    {
                        Message = Message + ReadGlobalResource.ZmenaTextu("<br><br><a href=\"{0}\" target=\"_blank\">[%Viz dokumentace%]</a>", "https://manuals.example/index.php?title=Roz%C5%A1%C3%AD%C5%99en%C3%AD_a_%C3%BApravy_web.config#2026/04");
                        return FC_Result;
                    }

                    //-------------------------
                    //system.web
                    //-------------------------
                    var authorization = doc.Root.Elements().ToList().FirstOrDefault(x => x.Name.LocalName == "system.web")?.Elements().ToList().FirstOrDefault(x => x.Name.LocalName == "authorization")?.Elements().ToList();
                    if (authorization != null)
                    {
                        // Only the first child element of authorization is inspected. For example,
                        // an allow users="*" element placed before the deny rule fails the check.
                        var deny = authorization.FirstOrDefault();
                        // The rule passes only when that first child is deny and its first
                        // attribute is users with the value "?"; the attribute's position matters,
                        // not just its presence.
                        if (deny?.Name.LocalName != "deny" || deny?.FirstAttribute.Name.LocalName != "users" || deny?.FirstAttribute.Value != "?")
                        {
                            // Appending here adds to an empty string, since any earlier failure
                            // has already returned.
                            Message = Message + ReadGlobalResource.ZmenaTextu("[%V části '{0}' nebyla nalezena direktiva '{1}' s parametrem {2}='{3}'%]",
                           "<system.web><authorization>".HtmlEncode(),
                           "<deny>".HtmlEncode(),
                           "users",
                           "?"
                           );
                            FC_Result = false;
                        }
                    }
                    else
                    {
                        Message = Message + ReadGlobalResource.ZmenaTextu("[%Část '{0}' nebyla nalezena nebo se vyskytuje vícekrát.%]", "<system.web><authorization>".HtmlEncode());
                        FC_Result = false;
                    }

                    if (!FC_Result)
                    {
                        Message = Message + ReadGlobalResource.ZmenaTextu("<br><br><a href=\"{0}\" target=\"_blank\">[%Viz dokumentace%]</a>", "https://manuals.example/index.php?title=Roz%C5%A1%C3%AD%C5%99en%C3%AD_a_%C3%BApravy_web.config#2024/08");
                        return FC_Result;
                    }

                    // Matches httpRuntime case-insensitively anywhere in the document, and the
                    // check requires exactly one such element.
                    var httpRuntime = doc.Root.Descendants().ToList().FindAll(x => x.Name.LocalName.ToLower() == "httpruntime");

                    if (httpRuntime.Count() == 1)
                    {
                        if (httpRuntime.FirstOrDefault().Attribute("targetFramework")?.Value != CompressTargetFramework)
                        {
                            // This and the compilation message below assign Message, so if both
                            // fail, only the compilation text remains.
                            Message = ReadGlobalResource.ZmenaTextu("[%V části '{0}' nebyla nalezena direktiva '{1}' s parametrem {2}='{3}'%]",
                                "<system.web>".HtmlEncode(),
                                "<httpRuntime>".HtmlEncode(),
                                "targetFramework",
                                CompressTargetFramework);
                            FC_Result = false;
                        }
                    }
                    else
                    {
                        Message = ReadGlobalResource.ZmenaTextu("[%Část '{0}' nebyla nalezena nebo se vyskytuje vícekrát.%]", "<system.web><httpRuntime>".HtmlEncode());
                        FC_Result = false;
                    }

                    // Read through WebConfigurationManager for the running application, not from
                    // the file at path; a missing or differently typed section gives null and
                    // counts as a failure.
                    var systemWebCompilation = WebConfigurationManager.GetSection("system.web/compilation") as CompilationSection;
                    if (systemWebCompilation == null || systemWebCompilation.TargetFramework != CompressTargetFramework)
                    {
                        Message = ReadGlobalResource.ZmenaTextu("[%V části '{0}' nebyla nalezena direktiva '{1}' s parametrem {2}='{3}'%]",
                                "<system.web>".HtmlEncode(),
                                "<compilation>".HtmlEncode(),
                                "targetFramework",
                                CompressTargetFramework);
                        FC_Result = false;
                    }

                    // Both framework checks run before this return, so either one alone is enough
                    // to stop here with the framework documentation link.
                    if (!FC_Result)
                    {
                        Message = Message + ReadGlobalResource.ZmenaTextu("<br><br><a href=\"{0}\" target=\"_blank\">[%Viz dokumentace%]</a>", "https://manuals.example/index.php?title=Roz%C5%A1%C3%AD%C5%99en%C3%AD_a_%C3%BApravy_web.config#2023/04_-_.NET_Framework_4.8");
                        return FC_Result;
                    }

                    //-------------------------
                    //appSettings
                    //-------------------------
                    var appSettings = ConfigurationManager.AppSettings;

                    // Checks the settings in list order and returns on the first failure, so at
                    // most one setting is reported.
                    foreach (var appSetting in AppSettings)
                    {
                        if (appSettings == null)
                        {
                            Message = ReadGlobalResource.ZmenaTextu("[%Část '{0}' nebyla nalezena nebo se vyskytuje vícekrát.%]", "<appSettings>".HtmlEncode());
                            FC_Result = false;
                        }
                        else if (appSetting.value == null && appSettings[appSetting.key] == null)
                        {
                            Message = ReadGlobalResource.ZmenaTextu("[%V části '{0}' nebyl nalezen klíč '{1}'%]", "<appSettings>".HtmlEncode(), appSetting.key);
                            FC_Result = false;
                        }
                        else if (appSetting.value == "?" && string.IsNullOrEmpty(appSettings[appSetting.key]))
                        {
                            Message = ReadGlobalResource.ZmenaTextu("[%V části '{0}' není vyplněna kodnota klíče '{1}'%]", "<appSettings>".HtmlEncode(), appSetting.key);
                            FC_Result = false;
                        }
                        else if (appSettings[appSetting.key]?.ToLower() != appSetting.value?.ToLower())
                        {
                            Message = ReadGlobalResource.ZmenaTextu("[%V části '{0}' nebyl nalezen klíč '{1}' s hodnotou '{2}'%]",
                                "<appSettings>".HtmlEncode(),
                                appSetting.key,
                                appSetting.value);
                            FC_Result = false;
                        }

                        // Because FC_Result is still true on entry to each iteration, this fires
                        // only for the setting that has just failed, and that setting's own help
                        // text is attached.
                        if (!FC_Result)
                        {
                            if (!string.IsNullOrEmpty(appSetting.help))
                            {
                                Message = Message + "<br><br>" + appSetting.help;
                            }
                            return FC_Result;
                        }
                    }

                    //DirectoryExist
                    if (System.IO.Directory.Exists(RequiredDirectory.path))
                    {
                        //File
                        if (System.IO.File.Exists(RequiredDirectory.path + "\\pdfium.dll"))
                        {
                            //Verze
                            System.Diagnostics.FileVersionInfo myFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(RequiredDirectory.path + "\\pdfium.dll");
                            // FileVersion comes from the DLL's version resource and is compared to
                            // "29.1.0" as a plain string.
                            if (myFileVersionInfo.FileVersion != RequiredDirectory.version)
                            {
                                Message = ReadGlobalResource.ZmenaTextu("[%V instalačním adresáři nebyl nalezen soubor '{0}' poažadované verze '{1}'. Verze souboru v instalačním adresáři je '{2}'%]", RequiredDirectory.path + "\\pdfium.dll", RequiredDirectory.version, myFileVersionInfo.FileVersion);
                                // The three pdfium failures return false directly and add no
                                // documentation link.
                                return false;
                            }
                        }
                        else
                        {
                            Message = ReadGlobalResource.ZmenaTextu("[%V instalačním adresáři nebyl nalezen soubor '{0}'%]", RequiredDirectory.path + "\\pdfium.dll");
                            return false;
                        }
                    }
                    else
                    {
                        Message = ReadGlobalResource.ZmenaTextu("[%V instalačním adresáři nebyl nalezen adresář '{0}'%]", RequiredDirectory.path);
                        return false;
                    }
                }
                catch { }
            }

            // Reached when the code is not running as a web application, when every stage passes,
            // or after a swallowed exception.
            return FC_Result;
        }
    }
}
