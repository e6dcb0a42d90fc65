using System;

namespace AlriDor.CalnoTro
{
    /// <summary>
    /// Důvod změny běhu aplikace pro RuntimeChangedHandler
    /// </summary>
    public class RuntimeEventArgs : EventArgs
    {
        public RuntimeEventArgs(ShutDownType shutDownType)
        {
            ShutDownType = shutDownType;
        }

        public ShutDownType ShutDownType { get; private set; }
    }
}
