namespace AlriDor.Funkce
{
    /// <summary>
    /// An expected assembly redirect of web.config: name, the oldVersion range and the newVersion.
    /// </summary>
    public class cw<TName, TOld, TNew>
    {
        public cw(TName name, TOld oldVersion, TNew newVersion)
        {
            this.name = name;
            this.oldVersion = oldVersion;
            this.newVersion = newVersion;
        }

        public TName name { get; }
        public TOld oldVersion { get; }
        public TNew newVersion { get; }
    }

    /// <summary>
    /// An expected appSettings entry of web.config: key, value and the help shown when it differs.
    /// </summary>
    public class cx<TKey, TValue, THelp>
    {
        public cx(TKey key, TValue value, THelp help)
        {
            this.key = key;
            this.value = value;
            this.help = help;
        }

        public TKey key { get; }
        public TValue value { get; }
        public THelp help { get; }
    }

    /// <summary>
    /// A directory the installation needs, with the version it must hold.
    /// </summary>
    public class cz<TPath, TVersion>
    {
        public cz(TPath path, TVersion version)
        {
            this.path = path;
            this.version = version;
        }

        public TPath path { get; }
        public TVersion version { get; }
    }
}
