/*
 * Settings bag for a transfer: endpoint, user credentials or token, log file location,
 * configuration file and two general-purpose strings. FilePath and FileName are marked obsolete.
 */
using System;

namespace AlriDor.Prenosy
{
    public class TransferParameters
    {
        public string Endpoint { get; set; }

        public string UserName { get; set; }
        public string Password { get; set; }

        [Obsolete("JN 18.5.2017 Již se nepoužívá.")]
        public string FilePath { get; set; }
        [Obsolete("JN 18.5.2017 Již se nepoužívá.")]
        public string FileName { get; set; }

        public string LogFilePath { get; set; }
        public string LogFileName { get; set; }

        public string ConfigFile { get; set; }

        public string Token { get; set; }

        public String String_1 { get; set; }
        public String String_2 { get; set; }
    }
}
