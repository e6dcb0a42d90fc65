namespace AlriDor.AlvebexSC {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    public delegate void whoamiCompletedEventHandler(object sender, whoamiCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    public delegate void registerCelkoveNakladyCompletedEventHandler(object sender, registerCelkoveNakladyCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.18408")]
    public delegate void registerPrubehCestyCompletedEventHandler(object sender, registerPrubehCestyCompletedEventArgs e);
}
