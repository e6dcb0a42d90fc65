/*
 * Holds two values that are fixed when the object is built, because the setters are internal.
 * Enabled combines the type value with the VraceniPozPotlacit app setting, and a true setting
 * turns the feature off whatever the type is.
 */
namespace AlriDor.Pozadavky;

using AlriDor.Funkce;

public class NabizetPredchoziResiteleKVraceniSettings
{
    public NabizetPredchoziResiteleKVraceniSettings(bool aVcetneSysStavNovy, NabizetPredchoziResiteleKVraceniTypEnum aTyp)
    {
        VcetneSysStavNovy = aVcetneSysStavNovy;
        NabizetPredchoziResiteleKVraceniTyp = aTyp;
    }

    /// <summary>
    /// The parameterless form excludes SysStav Novy and uses the Nespecifikovano type.
    /// </summary>
    public NabizetPredchoziResiteleKVraceniSettings()
    {
        VcetneSysStavNovy = false;
        NabizetPredchoziResiteleKVraceniTyp = NabizetPredchoziResiteleKVraceniTypEnum.Nespecifikovano;
    }

    public bool VcetneSysStavNovy { get; internal set; }

    public NabizetPredchoziResiteleKVraceniTypEnum NabizetPredchoziResiteleKVraceniTyp { get; internal set; }

    public bool Enabled
    {
        get
        {
            if (AppConfiguration.GetAppSetting("VraceniPozPotlacit", false))
                return false;

            // The check compares against zero, so an enum member whose underlying value is zero
            // counts as disabled.
            return NabizetPredchoziResiteleKVraceniTyp != 0;
        }
    }
}
