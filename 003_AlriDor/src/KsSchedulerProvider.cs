/*
 * Feeds a Telerik scheduler with events and resources taken from ZamKalendar. The resource lists
 * are built lazily, once per provider instance. GetAppointments fills in missing filters, saves
 * them for the current user, loads the events for the visible range and applies edit rights; if
 * loading fails, it returns a single error event instead. Insert, Update and Delete wrap the
 * appointment in a kalendar_plan, and Update and Delete run only when the appointment's flags
 * allow them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services;
using AlriDor;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Reminder;
using Telerik.Web.UI;

public class KsSchedulerProvider : SchedulerProviderBase
{
    private IDictionary<string, Resource> _kalendare;
    private IDictionary<string, Resource> _os_cisla;

    /// <summary>
    /// Built on first read and then reused for the life of this instance. Calendar types and
    /// request types share one dictionary, so a Value present in both makes Add throw
    /// ArgumentException.
    /// </summary>
    private IDictionary<string, Resource> Kalendare
    {
        get
        {
            if (this._kalendare == null)
            {
                this._kalendare = new Dictionary<string, Resource>();
                foreach (ZamKalendar.KalentarItem kalendar in ZamKalendar.TypyKalendaru(true))
                {
                    Resource resource = new Resource("Kalendare", kalendar.Value, kalendar.Text);
                    resource.Attributes["bcolor"] = F_Drawing.ColorToHtmlString(kalendar.BColor);
                    // Only items whose Key is above 99 are available; for example, Key 100 is
                    // available and Key 99 is not.
                    resource.Available = kalendar.Key > 99;
                    this._kalendare.Add(kalendar.Value, resource);
                }
                foreach (ZamKalendar.KalentarItem pozadavek in ZamKalendar.TypyPozadavku(true))
                {
                    // A translated prefix in the label tells request types apart from calendar
                    // types.
                    Resource resource = new Resource("Kalendare", pozadavek.Value, ReadGlobalResource.ZmenaTextu("[%Požadavek%] ") + pozadavek.Text);
                    resource.Attributes["bcolor"] = F_Drawing.ColorToHtmlString(pozadavek.BColor);
                    resource.Available = pozadavek.Key > 99;
                    this._kalendare.Add(pozadavek.Value, resource);
                }
            }
            return this._kalendare;
        }
    }

    private IDictionary<string, Resource> Zamestanci
    {
        get
        {
            if (this._os_cisla == null)
            {
                this._os_cisla = new Dictionary<string, Resource>();
                foreach (ZamKalendar.KalentarItem zamestnanec in ZamKalendar.Zamestnanci())
                {
                    this._os_cisla.Add(zamestnanec.Value, new Resource("Zamestnanci", zamestnanec.Value, zamestnanec.Text));
                }
            }
            return this._os_cisla;
        }
    }

    public override IEnumerable<Appointment> GetAppointments(ISchedulerInfo shedulerInfo)
    {
        ZamKalendar.KsSchedulerInfo info = shedulerInfo as ZamKalendar.KsSchedulerInfo;
        // shedulerInfo must be a KsSchedulerInfo, or the as-cast yields null and this line throws.
        // A per-day limit of 1 is raised to 5.
        if (info.VisibleAppointmentsPerDay == 1)
        {
            info.VisibleAppointmentsPerDay = 5;
        }
        // Defaults apply only when all three filters are null; the state list then defaults to n,
        // r and o.
        if (info.Kalendare == null && info.Pozadavky == null && info.Stavy == null)
        {
            info.Kalendare = ZamKalendar.TypyKalendaru(false).Select(x => x.Value).ToList();
            info.Pozadavky = ZamKalendar.TypyPozadavku(false).Select(x => x.Value).ToList();
            info.Stavy = new List<string>() { "n", "r", "o" };
        }
        // The filters are saved before loading, so they are kept even when the load fails.
        ObjSetting.SaveBlobValue(Globals.OsCisloAktUser, "HF_kalendareCheckedState", "checked", string.Join(",", info.Kalendare));
        ObjSetting.SaveBlobValue(Globals.OsCisloAktUser, "HF_pozadavkyCheckedState", "checked", string.Join(",", info.Pozadavky));
        ObjSetting.SaveBlobValue(Globals.OsCisloAktUser, "HF_stavyPoz", "checked", string.Join(",", info.Stavy));
        try
        {
            List<ZamKalendar.KSAppointment> udalosti = ZamKalendar.GetUdalosti(info.ViewStart, info.ViewEnd, info.Kalendare, info.Pozadavky, info.Stavy, Globals.OsCisloPomerSeznam.OsCisla, 2000);
            // The list is passed by ref so that the logged-in user's edit rights are set on its
            // items before it is returned.
            ZamKalendar.NastavPravaEditacePodlePrihlaseneho(ref udalosti);
            return udalosti;
        }
        catch (Exception ex)
        {
            List<ZamKalendar.KSAppointment> chyba = new List<ZamKalendar.KSAppointment>();
            // The exception appears as a one-minute event at the start of the view, assigned to
            // the current user, with its text HTML-encoded.
            ZamKalendar.AddUdalost(ref chyba, "error", "k_dovol", new List<decimal>() { Globals.OsCisloAktUser }, "Error", ExceptionExtension.HtmlEncode(ex), info.ViewStart, info.ViewStart.AddMinutes(1), default(TimeSpan), null);
            return chyba;
        }
    }

    public override void Insert(ISchedulerInfo shedulerInfo, Appointment app)
    {
        app.AllowDelete = true;
        new ZamKalendar.kalendar_plan(app).Insert(false);
    }

    public override void Update(ISchedulerInfo shedulerInfo, Appointment app)
    {
        // Appointments without AllowEdit are skipped silently, with no error raised.
        if (app.AllowEdit)
        {
            app.AllowDelete = true;
            app.AllowEdit = true;
            new ZamKalendar.kalendar_plan(app).Update(false);
        }
    }

    public override void Delete(ISchedulerInfo shedulerInfo, Appointment appointmentToDelete)
    {
        if (appointmentToDelete.AllowDelete)
        {
            new ZamKalendar.kalendar_plan(appointmentToDelete).Delete(false);
        }
    }

    [WebMethod(EnableSession = true)]
    public override IDictionary<ResourceType, IEnumerable<Resource>> GetResources(ISchedulerInfo schedulerInfo)
    {
        // This hard cast serves only as a type check: any other ISchedulerInfo throws
        // InvalidCastException.
        _ = (ZamKalendar.KsSchedulerInfo)schedulerInfo;
        Dictionary<ResourceType, IEnumerable<Resource>> resources = new Dictionary<ResourceType, IEnumerable<Resource>>();
        // The second argument lets an appointment carry several employees but only one calendar.
        ResourceType zamestnanci = new ResourceType("Zamestnanci", true);
        zamestnanci.KeyField = "Zamestnanci";
        resources.Add(zamestnanci, this.Zamestanci.Values);
        ResourceType kalendare = new ResourceType("Kalendare", false);
        kalendare.KeyField = "Kalendare";
        resources.Add(kalendare, this.Kalendare.Values);
        return resources;
    }
}
