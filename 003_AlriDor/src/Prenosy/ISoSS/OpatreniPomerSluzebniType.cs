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
[XmlType(Namespace = "urn:cz:mvcr:isoss:schemas:Application:v1.1")]
public class OpatreniPomerSluzebniType
{
	private PomerSluzebniTypType typField;

	private TrvaniDoDatumType trvaniDoDatumField;

	private TrvaniDoTextType trvaniDoTextField;

	public PomerSluzebniTypType Typ
	{
		get
		{
			return typField;
		}
		set
		{
			typField = value;
		}
	}

	public TrvaniDoDatumType TrvaniDoDatum
	{
		get
		{
			return trvaniDoDatumField;
		}
		set
		{
			trvaniDoDatumField = value;
		}
	}

	public TrvaniDoTextType TrvaniDoText
	{
		get
		{
			return trvaniDoTextField;
		}
		set
		{
			trvaniDoTextField = value;
		}
	}
}
