/*
 * Supplies expiry inputs: optional PlatnostDo and ReferencniDatum dates, a PlatnostDoSpec value
 * and a SysStav string.
 */
namespace AlriDor.Pozadavky
{
    using System;

    public class ExpiraceSettings
    {
        public DateTime? PlatnostDo { get; set; }

        public DateTime? ReferencniDatum { get; set; }

        public ExpiraceDatumSpec PlatnostDoSpec { get; set; }

        public string SysStav { get; set; }
    }
}
