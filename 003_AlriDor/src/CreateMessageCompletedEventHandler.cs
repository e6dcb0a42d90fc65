/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
public delegate void CreateMessageCompletedEventHandler(object sender, CreateMessageCompletedEventArgs e);
