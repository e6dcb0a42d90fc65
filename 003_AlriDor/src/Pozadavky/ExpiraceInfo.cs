/*
 * Reports an expiry result as an Expiroval flag, optional PlatnostDo and ReferencniDatum dates, an
 * optional PlatnostDoSpec and a Message.
 */
namespace AlriDor.Pozadavky
{
    using System;

    public class ExpiraceInfo
    {
        public bool Expiroval { get; set; }

        public DateTime? PlatnostDo { get; set; }

        public ExpiraceDatumSpec? PlatnostDoSpec { get; set; }

        public DateTime? ReferencniDatum { get; set; }

        public string Message { get; set; }
    }
}
