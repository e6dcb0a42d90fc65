// Client and message of the SAP SI_zam_orgstru service (issue 6), in the form of the service
// contract beside it: MirotraSAP_WS sends the HRMD_A07 IDoc objects (E1PLOGI) through it.
namespace SapMirotra.SI_zam_orgstruService
{
    [System.ServiceModel.MessageContractAttribute(WrapperName="SI_zam_orgstru", WrapperNamespace="http://mirotra.cz/ksprofi/mzdy", IsWrapped=true)]
    public partial class SI_zam_orgstru1
    {
        /// <summary>
        /// IsWrapped=true puts the items inside the SI_zam_orgstru wrapper element in that
        /// namespace, while Namespace="" leaves the items unqualified; each array item becomes its
        /// own E1PLOGI element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("E1PLOGI")]
        public HRMD_A07E1PLOGI[] E1PLOGI;

        public SI_zam_orgstru1()
        {
        }

        public SI_zam_orgstru1(HRMD_A07E1PLOGI[] E1PLOGI)
        {
            // Keeps the caller's array reference, not a copy.
            this.E1PLOGI = E1PLOGI;
        }
    }

    public partial class SI_zam_orgstruClient : System.ServiceModel.ClientBase<SI_zam_orgstru>, SI_zam_orgstru
    {
        public SI_zam_orgstruClient()
        {
        }

        public SI_zam_orgstruClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public SI_zam_orgstruClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// This is the explicit contract implementation. The public overloads below reach it only
        /// through the interface cast, so every call goes through the channel that ClientBase
        /// opens.
        /// </summary>
        void SI_zam_orgstru.SI_zam_orgstru(SI_zam_orgstru1 request)
        {
            base.Channel.SI_zam_orgstru(request);
        }

        public void SI_zam_orgstru(HRMD_A07E1PLOGI[] E1PLOGI)
        {
            ((SI_zam_orgstru)(this)).SI_zam_orgstru(new SI_zam_orgstru1(E1PLOGI));
        }

        System.Threading.Tasks.Task SI_zam_orgstru.SI_zam_orgstruAsync(SI_zam_orgstru1 request)
        {
            return base.Channel.SI_zam_orgstruAsync(request);
        }

        public System.Threading.Tasks.Task SI_zam_orgstruAsync(HRMD_A07E1PLOGI[] E1PLOGI)
        {
            // Returns the channel's task without awaiting it, so a send failure appears only when
            // the caller awaits the task.
            return ((SI_zam_orgstru)(this)).SI_zam_orgstruAsync(new SI_zam_orgstru1(E1PLOGI));
        }
    }
}
