using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace AlriDor.Prenosy.ISoSS;

[Serializable]
[GeneratedCode("xsd", "2.0.50727.3038")]
[DebuggerStepThrough]
[DesignerCategory("code")]
[XmlType(Namespace = "urn:cz:mvcr:isoss:schemas:Types:v1")]
public class PomerSluzebniTypType : TextType
{
}
