using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using System.Reflection;


namespace BelnoTro
{
    /// <summary>
    /// RunInstaller(true) lets installutil find this class and run the installers it adds.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The service name comes from the ServiceName setting and falls back to "BelnoTro" when
        /// that setting is missing or empty. With a null user name and password, the install
        /// prompts for the account to run under.
        /// </summary>
        private void InitializeComponent()
        {
            String servicename = GetConfigurationValue("ServiceName", true);
            if (servicename == "")
            {
                servicename = "BelnoTro";
            }

            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "Slouží k přenosu, úpravám  dat z personálního systému VelbeRix firmy AlriDor  Vsetín a vazbě na další systémy. ";
            this.serviceInstaller1.DisplayName = servicename;
            this.serviceInstaller1.ServiceName = servicename;
            Console.Write("Jmeno sluzby je: " + servicename + "\r\n");
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});

        }

        private string GetConfigurationValue(string key, bool allowMissingKey)
        {

            // The config file is opened from this assembly's location, so the service's own
            // .config is read and not the config of the installing host.
            Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

            // Try to access the specified setting from the appSettings section
            if (config.AppSettings.Settings[key] != null)
            {
                return config.AppSettings.Settings[key].Value;
            }
            else
            {
                // If the key is missing and missing keys are allowed, an empty string is returned,
                // which triggers the default name.
                if (!allowMissingKey)
                {
                    // Throw an exception if the specified setting doesn't exist
                    throw new IndexOutOfRangeException("Settings collection does not contain the requested key: " + key);
                }
                else
                {
                    // Return an empty string
                    return "";
                }
            }
        }


    }
}
