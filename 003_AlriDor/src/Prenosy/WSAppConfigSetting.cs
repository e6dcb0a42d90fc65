/*
 * Reads settings from a configuration file at a given path instead of the running application's
 * own file, using a mapped exe configuration with no user-level files. AppSettings is loaded on
 * first access and cached. The WCF lookups reopen the file on every call, so they reflect its
 * current content. ResolveBinding builds a ready binding object from a named binding
 * configuration. ResolveEndpoint finds the client endpoint that uses a given binding
 * configuration, so the two can be combined to set up a client from the file.
 */
using System;
using System.Configuration;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace AlriDor.Prenosy
{
    public class WSAppConfigSetting
    {

        private string _Path = string.Empty;
        public WSAppConfigSetting(string aPath)
        {
            _Path = aPath;
        }
        private KeyValueConfigurationCollection _AppSettings;
        public KeyValueConfigurationCollection AppSettings
        {
            get
            {
                if (this._AppSettings == null)
                {
                    // Loaded only once per instance, so later edits to the file's appSettings are
                    // not seen through this property.
                    this._AppSettings = this._GetAppSettings();
                }
                return this._AppSettings;
            }
        }


        private System.Configuration.Configuration _GetConfigurationObject()
        {
            ExeConfigurationFileMap oExeConfigurationFileMap = new ExeConfigurationFileMap();
            oExeConfigurationFileMap.ExeConfigFilename = this._Path;
            // Each call opens the file again; nothing is cached here.
            return ConfigurationManager.OpenMappedExeConfiguration(oExeConfigurationFileMap, ConfigurationUserLevel.None);

        }

        private BindingsSection _GetBindingsSection()
        {
            System.Configuration.Configuration oConfiguration = _GetConfigurationObject();
            System.ServiceModel.Configuration.ServiceModelSectionGroup oSectionGroup
                = ServiceModelSectionGroup.GetSectionGroup(oConfiguration);

            return oSectionGroup.Bindings;
        }

        private BehaviorsSection _GetBehaviorsSection()
        {
            System.Configuration.Configuration oConfiguration = _GetConfigurationObject();
            ServiceModelSectionGroup oSectionGroup
                = ServiceModelSectionGroup.GetSectionGroup(oConfiguration);

            return oSectionGroup.Behaviors;
        }

        private ClientSection _GetClientSection()
        {
            System.Configuration.Configuration oConfiguration = _GetConfigurationObject();
            System.ServiceModel.Configuration.ServiceModelSectionGroup oSectionGroup
                = ServiceModelSectionGroup.GetSectionGroup(oConfiguration);

            return oSectionGroup.Client;
        }

        private KeyValueConfigurationCollection _GetAppSettings()
        {
            System.Configuration.Configuration config = _GetConfigurationObject();
            // The chain leads back to the same mapped configuration, so these are the appSettings
            // entries of the file at _Path.
            return config.AppSettings.CurrentConfiguration.AppSettings.Settings;
        }
        /// <summary>
        /// Walks every binding section type, such as basicHttpBinding, and its named
        /// configurations. The first configuration whose name matches exactly, case included,
        /// becomes a binding: an instance of the section's binding type with the configured values
        /// applied. Returns null when no name matches.
        /// </summary>
        public Binding ResolveBinding(string aName)
        {
            BindingsSection oBindingsSection = this._GetBindingsSection();
            foreach (BindingCollectionElement oBindingCollectionElement in oBindingsSection.BindingCollections)
            {
                if (oBindingCollectionElement.ConfiguredBindings.Count > 0)
                {
                    foreach (IBindingConfigurationElement oBindingConfiguration
                        in oBindingCollectionElement.ConfiguredBindings)
                    {
                        if (oBindingConfiguration.Name == aName)
                        {
                            Binding newBinding = (Binding)Activator.CreateInstance(oBindingCollectionElement.BindingType);
                            newBinding.Name = oBindingConfiguration.Name;

                            oBindingConfiguration.ApplyConfiguration(newBinding);
                            return newBinding;
                        }
                    }
                }
            }
            return null;

        }
        /// <summary>
        /// Returns the first client endpoint, in file order, whose bindingConfiguration attribute
        /// equals the argument exactly, or null if none does. The endpoint's address and contract
        /// come with the returned element.
        /// </summary>
        public ChannelEndpointElement ResolveEndpoint(string aBindingConfiguration)
        {
            ClientSection oClientSection = this._GetClientSection();

            foreach (ChannelEndpointElement oCEE in oClientSection.Endpoints)
            {
                if (oCEE.BindingConfiguration == aBindingConfiguration)
                {
                    return oCEE;
                }
            }
            return null;
        }
    }
}
