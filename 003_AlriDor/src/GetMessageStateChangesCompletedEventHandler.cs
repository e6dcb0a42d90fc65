/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
public delegate void GetMessageStateChangesCompletedEventHandler(object sender, GetMessageStateChangesCompletedEventArgs e);
