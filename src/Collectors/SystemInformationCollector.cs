/*
 * Gathers operating-system facts, the service list and the installed-hotfix list for the support
 * bundle. The constructor creates a "WindowsHotfixes" subfolder, registers the service warning
 * rule and fills the map from output keys to Win32_OperatingSystem properties. StartCollecting
 * then queries WMI, fills m_OSInformations and m_services, and runs wmic to write an HTML hotfix
 * table. GetCollectedData passes these results and the hotfix file path to a
 * SystemInformationCollectorModel. An error outside the per-property handling stops all later
 * sections, while a services or hotfix error only ends its own section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Diagnostics;
using SupportCollector.CollectorReturnModels;
using SupportCollector.DataHelper;
using System.Globalization;

namespace SupportCollector.Collectors
{
    class SystemInformationCollector : Collector
    {
        /// <summary>
        /// 60000 ms, the time limit for the wmic hotfix run.
        /// </summary>
        private static int PROCESS_EXIT_TIMEOUT = 60000;
        private readonly string m_hotfixDumpLocation;
        private const string m_hotfixDumpFileName = "WindowsHotfixes.html";
        private string m_hotfixDumpPath;
        /// <summary>
        /// Maps a service name to the start mode that counts as a warning; only seclogon set to
        /// Disabled is registered. Being a Dictionary, it allows one mode per service name.
        /// </summary>
        public Dictionary<string, string> m_ServiceWarning = new Dictionary<string, string>();

        public Dictionary<string, string> m_OSInformations = new Dictionary<string, string>(); //all informations that we want to collect 
        public Services m_services = new Services(); //warning about services

        /// <summary>
        /// The key is the name used in the output and the value is the Win32_OperatingSystem
        /// property to read. Locale and LocalDateTime are converted and stored under other keys.
        /// </summary>
        private Dictionary<string, string> m_searchProperties = new Dictionary<string, string>(); // maps data for wmi query 

        public SystemInformationCollector(String p_tmpFilePath)
        {
            Logger.WriteInfo(string.Format("########## {0} ##########", this.ToString()));
            m_hotfixDumpLocation = Path.Combine(p_tmpFilePath, "WindowsHotfixes");
            if (!Directory.Exists(m_hotfixDumpLocation))
            {
                Directory.CreateDirectory(m_hotfixDumpLocation);
            }
            m_ServiceWarning.Add("seclogon", "Disabled");
            SetSearchProperties();
        }

        public override String ToString()
        {
            return "SystemInformationCollector";
        }

        private void SetSearchProperties()
        {
            m_searchProperties.Add("OS", "Caption");
            m_searchProperties.Add("Architecture", "OSArchitecture");
            m_searchProperties.Add("CountryCode", "CountryCode");
            m_searchProperties.Add("ServicePack", "CSDVersion");
            m_searchProperties.Add("ComputerName", "CSName");
            m_searchProperties.Add("Locale", "Locale");
            m_searchProperties.Add("LocalDateTime", "LocalDateTime");
        }

        public override void StartCollecting()
        {
            Logger.WriteInfo(String.Format("{0}: Start collecting", this.ToString()));
            CollectInformation();
            Logger.WriteInfo(String.Format("{0}: End collecting", this.ToString()));
        }

        public override  CollectorModel GetCollectedData()
        {
            // m_hotfixDumpPath stays null until CollectInformation reaches the hotfix step.
            return new SystemInformationCollectorModel(m_OSInformations, m_services, m_hotfixDumpPath);
        }

        public override Type GetType()
        {
            return typeof(SystemInformationCollectorModel);
        }

        private void CollectInformation()
        {
            try
            {
                Logger.WriteInfo(String.Format("{0}: collect OS informations", this.ToString()));

                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");

                // Each property is read inside its own try, so one missing or unconvertible
                // property records fallback text under its key while the others are still read.
                foreach (ManagementObject info in searcher.Get())
                {
                    foreach (KeyValuePair<string, string> entry in m_searchProperties)
                    {
                        try
                        {

                            switch (entry.Key)
                            {

                                case "Locale":
                                    // Locale arrives as a hexadecimal LCID string. For example,
                                    // "0409" is parsed as 0x409 = 1033, and that culture's display
                                    // name is stored under the key "Language".
                                    string hexLocale = info[entry.Value].ToString();
                                    int localeId = Convert.ToInt32(hexLocale, 16);
                                    CultureInfo ci = new CultureInfo(localeId);
                                    m_OSInformations.Add("Language", ci.DisplayName);
                                    break;

                                case "LocalDateTime":
                                    string datetime = info[entry.Value].ToString();
                                    // WMI datetime looks like "yyyyMMddHHmmss.ffffff+UUU" with the
                                    // UTC offset in minutes; e.g. "20200101120000.000000+060"
                                    // gives offset 1 and sign "+", and "+330" gives 5:30, position
                                    // 21 being the sign character.
                                    string[] dt_split = datetime.Split(new char[] { '+', '-' }, 3);
                                    // The first split part holds the date and time and the second
                                    // the offset digits. Only the digits after the sign are
                                    // parsed, so the offset here is never negative, and the sign
                                    // is taken separately below.
                                    int offset = int.Parse(dt_split[1]);
                                    string utcOffset = (offset / 60).ToString() + (offset % 60 == 0 ? "" : ":" + (offset % 60).ToString("00"));
                                    string sign = datetime.Substring(21, 1);
                                    // The fraction format expects exactly six digits, which
                                    // matches the part before the sign. The value is stored under
                                    // "LocaleDateTime" as the time, then day-month-year, then the
                                    // UTC offset.
                                    DateTime dt = DateTime.ParseExact(dt_split[0], "yyyyMMddHHmmss.ffffff", null);
                                    m_OSInformations.Add("LocaleDateTime", dt.ToString("HH:mm:ss dd-MM-yyyy") + " (UTC" + sign + utcOffset + ")");
                                    break;
                                default:
                                    m_OSInformations.Add(entry.Key, info[entry.Value].ToString());
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                            // On failure the fallback text is stored under the map key itself. A
                            // failed Locale therefore appears as "Locale" rather than "Language",
                            // and a failed LocalDateTime as "LocalDateTime".
                            m_OSInformations.Add(entry.Key, "On this OS it is not possible to load this WMI information!");
                            Logger.WriteWarn(string.Format("{0}: not possible to load WMI information '{1}' on this OS", this.ToString(), entry.Key));
                        }
                    }
                }
                if (Helper.GetWinVersion() < Helper.WinVersion.Win7) //Workaround fuer Win-Versionen unter Win7
                {
                    searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem");

                    foreach (ManagementObject info in searcher.Get())
                    {
                        try
                        {
                            // The indexer overwrites the Architecture value, including any
                            // fallback text. If SystemType cannot be read, the empty catch keeps
                            // the earlier value.
                            m_OSInformations["Architecture"] = info["SystemType"].ToString();
                        }
                        catch (Exception)
                        { }
                    }
                }
                //================================SERVICES================================
                try
                {
                    Logger.WriteInfo(String.Format("{0}: collect Services", this.ToString()));

                    ManagementObjectSearcher wqlServices =
                            new ManagementObjectSearcher("root\\CIMV2",
                            "SELECT * FROM Win32_Service");

                    // Properties are read with ToString, so a service lacking any of these values
                    // throws and ends the loop; services added before that stay in m_services.
                    foreach (ManagementObject service in wqlServices.Get())
                    {
                        ServiceObj serviceObj = new ServiceObj();
                        serviceObj.name = service["Name"].ToString();
                        serviceObj.caption = service["Caption"].ToString();
                        serviceObj.startUpMode = service["StartMode"].ToString();

                        // Started is compared with its text form "True"; any other value counts as
                        // not started.
                        bool started = bool.TrueString.Equals(service["Started"].ToString());
                        bool warning = false;
                        if (started)
                        {
                            serviceObj.isStarted = "Started";
                        }
                        else
                        {
                            serviceObj.isStarted = "Not started";
                        }
                        // Example: seclogon with StartMode "Disabled" matches the only rule
                        // exactly, which raises warn by one and flags the service; the same
                        // service set to "Manual" is not flagged.
                        foreach (KeyValuePair<string, string> entry in m_ServiceWarning) //for all entries in the warning map
                        {
                            if (serviceObj.startUpMode == entry.Value && serviceObj.name == entry.Key) //check if entry is in the service-object
                            {
                                m_services.warn++; // is so it is an warning and has to been marked
                                warning = true;
                            }
                        }
                        m_services.service.Add(serviceObj, warning);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteError(String.Format("{0}: Error in collecting Services ({1})", this.ToString(), ex.ToString()));
                }

                //================================HOTFIXES================================
                try
                {
                    Logger.WriteInfo(String.Format("{0}: collect Hotfixes", this.ToString()));
                    // The path is set before wmic runs, so GetCollectedData reports it even if the
                    // run fails and no file is written.
                    m_hotfixDumpPath = Path.Combine(m_hotfixDumpLocation, m_hotfixDumpFileName);
                    using (Process proc = new Process())
                    {
                        // Tells wmic to write the full hotfix list as an HTML table to the dump
                        // path, with the path in single quotes.
                        string arguments = "/output:'" + m_hotfixDumpPath + "' qfe list full /format:htable";
                        ProcessStartInfo si = new ProcessStartInfo("wmic", arguments);
                        si.CreateNoWindow = true;
                        si.WindowStyle = ProcessWindowStyle.Hidden;
                        si.UseShellExecute = true;
                        proc.StartInfo = si;
                        proc.Start();
                        // On timeout the process is killed; in either case the using block
                        // disposes it.
                        if (!proc.WaitForExit(PROCESS_EXIT_TIMEOUT))
                        {
                            Logger.WriteError(string.Format("{0}: Hotfix-collection process didn't finish in the given time, so it was shut down", this.ToString()));
                            proc.Kill();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteError(String.Format("{0}: Error in collecting Hotfixes ({1})", this.ToString(), ex.ToString()));
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(String.Format("{0}: Error in collecting Systeminformation ({1})", this.ToString(), ex.ToString()));
            }
        }
    }
}
