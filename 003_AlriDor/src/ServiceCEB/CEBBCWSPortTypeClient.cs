namespace ServiceCEB
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CEBBCWSPortTypeClient : System.ServiceModel.ClientBase<CEBBCWSPortType>, CEBBCWSPortType
    {

        public CEBBCWSPortTypeClient()
        {
        }

        public CEBBCWSPortTypeClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public CEBBCWSPortTypeClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public CEBBCWSPortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public CEBBCWSPortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ServiceCEB.GetDownloadFileList_v2Response ServiceCEB.CEBBCWSPortType.GetDownloadFileList_v2(ServiceCEB.GetDownloadFileList_v2Request request)
        {
            return base.Channel.GetDownloadFileList_v2(request);
        }

        public ServiceCEB.GetDownloadFileListResponse_v2 GetDownloadFileList_v2(ServiceCEB.GetDownloadFileListRequest_v2 GetDownloadFileListRequest_v2)
        {
            ServiceCEB.GetDownloadFileList_v2Request inValue = new ServiceCEB.GetDownloadFileList_v2Request();
            inValue.GetDownloadFileListRequest_v2 = GetDownloadFileListRequest_v2;
            ServiceCEB.GetDownloadFileList_v2Response retVal = ((ServiceCEB.CEBBCWSPortType)(this)).GetDownloadFileList_v2(inValue);
            return retVal.GetDownloadFileListResponse_v2;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ServiceCEB.GetDownloadFileList_v2Response> ServiceCEB.CEBBCWSPortType.GetDownloadFileList_v2Async(ServiceCEB.GetDownloadFileList_v2Request request)
        {
            return base.Channel.GetDownloadFileList_v2Async(request);
        }

        public System.Threading.Tasks.Task<ServiceCEB.GetDownloadFileList_v2Response> GetDownloadFileList_v2Async(ServiceCEB.GetDownloadFileListRequest_v2 GetDownloadFileListRequest_v2)
        {
            ServiceCEB.GetDownloadFileList_v2Request inValue = new ServiceCEB.GetDownloadFileList_v2Request();
            inValue.GetDownloadFileListRequest_v2 = GetDownloadFileListRequest_v2;
            return ((ServiceCEB.CEBBCWSPortType)(this)).GetDownloadFileList_v2Async(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ServiceCEB.GetDownloadFileList_v3Response ServiceCEB.CEBBCWSPortType.GetDownloadFileList_v3(ServiceCEB.GetDownloadFileList_v3Request request)
        {
            return base.Channel.GetDownloadFileList_v3(request);
        }

        public ServiceCEB.GetDownloadFileListResponse_v3 GetDownloadFileList_v3(ServiceCEB.GetDownloadFileListRequest_v3 GetDownloadFileListRequest_v3)
        {
            ServiceCEB.GetDownloadFileList_v3Request inValue = new ServiceCEB.GetDownloadFileList_v3Request();
            inValue.GetDownloadFileListRequest_v3 = GetDownloadFileListRequest_v3;
            ServiceCEB.GetDownloadFileList_v3Response retVal = ((ServiceCEB.CEBBCWSPortType)(this)).GetDownloadFileList_v3(inValue);
            return retVal.GetDownloadFileListResponse_v3;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ServiceCEB.GetDownloadFileList_v3Response> ServiceCEB.CEBBCWSPortType.GetDownloadFileList_v3Async(ServiceCEB.GetDownloadFileList_v3Request request)
        {
            return base.Channel.GetDownloadFileList_v3Async(request);
        }

        public System.Threading.Tasks.Task<ServiceCEB.GetDownloadFileList_v3Response> GetDownloadFileList_v3Async(ServiceCEB.GetDownloadFileListRequest_v3 GetDownloadFileListRequest_v3)
        {
            ServiceCEB.GetDownloadFileList_v3Request inValue = new ServiceCEB.GetDownloadFileList_v3Request();
            inValue.GetDownloadFileListRequest_v3 = GetDownloadFileListRequest_v3;
            return ((ServiceCEB.CEBBCWSPortType)(this)).GetDownloadFileList_v3Async(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ServiceCEB.GetDownloadFileList_v4Response ServiceCEB.CEBBCWSPortType.GetDownloadFileList_v4(ServiceCEB.GetDownloadFileList_v4Request request)
        {
            return base.Channel.GetDownloadFileList_v4(request);
        }

        public ServiceCEB.GetDownloadFileListResponse_v4 GetDownloadFileList_v4(ServiceCEB.GetDownloadFileListRequest_v4 GetDownloadFileListRequest_v4)
        {
            ServiceCEB.GetDownloadFileList_v4Request inValue = new ServiceCEB.GetDownloadFileList_v4Request();
            inValue.GetDownloadFileListRequest_v4 = GetDownloadFileListRequest_v4;
            ServiceCEB.GetDownloadFileList_v4Response retVal = ((ServiceCEB.CEBBCWSPortType)(this)).GetDownloadFileList_v4(inValue);
            return retVal.GetDownloadFileListResponse_v4;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ServiceCEB.GetDownloadFileList_v4Response> ServiceCEB.CEBBCWSPortType.GetDownloadFileList_v4Async(ServiceCEB.GetDownloadFileList_v4Request request)
        {
            return base.Channel.GetDownloadFileList_v4Async(request);
        }

        public System.Threading.Tasks.Task<ServiceCEB.GetDownloadFileList_v4Response> GetDownloadFileList_v4Async(ServiceCEB.GetDownloadFileListRequest_v4 GetDownloadFileListRequest_v4)
        {
            ServiceCEB.GetDownloadFileList_v4Request inValue = new ServiceCEB.GetDownloadFileList_v4Request();
            inValue.GetDownloadFileListRequest_v4 = GetDownloadFileListRequest_v4;
            return ((ServiceCEB.CEBBCWSPortType)(this)).GetDownloadFileList_v4Async(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ServiceCEB.StartUploadFileList_v1Response ServiceCEB.CEBBCWSPortType.StartUploadFileList_v1(ServiceCEB.StartUploadFileList_v1Request request)
        {
            return base.Channel.StartUploadFileList_v1(request);
        }

        public ServiceCEB.StartUploadFileListResponse_v1 StartUploadFileList_v1(ServiceCEB.StartUploadFileListRequest_v1 StartUploadFileListRequest_v1)
        {
            ServiceCEB.StartUploadFileList_v1Request inValue = new ServiceCEB.StartUploadFileList_v1Request();
            inValue.StartUploadFileListRequest_v1 = StartUploadFileListRequest_v1;
            ServiceCEB.StartUploadFileList_v1Response retVal = ((ServiceCEB.CEBBCWSPortType)(this)).StartUploadFileList_v1(inValue);
            return retVal.StartUploadFileListResponse_v1;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ServiceCEB.StartUploadFileList_v1Response> ServiceCEB.CEBBCWSPortType.StartUploadFileList_v1Async(ServiceCEB.StartUploadFileList_v1Request request)
        {
            return base.Channel.StartUploadFileList_v1Async(request);
        }

        public System.Threading.Tasks.Task<ServiceCEB.StartUploadFileList_v1Response> StartUploadFileList_v1Async(ServiceCEB.StartUploadFileListRequest_v1 StartUploadFileListRequest_v1)
        {
            ServiceCEB.StartUploadFileList_v1Request inValue = new ServiceCEB.StartUploadFileList_v1Request();
            inValue.StartUploadFileListRequest_v1 = StartUploadFileListRequest_v1;
            return ((ServiceCEB.CEBBCWSPortType)(this)).StartUploadFileList_v1Async(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ServiceCEB.StartUploadFileList_v2Response ServiceCEB.CEBBCWSPortType.StartUploadFileList_v2(ServiceCEB.StartUploadFileList_v2Request request)
        {
            return base.Channel.StartUploadFileList_v2(request);
        }

        public ServiceCEB.StartUploadFileListResponse_v2 StartUploadFileList_v2(ServiceCEB.StartUploadFileListRequest_v2 StartUploadFileListRequest_v2)
        {
            ServiceCEB.StartUploadFileList_v2Request inValue = new ServiceCEB.StartUploadFileList_v2Request();
            inValue.StartUploadFileListRequest_v2 = StartUploadFileListRequest_v2;
            ServiceCEB.StartUploadFileList_v2Response retVal = ((ServiceCEB.CEBBCWSPortType)(this)).StartUploadFileList_v2(inValue);
            return retVal.StartUploadFileListResponse_v2;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ServiceCEB.StartUploadFileList_v2Response> ServiceCEB.CEBBCWSPortType.StartUploadFileList_v2Async(ServiceCEB.StartUploadFileList_v2Request request)
        {
            return base.Channel.StartUploadFileList_v2Async(request);
        }

        public System.Threading.Tasks.Task<ServiceCEB.StartUploadFileList_v2Response> StartUploadFileList_v2Async(ServiceCEB.StartUploadFileListRequest_v2 StartUploadFileListRequest_v2)
        {
            ServiceCEB.StartUploadFileList_v2Request inValue = new ServiceCEB.StartUploadFileList_v2Request();
            inValue.StartUploadFileListRequest_v2 = StartUploadFileListRequest_v2;
            return ((ServiceCEB.CEBBCWSPortType)(this)).StartUploadFileList_v2Async(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ServiceCEB.StartUploadFileList_v3Response ServiceCEB.CEBBCWSPortType.StartUploadFileList_v3(ServiceCEB.StartUploadFileList_v3Request request)
        {
            return base.Channel.StartUploadFileList_v3(request);
        }

        public ServiceCEB.StartUploadFileListResponse_v3 StartUploadFileList_v3(ServiceCEB.StartUploadFileListRequest_v3 StartUploadFileListRequest_v3)
        {
            ServiceCEB.StartUploadFileList_v3Request inValue = new ServiceCEB.StartUploadFileList_v3Request();
            inValue.StartUploadFileListRequest_v3 = StartUploadFileListRequest_v3;
            ServiceCEB.StartUploadFileList_v3Response retVal = ((ServiceCEB.CEBBCWSPortType)(this)).StartUploadFileList_v3(inValue);
            return retVal.StartUploadFileListResponse_v3;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ServiceCEB.StartUploadFileList_v3Response> ServiceCEB.CEBBCWSPortType.StartUploadFileList_v3Async(ServiceCEB.StartUploadFileList_v3Request request)
        {
            return base.Channel.StartUploadFileList_v3Async(request);
        }

        public System.Threading.Tasks.Task<ServiceCEB.StartUploadFileList_v3Response> StartUploadFileList_v3Async(ServiceCEB.StartUploadFileListRequest_v3 StartUploadFileListRequest_v3)
        {
            ServiceCEB.StartUploadFileList_v3Request inValue = new ServiceCEB.StartUploadFileList_v3Request();
            inValue.StartUploadFileListRequest_v3 = StartUploadFileListRequest_v3;
            return ((ServiceCEB.CEBBCWSPortType)(this)).StartUploadFileList_v3Async(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ServiceCEB.FinishUploadFileList_v1Response ServiceCEB.CEBBCWSPortType.FinishUploadFileList_v1(ServiceCEB.FinishUploadFileList_v1Request request)
        {
            return base.Channel.FinishUploadFileList_v1(request);
        }

        public ServiceCEB.FinishUploadFileListResponse_v1 FinishUploadFileList_v1(ServiceCEB.FinishUploadFileListRequest_v1 FinishUploadFileListRequest_v1)
        {
            ServiceCEB.FinishUploadFileList_v1Request inValue = new ServiceCEB.FinishUploadFileList_v1Request();
            inValue.FinishUploadFileListRequest_v1 = FinishUploadFileListRequest_v1;
            ServiceCEB.FinishUploadFileList_v1Response retVal = ((ServiceCEB.CEBBCWSPortType)(this)).FinishUploadFileList_v1(inValue);
            return retVal.FinishUploadFileListResponse_v1;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ServiceCEB.FinishUploadFileList_v1Response> ServiceCEB.CEBBCWSPortType.FinishUploadFileList_v1Async(ServiceCEB.FinishUploadFileList_v1Request request)
        {
            return base.Channel.FinishUploadFileList_v1Async(request);
        }

        public System.Threading.Tasks.Task<ServiceCEB.FinishUploadFileList_v1Response> FinishUploadFileList_v1Async(ServiceCEB.FinishUploadFileListRequest_v1 FinishUploadFileListRequest_v1)
        {
            ServiceCEB.FinishUploadFileList_v1Request inValue = new ServiceCEB.FinishUploadFileList_v1Request();
            inValue.FinishUploadFileListRequest_v1 = FinishUploadFileListRequest_v1;
            return ((ServiceCEB.CEBBCWSPortType)(this)).FinishUploadFileList_v1Async(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ServiceCEB.FinishUploadFileList_v2Response ServiceCEB.CEBBCWSPortType.FinishUploadFileList_v2(ServiceCEB.FinishUploadFileList_v2Request request)
        {
            return base.Channel.FinishUploadFileList_v2(request);
        }

        public ServiceCEB.FinishUploadFileListResponse_v2 FinishUploadFileList_v2(ServiceCEB.FinishUploadFileListRequest_v2 FinishUploadFileListRequest_v2)
        {
            ServiceCEB.FinishUploadFileList_v2Request inValue = new ServiceCEB.FinishUploadFileList_v2Request();
            inValue.FinishUploadFileListRequest_v2 = FinishUploadFileListRequest_v2;
            ServiceCEB.FinishUploadFileList_v2Response retVal = ((ServiceCEB.CEBBCWSPortType)(this)).FinishUploadFileList_v2(inValue);
            return retVal.FinishUploadFileListResponse_v2;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ServiceCEB.FinishUploadFileList_v2Response> ServiceCEB.CEBBCWSPortType.FinishUploadFileList_v2Async(ServiceCEB.FinishUploadFileList_v2Request request)
        {
            return base.Channel.FinishUploadFileList_v2Async(request);
        }

        public System.Threading.Tasks.Task<ServiceCEB.FinishUploadFileList_v2Response> FinishUploadFileList_v2Async(ServiceCEB.FinishUploadFileListRequest_v2 FinishUploadFileListRequest_v2)
        {
            ServiceCEB.FinishUploadFileList_v2Request inValue = new ServiceCEB.FinishUploadFileList_v2Request();
            inValue.FinishUploadFileListRequest_v2 = FinishUploadFileListRequest_v2;
            return ((ServiceCEB.CEBBCWSPortType)(this)).FinishUploadFileList_v2Async(inValue);
        }
    }
}
