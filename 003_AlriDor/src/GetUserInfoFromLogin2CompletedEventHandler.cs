/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
public delegate void GetUserInfoFromLogin2CompletedEventHandler(object sender, GetUserInfoFromLogin2CompletedEventArgs e);
