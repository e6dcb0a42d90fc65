/*
 * Keyed channel entry whose ChannelType is set in code, not read from configuration.
 */
using System;
using System.Configuration;

namespace CSSZ.Configuration
{
    public class ChannelElement : CustomConfigurationElementBase
    {
        internal Type ChannelType { get; set; }

        public ChannelElement()
            : base()
        { }
    }
}
