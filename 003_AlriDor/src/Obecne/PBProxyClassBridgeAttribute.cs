using System;

namespace AlriDor.Obecne
{
    /// <summary>
    /// Set on a .NET class that PowerBuilder reaches through its COM bridge as a whole (static members included);
    /// unlike PBProxyClass it chooses no members.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PBProxyClassBridgeAttribute : Attribute
    {
    }
}
