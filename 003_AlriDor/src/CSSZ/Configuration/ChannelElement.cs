using System;
using System.Configuration;
using CSSZ.Channels;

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
