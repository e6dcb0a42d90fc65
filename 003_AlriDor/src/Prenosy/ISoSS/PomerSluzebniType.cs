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
public class PomerSluzebniType
{
	private PomerSluzebniVznikDatumType vznikDatumField;

	private PomerSluzebniTypType typField;

	private TrvaniDoDatumType trvaniDoDatumField;

	private TrvaniDoTextType trvaniDoTextField;

	public PomerSluzebniVznikDatumType VznikDatum
	{
		get
		{
			return vznikDatumField;
		}
		set
		{
			vznikDatumField = value;
		}
	}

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
