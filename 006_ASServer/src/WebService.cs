/*
 * Abstract notification info exposing a web-service Type; Nazev defaults to NazevTypu.
 */
using System;

namespace ASServer
{
    public abstract class WebService: NotifInfo
    {
        public abstract Type WebServiceType { get;}

        public WebService()
        {
            Nazev ??= NazevTypu;
        }
    }
}
