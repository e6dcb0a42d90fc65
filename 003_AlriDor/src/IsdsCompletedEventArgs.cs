// Event arguments of the data-box (ISDS) web-service proxy, in the form wsdl.exe gives them.
// The proxy itself is not part of this code; the *CompletedEventHandler delegates beside this
// file name these classes. Each carries the raw results of its call.

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
public abstract class IsdsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
{
    private object[] results;

    internal IsdsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(exception, cancelled, userState)
    {
        this.results = results;
    }

    /// <remarks/>
    public object[] Results
    {
        get
        {
            this.RaiseExceptionIfNecessary();
            return this.results;
        }
    }
}

/// <remarks/>
public partial class AuthenticateMessageCompletedEventArgs : IsdsCompletedEventArgs
{
    internal AuthenticateMessageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class ChangeISDSPasswordCompletedEventArgs : IsdsCompletedEventArgs
{
    internal ChangeISDSPasswordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class CheckDataBoxCompletedEventArgs : IsdsCompletedEventArgs
{
    internal CheckDataBoxCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class ConfirmDeliveryCompletedEventArgs : IsdsCompletedEventArgs
{
    internal ConfirmDeliveryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class CreateMessageCompletedEventArgs : IsdsCompletedEventArgs
{
    internal CreateMessageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class CreateMultipleMessageCompletedEventArgs : IsdsCompletedEventArgs
{
    internal CreateMultipleMessageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class DTInfoCompletedEventArgs : IsdsCompletedEventArgs
{
    internal DTInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class DataBoxCreditInfoCompletedEventArgs : IsdsCompletedEventArgs
{
    internal DataBoxCreditInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}


/// <remarks/>
public partial class EraseMessageCompletedEventArgs : IsdsCompletedEventArgs
{
    internal EraseMessageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class FindDataBox2CompletedEventArgs : IsdsCompletedEventArgs
{
    internal FindDataBox2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class FindDataBoxCompletedEventArgs : IsdsCompletedEventArgs
{
    internal FindDataBoxCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class FindPersonalDataBoxCompletedEventArgs : IsdsCompletedEventArgs
{
    internal FindPersonalDataBoxCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class GetDataBoxActivityStatusCompletedEventArgs : IsdsCompletedEventArgs
{
    internal GetDataBoxActivityStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class GetDataBoxListCompletedEventArgs : IsdsCompletedEventArgs
{
    internal GetDataBoxListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class GetDeliveryInfoCompletedEventArgs : IsdsCompletedEventArgs
{
    internal GetDeliveryInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class GetListOfReceivedMessagesCompletedEventArgs : IsdsCompletedEventArgs
{
    internal GetListOfReceivedMessagesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class GetListOfSentMessagesCompletedEventArgs : IsdsCompletedEventArgs
{
    internal GetListOfSentMessagesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class GetMessageAuthorCompletedEventArgs : IsdsCompletedEventArgs
{
    internal GetMessageAuthorCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class GetMessageStateChangesCompletedEventArgs : IsdsCompletedEventArgs
{
    internal GetMessageStateChangesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class GetOwnerInfoFromLogin2CompletedEventArgs : IsdsCompletedEventArgs
{
    internal GetOwnerInfoFromLogin2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class GetOwnerInfoFromLoginCompletedEventArgs : IsdsCompletedEventArgs
{
    internal GetOwnerInfoFromLoginCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class GetPasswordInfoCompletedEventArgs : IsdsCompletedEventArgs
{
    internal GetPasswordInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class GetSignedDeliveryInfoCompletedEventArgs : IsdsCompletedEventArgs
{
    internal GetSignedDeliveryInfoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class GetUserInfoFromLogin2CompletedEventArgs : IsdsCompletedEventArgs
{
    internal GetUserInfoFromLogin2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class GetUserInfoFromLoginCompletedEventArgs : IsdsCompletedEventArgs
{
    internal GetUserInfoFromLoginCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class ISDSSearch2CompletedEventArgs : IsdsCompletedEventArgs
{
    internal ISDSSearch2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}

/// <remarks/>
public partial class ISDSSearch3CompletedEventArgs : IsdsCompletedEventArgs
{
    internal ISDSSearch3CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState) { }
}
