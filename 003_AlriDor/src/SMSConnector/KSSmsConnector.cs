/*
 * Sends an SMS through either SMSConnectorTMobile or SMSConnectorO2. It first requires that the
 * SMS_NOTIFIKACE extension is active or that the current customer is BLANKYT or ALRIDOR; otherwise
 * both overloads throw. The string overload takes a number and returns nothing. The decimal
 * overload takes os_cislo and returns the provider's bool result. Without explicit credentials, a
 * non-empty CertOtiskSMS parameter selects O2 and an empty one selects T-Mobile.
 */
using System;
using AlriDor.Obecne;
using AlriDor.Data;
using AlriDor.Exceptions;

namespace AlriDor.SMSConnector
{
    public class KSSmsConnector
    {
        [AlriDor.Obecne.PBProxyMethod()]
        public static void Send(string cislo, string text_zpravy,
            string appID = null, string certThumbprint = null, string password = null)
        {
            // The three blocks below are independent, not else-if. With an empty appID the
            // parameter picks one provider; then a non-empty password also calls T-Mobile and a
            // non-empty certThumbprint also calls O2, so one call can go out through more than one
            // route.
            if (Globals.RAActive("SMS_NOTIFIKACE") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                //Výchozí je T-Mobile
                if(string.IsNullOrEmpty(appID))
                {
                    // ToUpper does not change whether the trimmed value is empty, so only the
                    // presence of the parameter decides here.
                    if (string.IsNullOrEmpty(Parametry.ParametrCti("CertOtiskSMS").Trim().ToUpper()))
                        SMSConnectorTMobile.Send(cislo, text_zpravy, appID, password);
                    else
                        SMSConnectorO2.Send(cislo, text_zpravy, appID, certThumbprint);
                }
                if (!string.IsNullOrEmpty(password))
                {
                    SMSConnectorTMobile.Send(cislo, text_zpravy, appID, password);
                }
                if (!string.IsNullOrEmpty(certThumbprint))
                {
                    SMSConnectorO2.Send(cislo, text_zpravy, appID, certThumbprint);
                }
            }
            else
                throw new Exception("Rozšíření aplikace SMS Notifikace není aktivováno");            
        }

        [PBProxyMethod()]
        public static bool Send(decimal os_cislo, string text_zpravy,
            string appID = null, string certThumbprint = null, string password = null)
        {
            if (Globals.RAActive("SMS_NOTIFIKACE") || Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR"))
            {
                //Výchozí je T-Mobile
                if (string.IsNullOrEmpty(appID) && string.IsNullOrEmpty(certThumbprint) && string.IsNullOrEmpty(password))
                {
                    if (string.IsNullOrEmpty(Parametry.ParametrCti("CertOtiskSMS").Trim()))
                        return SMSConnectorTMobile.Send(os_cislo, text_zpravy, appID, password);
                    else
                        return SMSConnectorO2.Send(os_cislo, text_zpravy, appID, certThumbprint);
                }
                else
                {
                    if (!string.IsNullOrEmpty(certThumbprint))
                    {
                        return SMSConnectorO2.Send(os_cislo, text_zpravy, appID, certThumbprint);
                    }
                    else
                    {
                        return SMSConnectorTMobile.Send(os_cislo, text_zpravy, appID, password);
                    }
                }
            }
            else
                throw new NoticeException("Rozšíření aplikace SMS Notifikace není aktivováno"); 
        }
    }
}
