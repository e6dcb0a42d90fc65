using System.Xml.Serialization;

namespace ASServer.Pelberex
{
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute("HRCC1UPTEVEN01", Namespace="", IsNullable=false)]
public partial class HRCC1UPTEVEN01 {
    
    private HRCC1UPTEVEN01IDOC iDOCField;
    
    /// <remarks/>
    public HRCC1UPTEVEN01IDOC IDOC {
        get {
            return this.iDOCField;
        }
        set {
            this.iDOCField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class HRCC1UPTEVEN01IDOC {
    
    private HRCC1UPTEVEN01IDOCBEGIN bEGINField;
    
    private HRCC1UPTEVEN01IDOCEDI_DC40[] eDI_DC40Field;
    
    private HRCC1UPTEVEN01IDOCE1BPCC1UPTEVEN[] e1BPCC1UPTEVENField;
    
    private string mANDTField;
    
    private string dOCNUMField;
    
    /// <remarks/>
    public HRCC1UPTEVEN01IDOCBEGIN BEGIN {
        get {
            return this.bEGINField;
        }
        set {
            this.bEGINField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("EDI_DC40")]
    public HRCC1UPTEVEN01IDOCEDI_DC40[] EDI_DC40 {
        get {
            return this.eDI_DC40Field;
        }
        set {
            this.eDI_DC40Field = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("E1BPCC1UPTEVEN")]
    public HRCC1UPTEVEN01IDOCE1BPCC1UPTEVEN[] E1BPCC1UPTEVEN {
        get {
            return this.e1BPCC1UPTEVENField;
        }
        set {
            this.e1BPCC1UPTEVENField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string MANDT {
        get {
            return this.mANDTField;
        }
        set {
            this.mANDTField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string DOCNUM {
        get {
            return this.dOCNUMField;
        }
        set {
            this.dOCNUMField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum HRCC1UPTEVEN01IDOCBEGIN {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1")]
    Item1,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class HRCC1UPTEVEN01IDOCEDI_DC40 {
    
    private decimal sEGMENTField;
    
    private HRCC1UPTEVEN01IDOCEDI_DC40SEGMENT sEGMENT_NAMEField;
    
    private HRCC1UPTEVEN01IDOCEDI_DC40DIRECT dIRECTField;
    
    private string rCVPORField;
    
    private string rCVPRNField;
    
    private string rCVPFCField;
    
    private string mESTYPField;
    
    private string iDOCTYPField;
    
    private string sNDPORField;
    
    private string sNDPRNField;
    
    private string sNDPFCField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal SEGMENT {
        get {
            return this.sEGMENTField;
        }
        set {
            this.sEGMENTField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://www.sap.com/abapxml")]
    public HRCC1UPTEVEN01IDOCEDI_DC40SEGMENT SEGMENT_NAME {
        get {
            return this.sEGMENT_NAMEField;
        }
        set {
            this.sEGMENT_NAMEField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public HRCC1UPTEVEN01IDOCEDI_DC40DIRECT DIRECT {
        get {
            return this.dIRECTField;
        }
        set {
            this.dIRECTField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string RCVPOR {
        get {
            return this.rCVPORField;
        }
        set {
            this.rCVPORField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string RCVPRN {
        get {
            return this.rCVPRNField;
        }
        set {
            this.rCVPRNField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string RCVPFC {
        get {
            return this.rCVPFCField;
        }
        set {
            this.rCVPFCField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string MESTYP {
        get {
            return this.mESTYPField;
        }
        set {
            this.mESTYPField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string IDOCTYP {
        get {
            return this.iDOCTYPField;
        }
        set {
            this.iDOCTYPField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string SNDPOR {
        get {
            return this.sNDPORField;
        }
        set {
            this.sNDPORField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string SNDPRN {
        get {
            return this.sNDPRNField;
        }
        set {
            this.sNDPRNField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string SNDPFC {
        get {
            return this.sNDPFCField;
        }
        set {
            this.sNDPFCField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum HRCC1UPTEVEN01IDOCEDI_DC40SEGMENT {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1")]
    Item1,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum HRCC1UPTEVEN01IDOCEDI_DC40DIRECT {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1")]
    Item1,
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("2")]
    Item2,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class HRCC1UPTEVEN01IDOCE1BPCC1UPTEVEN {
    
    private HRCC1UPTEVEN01IDOCE1BPCC1UPTEVENSEGMENT sEGMENT_NAMEField;
    
    private decimal sEGMENTField;
    
    private string iT0001SEQNOField;
    
    private string iT0416SEQNOField;
    
    private string pERNOField;
    
    private string lOGDATEField;
    
    private string lOGTIMEField;
    
    private string tEVENTTYPEField;
    
    private string aTTABSTYPEField;
    
    private string aTTABSDURField;
    
    private string aTT_ABS_REASONField;
    
    private string lGARTField;
    
    private object eVENTField;
    
    private string vONeventField;
    
    private object sHIFTField;
    
    private string pTENT1Field;
    
    private string pTEXT1Field;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://www.sap.com/abapxml")]
    public HRCC1UPTEVEN01IDOCE1BPCC1UPTEVENSEGMENT SEGMENT_NAME {
        get {
            return this.sEGMENT_NAMEField;
        }
        set {
            this.sEGMENT_NAMEField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal SEGMENT {
        get {
            return this.sEGMENTField;
        }
        set {
            this.sEGMENTField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string IT0001SEQNO {
        get {
            return this.iT0001SEQNOField;
        }
        set {
            this.iT0001SEQNOField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string IT0416SEQNO {
        get {
            return this.iT0416SEQNOField;
        }
        set {
            this.iT0416SEQNOField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string PERNO {
        get {
            return this.pERNOField;
        }
        set {
            this.pERNOField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string LOGDATE {
        get {
            return this.lOGDATEField;
        }
        set {
            this.lOGDATEField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string LOGTIME {
        get {
            return this.lOGTIMEField;
        }
        set {
            this.lOGTIMEField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string TEVENTTYPE {
        get {
            return this.tEVENTTYPEField;
        }
        set {
            this.tEVENTTYPEField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string ATTABSTYPE {
        get {
            return this.aTTABSTYPEField;
        }
        set {
            this.aTTABSTYPEField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string ATTABSDUR {
        get {
            return this.aTTABSDURField;
        }
        set {
            this.aTTABSDURField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string ATT_ABS_REASON {
        get {
            return this.aTT_ABS_REASONField;
        }
        set {
            this.aTT_ABS_REASONField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string LGART {
        get {
            return this.lGARTField;
        }
        set {
            this.lGARTField = value;
        }
    }
    
    /// <remarks/>
    public object EVENT {
        get {
            return this.eVENTField;
        }
        set {
            this.eVENTField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string VONEVENT {
        get {
            return this.vONeventField;
        }
        set {
            this.vONeventField = value;
        }
    }
    
    /// <remarks/>
    public object SHIFT {
        get {
            return this.sHIFTField;
        }
        set {
            this.sHIFTField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string PTENT1 {
        get {
            return this.pTENT1Field;
        }
        set {
            this.pTENT1Field = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType="integer")]
    public string PTEXT1 {
        get {
            return this.pTEXT1Field;
        }
        set {
            this.pTEXT1Field = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum HRCC1UPTEVEN01IDOCE1BPCC1UPTEVENSEGMENT {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1")]
    Item1,
}
}
