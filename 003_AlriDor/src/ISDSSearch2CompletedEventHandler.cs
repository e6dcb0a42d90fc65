/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
public delegate void ISDSSearch2CompletedEventHandler(object sender, ISDSSearch2CompletedEventArgs e);
