/*
 * Entry point for a command-line tool: it parses a "/z" action switch, a "/c" type switch and an
 * optional third "/f" switch, then runs the one export, send or notification routine that matches
 * the action. For several actions, a type of "webservice" passes an ExportArgs built from the
 * action to an ArchivZprac method, and any other type is used as an output file name for an
 * exporter's ExportAll. Most routines run inside try blocks that print the message and stack trace
 * and then end the run. For some actions, the "/f" value decides whether the console waits for
 * Enter before it exits.
 */
using System;
using BelnoTro;
using ServiceUtils;
using ServiceUtils.ServiceSource.MIVARIX_RalnoRia;
using ServiceUtils.ServiceSource.RALROREN;

namespace BelnoTroCommand
{
    class Program
    {
        /// <summary>
        /// The two required switches may come in either order, so "/zcmsscore /cout.xml" and
        /// "/cout.xml /zcmsscore" both give akce "cmsscore" and typ "out.xml".
        /// </summary>
        static void Main(string[] args)
        {
            // A single "help" argument, in any letter case, is checked before the argument-count
            // check below, which would otherwise throw. It prints usage and waits for Enter.
            if (args.Length == 1 && args[0].ToLower() == "help")
            {
                Console.WriteLine("Parametry: 1. položka je název zákaznické služby, 2. webservice nebo název souboru");
                Console.ReadLine();
                return;
            }

            // If both arguments start with "/c", akce stays empty, matches no branch below, and
            // the program ends silently.
            string akce = "";
            string typ = "";
            // autoclose stays empty unless a third argument starts with "/f". The cmsscore and
            // dravalio_clarity branches treat an empty value like "autoclose", but the other
            // branches treat it as a request to wait for Enter.
            string autoclose = "";

            //test parametrů
            if (string.IsNullOrEmpty(AlriDor.Globals.DBName))
            {
                // This runs only when no database name is set yet, and it creates Db from the
                // parameter "mzdy" before any branch uses it.
                AlriDor.Globals.Db = AlriDor.Data.DatabasePodleParam.Create("mzdy");
            }

            // This exception and the two below are not caught in Main, so bad arguments end the
            // process with an unhandled exception.
            if (args.Length < 2) throw new ArgumentException("Počet parametrů by měl být 2 a je " + args.Length);
            // Substring(0, 2) throws ArgumentOutOfRangeException for an argument shorter than two
            // characters, so each switch needs at least its two-character prefix.
            if ((args[0].Substring(0, 2) != "/z") && (args[0].Substring(0, 2) != "/c"))
                throw new ArgumentException("Parametr musí začínat /z nebo /c");
            if ((args[1].Substring(0, 2) != "/z") && (args[1].Substring(0, 2) != "/c"))
                throw new ArgumentException("Parametr musí začínat /z nebo /c");

            // The value is everything after the two-character prefix. If both arguments start with
            // "/z", the first one wins.
            if (args[0].Substring(0, 2) == "/z") akce = args[0].Substring(2, args[0].Length - 2);
            else if (args[1].Substring(0, 2) == "/z") akce = args[1].Substring(2, args[1].Length - 2);

            if (args[0].Substring(0, 2) == "/c") typ = args[0].Substring(2, args[0].Length - 2);
            else if (args[1].Substring(0, 2) == "/c") typ = args[1].Substring(2, args[1].Length - 2);

            // Only the third argument is checked for "/f", and any further arguments are ignored.
            if ((args.Length >= 3) && (args[2].Substring(0, 2) == "/f")) autoclose = args[2].Substring(2, args[2].Length - 2);


            //zpracování jednotlivých variant zpracování dle akce
            if (akce == "cmsscore")
            {
                //Noční export a report Core systémů a CMS Mail
                ExportArgs x = new ExportArgs(null, akce);
                // ExportArgs is built with null and the action name, and the same object is handed
                // to the ArchivZprac call.
                if (typ == "webservice")
                {
                    Console.WriteLine("Odesílám data službě");
                    try
                    {
                        // Zprac runs only when the /f value is empty or "autoclose". Any other
                        // value skips the send, but the branch still prints "Data odeslána" and
                        // waits.
                        if ((autoclose.Length == 0) || (autoclose.ToString() == "autoclose"))
                        {
                            ArchivZprac.Zprac("BelnoTroCommand", x);
                        }
                    }
                    catch (Exception e1)
                    {
                        // The error text joins the message, the stack trace and, when there is
                        // one, only the inner exception's message.
                        string err_msg = e1.Message + " " + e1.StackTrace;
                        if (e1.InnerException != null) err_msg = err_msg + " [InnerException]: " + e1.InnerException.Message;
                        Console.WriteLine("Zpracování skončilo chybou: " + err_msg);
                        // This branch always waits for Enter, whatever the /f value.
                        Console.ReadLine();
                        return;
                    }
                    Console.WriteLine("Data odeslána");
                    Console.ReadLine();
                }
                else
                {
                    Console.WriteLine("Vytvářím soubor: " + typ);
                    CoreXML c = new CoreXML();
                    try
                    {
                        // Any typ other than "webservice" is passed to CoreXML as the output file
                        // name.
                        c.ExportAll(typ);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("Zpracování skončilo chybou: " + e1.Message + " " + e1.StackTrace);
                        Console.ReadLine();
                        return;
                    }
                    Console.WriteLine("Soubor vytvořen");
                    Console.ReadLine();
                }
            
            }
            else if (akce == "cmsssap")
            {
                //Noční export do SAP
                Console.WriteLine("Daný export již není dostupný!");
                // cmsssap does no work; it only prints that the export is unavailable and waits.
                Console.ReadLine();
            }
            else if (akce == "cmsssap_activecontracts" || akce == "cmsssap_primarycontracts")
            {
                Console.WriteLine("Vytvářím soubor: " + typ);
                SAPXML c = new SAPXML();
                try
                {
                    // SAPXML receives both the file name and the action, so both contract actions
                    // share this one exporter. Neither the success path nor the error path waits
                    // for Enter.
                    c.ExportAll(typ, akce);
                }
                catch (Exception e1)
                {
                    Console.WriteLine("Zpracování skončilo chybou: " + e1.Message + " " + e1.StackTrace);
                    return;
                }
                Console.WriteLine("Soubor vytvořen");
                return;
            }
            else if (akce == "dravalio_clarity")
            {
                ExportArgs x = new ExportArgs(null, akce);
                // A typ other than "webservice" does nothing for dravalio_clarity and prints
                // nothing.
                if (typ == "webservice")
                {
                    Console.WriteLine("Odesílám data službě");
                    try
                    {
                        // For dravalio_clarity, an empty /f value or "autoclose" runs the regular
                        // Clarity send; "allcontracts" runs the all-contracts send; any other
                        // value sends nothing but still reports success.
                        if ((autoclose.Length > 0) && (autoclose.ToString() != "autoclose"))
                        {
                            if (autoclose.ToString() == "allcontracts")
                            {
                                // F_AllContracts runs only for the exact value "allcontracts".
                                ArchivZprac.F_AllContracts("BelnoTroCommand", x);
                            }
                        }
                        else ArchivZprac.Zprac_Clarity("BelnoTroCommand", x);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("Zpracování skončilo chybou: " + e1.Message + " " + e1.StackTrace);
                        // With /f set to "autoclose" the console closes at once; with any other
                        // value, including an empty one, it waits for Enter.
                        if (autoclose != "autoclose") Console.ReadLine();
                        return;
                    }
                    Console.WriteLine("Data odeslána");
                    if (autoclose != "autoclose") Console.ReadLine();
                }

            }
            else if (akce == "mivarixOKbase")
            {
                //Noční export z RalnoRia
                ExportArgs x = new ExportArgs(null, akce);
                if (typ == "webservice")
                {
                    Console.WriteLine("Odesílám data službě");
                    try
                    {
                        // Zprac_RalnoRia runs whatever the /f value is; autoclose only controls
                        // the pause afterwards.
                        ArchivZprac.Zprac_RalnoRia("BelnoTroCommand", x);
                    }
                    catch (Exception e1)
                    {
                        string err_msg = e1.Message + " " + e1.StackTrace;
                        if (e1.InnerException != null)
                            err_msg = err_msg + " [InnerException]: " + e1.InnerException.Message;
                        Console.WriteLine("Zpracování skončilo chybou:" + err_msg);
                        if (autoclose != "autoclose") Console.ReadLine();
                        return;
                    }
                    Console.WriteLine("Data odeslána");
                    if (autoclose != "autoclose") Console.ReadLine();
                }
                else
                {
                    Console.WriteLine("Vytvářím soubor: " + typ);
                    OKbaseCSV auo = new OKbaseCSV();
                    try
                    {
                        // The OKbaseCSV export also treats typ as the output file name.
                        auo.ExportAll(typ);
                    }
                    catch (Exception e1)
                    {
                        Console.WriteLine("Zpracování skončilo chybou: " + e1.Message + " " + e1.StackTrace);
                        // This error path waits for Enter even with "autoclose", unlike the
                        // success path below.
                        Console.ReadLine();
                        return;
                    }
                    Console.WriteLine("Soubor vytvořen");
                    if (autoclose != "autoclose") Console.ReadLine();
                }
            }
            else if (akce == "WorfklService")
            {
                Console.WriteLine("WorfklService start");
                // This call has no try block, so an exception from EmailNotification escapes Main
                // and "WorfklService end" is not printed.
                ServiceUtils.ServiceSource.Workflow.Workfl_service a = new ServiceUtils.ServiceSource.Workflow.Workfl_service();
                a.EmailNotification();
                Console.WriteLine("WorfklService end");
                return;
            }
            else if (akce == "Insolvence")
            {
                Console.WriteLine("ISIR start");
                try
                {
                    ServiceUtils.ServiceSource.Insolvence.InsolvenceV2 i = new ServiceUtils.ServiceSource.Insolvence.InsolvenceV2();
                    // On failure, the error text includes the inner exception's message, and the
                    // pause before exit depends on autoclose.
                    i.GetData();
                }
                catch (Exception e2)
                {
                    string err_msg = e2.Message + " " + e2.StackTrace;
                    if (e2.InnerException != null)
                        err_msg = err_msg + " [InnerException]: " + e2.InnerException.Message;
                    Console.WriteLine("Zpracování skončilo chybou: " + err_msg);
                    if (autoclose != "autoclose") Console.ReadLine();
                    return;
                }
                Console.WriteLine("ISIR end");
                return;
            }
            else if (akce == "RALROREN_KartyZam_mesicni")
            {
                // The constructor takes typ and akce, and the file name that is printed and
                // exported is read back from auo.File.
                KartyZamXML auo = new KartyZamXML(typ, akce);
                Console.WriteLine("Vytvářím soubor: " + auo.File);               
                try
                {
                    // Only failure waits for Enter; on success the branch prints its message and
                    // exits without pausing, whatever the /f value.
                    auo.ExportAll(auo.File);
                }
                catch (Exception e1)
                {
                    Console.WriteLine("Zpracování skončilo chybou: " + e1.Message + " " + e1.StackTrace);
                    Console.ReadLine();
                    return;
                }
                Console.WriteLine("Soubor vytvořen");
            }
            else if (akce == "RALROREN_KartyZam_denni")
            {
                // The daily variant matches the monthly one above and differs only in the akce
                // passed to the KartyZamXML constructor.
                KartyZamXML auo = new KartyZamXML(typ, akce);
                Console.WriteLine("Vytvářím soubor: " + auo.File);
                try
                {
                    auo.ExportAll(auo.File);
                }
                catch (Exception e1)
                {
                    Console.WriteLine("Zpracování skončilo chybou: " + e1.Message + " " + e1.StackTrace);
                    Console.ReadLine();
                    return;
                }
                Console.WriteLine("Soubor vytvořen");
            }
        }
    }
}
