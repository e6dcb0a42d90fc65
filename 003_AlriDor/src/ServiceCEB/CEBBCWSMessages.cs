// Message contracts of the CEBBCWS service (issue 6): the request and response wrappers that
// CEBBCWSPortType and its client hand to WCF, each carrying one body element of the operation.
namespace ServiceCEB
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetDownloadFileList_v2Request
    {
        /// <summary>
        /// IsWrapped=false puts this single member directly into the SOAP body as the
        /// GetDownloadFileListRequest_v2 element in the operation's namespace, with no wrapper
        /// element named after the operation.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/GetDownloadFileList_v2", Order=0)]
        public GetDownloadFileListRequest_v2 GetDownloadFileListRequest_v2;

        /// <summary>
        /// This public parameterless constructor lets the message be created before the field is
        /// set. Until then the field is null.
        /// </summary>
        public GetDownloadFileList_v2Request()
        {
        }

        public GetDownloadFileList_v2Request(GetDownloadFileListRequest_v2 GetDownloadFileListRequest_v2)
        {
            // Stores the caller's reference as given, with no copy and no null check.
            this.GetDownloadFileListRequest_v2 = GetDownloadFileListRequest_v2;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetDownloadFileList_v2Response
    {
        /// <summary>
        /// When a reply is read, this field is filled from the body element whose name is the
        /// field's name and whose namespace is the one given here.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/GetDownloadFileList_v2", Order=0)]
        public GetDownloadFileListResponse_v2 GetDownloadFileListResponse_v2;

        public GetDownloadFileList_v2Response()
        {
        }

        /// <summary>
        /// Lets a response object be built in code with its body already set.
        /// </summary>
        public GetDownloadFileList_v2Response(GetDownloadFileListResponse_v2 GetDownloadFileListResponse_v2)
        {
            this.GetDownloadFileListResponse_v2 = GetDownloadFileListResponse_v2;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetDownloadFileList_v3Request
    {
        /// <summary>
        /// The namespace ends in the operation and version. A v3 body element therefore differs
        /// from v2 in both its name suffix and its namespace, and changing either stops it matching
        /// the service's element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/GetDownloadFileList_v3", Order=0)]
        public GetDownloadFileListRequest_v3 GetDownloadFileListRequest_v3;

        public GetDownloadFileList_v3Request()
        {
        }

        public GetDownloadFileList_v3Request(GetDownloadFileListRequest_v3 GetDownloadFileListRequest_v3)
        {
            // This constructor is the only place in the class that sets the body, and it passes
            // the v3 request object through unchanged.
            this.GetDownloadFileListRequest_v3 = GetDownloadFileListRequest_v3;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetDownloadFileList_v3Response
    {
        /// <summary>
        /// Order=0 is the only body position used in these messages. A second body member would
        /// need its own Order value to fix where it is written.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/GetDownloadFileList_v3", Order=0)]
        public GetDownloadFileListResponse_v3 GetDownloadFileListResponse_v3;

        public GetDownloadFileList_v3Response()
        {
        }

        public GetDownloadFileList_v3Response(GetDownloadFileListResponse_v3 GetDownloadFileListResponse_v3)
        {
            // Keeps the given v3 response as it is; nothing is validated here.
            this.GetDownloadFileListResponse_v3 = GetDownloadFileListResponse_v3;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetDownloadFileList_v4Request
    {
        /// <summary>
        /// The v4 request uses the same unwrapped, single-element layout, in the
        /// GetDownloadFileList_v4 namespace. Its request type is a separate class from v2 and v3.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/GetDownloadFileList_v4", Order=0)]
        public GetDownloadFileListRequest_v4 GetDownloadFileListRequest_v4;

        public GetDownloadFileList_v4Request()
        {
        }

        public GetDownloadFileList_v4Request(GetDownloadFileListRequest_v4 GetDownloadFileListRequest_v4)
        {
            // Holds a reference to the caller's v4 request object, so changes made to it before
            // sending show up in the message.
            this.GetDownloadFileListRequest_v4 = GetDownloadFileListRequest_v4;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetDownloadFileList_v4Response
    {
        /// <summary>
        /// The response field name and the namespace together decide which body element is read for
        /// v4, so renaming the field changes the expected element name.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/GetDownloadFileList_v4", Order=0)]
        public GetDownloadFileListResponse_v4 GetDownloadFileListResponse_v4;

        public GetDownloadFileList_v4Response()
        {
        }

        /// <summary>
        /// Sets the v4 response body directly. A null argument leaves the message without a body
        /// value.
        /// </summary>
        public GetDownloadFileList_v4Response(GetDownloadFileListResponse_v4 GetDownloadFileListResponse_v4)
        {
            this.GetDownloadFileListResponse_v4 = GetDownloadFileListResponse_v4;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class StartUploadFileList_v1Request
    {
        /// <summary>
        /// StartUploadFileList is a different operation from GetDownloadFileList and has its own
        /// namespace per version, starting here with v1.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/StartUploadFileList_v1", Order=0)]
        public StartUploadFileListRequest_v1 StartUploadFileListRequest_v1;

        public StartUploadFileList_v1Request()
        {
        }

        public StartUploadFileList_v1Request(StartUploadFileListRequest_v1 StartUploadFileListRequest_v1)
        {
            // Stores the v1 start-upload request as given.
            this.StartUploadFileListRequest_v1 = StartUploadFileListRequest_v1;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class StartUploadFileList_v1Response
    {
        /// <summary>
        /// Filled from the StartUploadFileListResponse_v1 element in the v1 namespace when a reply
        /// arrives.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/StartUploadFileList_v1", Order=0)]
        public StartUploadFileListResponse_v1 StartUploadFileListResponse_v1;

        public StartUploadFileList_v1Response()
        {
        }

        public StartUploadFileList_v1Response(StartUploadFileListResponse_v1 StartUploadFileListResponse_v1)
        {
            this.StartUploadFileListResponse_v1 = StartUploadFileListResponse_v1;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class StartUploadFileList_v2Request
    {
        /// <summary>
        /// The v2 start-upload body differs from v1 only through its type, element name and
        /// namespace; the message layout is the same.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/StartUploadFileList_v2", Order=0)]
        public StartUploadFileListRequest_v2 StartUploadFileListRequest_v2;

        public StartUploadFileList_v2Request()
        {
        }

        public StartUploadFileList_v2Request(StartUploadFileListRequest_v2 StartUploadFileListRequest_v2)
        {
            // Keeps the caller's v2 request reference without copying it.
            this.StartUploadFileListRequest_v2 = StartUploadFileListRequest_v2;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class StartUploadFileList_v2Response
    {
        /// <summary>
        /// The namespace must match the service's v2 element exactly, or the body is not recognized
        /// as this field.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/StartUploadFileList_v2", Order=0)]
        public StartUploadFileListResponse_v2 StartUploadFileListResponse_v2;

        public StartUploadFileList_v2Response()
        {
        }

        public StartUploadFileList_v2Response(StartUploadFileListResponse_v2 StartUploadFileListResponse_v2)
        {
            this.StartUploadFileListResponse_v2 = StartUploadFileListResponse_v2;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class StartUploadFileList_v3Request
    {
        /// <summary>
        /// The v3 start-upload request goes out as the single, unwrapped body element
        /// StartUploadFileListRequest_v3.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/StartUploadFileList_v3", Order=0)]
        public StartUploadFileListRequest_v3 StartUploadFileListRequest_v3;

        public StartUploadFileList_v3Request()
        {
        }

        public StartUploadFileList_v3Request(StartUploadFileListRequest_v3 StartUploadFileListRequest_v3)
        {
            // Stores the reference, so the same request object can be reused or changed by the
            // caller before the call.
            this.StartUploadFileListRequest_v3 = StartUploadFileListRequest_v3;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class StartUploadFileList_v3Response
    {
        /// <summary>
        /// Read from the v3 response element. Until a reply sets it, or the constructor below does,
        /// it stays null.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/StartUploadFileList_v3", Order=0)]
        public StartUploadFileListResponse_v3 StartUploadFileListResponse_v3;

        public StartUploadFileList_v3Response()
        {
        }

        public StartUploadFileList_v3Response(StartUploadFileListResponse_v3 StartUploadFileListResponse_v3)
        {
            this.StartUploadFileListResponse_v3 = StartUploadFileListResponse_v3;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class FinishUploadFileList_v1Request
    {
        /// <summary>
        /// FinishUploadFileList has its own versions and namespaces, separate from the start-upload
        /// messages.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/FinishUploadFileList_v1", Order=0)]
        public FinishUploadFileListRequest_v1 FinishUploadFileListRequest_v1;

        public FinishUploadFileList_v1Request()
        {
        }

        public FinishUploadFileList_v1Request(FinishUploadFileListRequest_v1 FinishUploadFileListRequest_v1)
        {
            // Passes the v1 finish-upload request through unchanged.
            this.FinishUploadFileListRequest_v1 = FinishUploadFileListRequest_v1;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class FinishUploadFileList_v1Response
    {
        /// <summary>
        /// Filled from the FinishUploadFileListResponse_v1 element of the v1 finish namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/FinishUploadFileList_v1", Order=0)]
        public FinishUploadFileListResponse_v1 FinishUploadFileListResponse_v1;

        public FinishUploadFileList_v1Response()
        {
        }

        public FinishUploadFileList_v1Response(FinishUploadFileListResponse_v1 FinishUploadFileListResponse_v1)
        {
            this.FinishUploadFileListResponse_v1 = FinishUploadFileListResponse_v1;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class FinishUploadFileList_v2Request
    {
        /// <summary>
        /// The v2 finish-upload request uses the same single-member, unwrapped layout as every
        /// message in this file.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/FinishUploadFileList_v2", Order=0)]
        public FinishUploadFileListRequest_v2 FinishUploadFileListRequest_v2;

        public FinishUploadFileList_v2Request()
        {
        }

        public FinishUploadFileList_v2Request(FinishUploadFileListRequest_v2 FinishUploadFileListRequest_v2)
        {
            // Stores the given v2 request reference; nothing is checked here.
            this.FinishUploadFileListRequest_v2 = FinishUploadFileListRequest_v2;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class FinishUploadFileList_v2Response
    {
        /// <summary>
        /// Read from the v2 finish response element, which is matched by this field's name and this
        /// namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ceb-bc.dalnevio.cz/CEBBCWS/FinishUploadFileList_v2", Order=0)]
        public FinishUploadFileListResponse_v2 FinishUploadFileListResponse_v2;

        public FinishUploadFileList_v2Response()
        {
        }

        public FinishUploadFileList_v2Response(FinishUploadFileListResponse_v2 FinishUploadFileListResponse_v2)
        {
            // Keeps the v2 response object as given, so code that builds a reply by hand gets back
            // the same instance.
            this.FinishUploadFileListResponse_v2 = FinishUploadFileListResponse_v2;
        }
    }
}
