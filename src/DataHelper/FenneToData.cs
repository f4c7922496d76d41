/*
 * Holds what was gathered for one installation, such as registry entries, log file paths and
 * output file paths, and extracts a few named registry values from the registry tree.
 * FindImportantData walks each top-level entry depth-first. Values whose names appear in the
 * search list go into importantData, with DWORD values converted to text, and the install
 * directory is taken from the InstallationDirectory or Path values.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SupportCollector.DataHelper
{
    public class FenneToData
    {
        private List<IReg> m_registryKeys = new List<IReg>();
        private List<String> m_logFiles = new List<String>();
        private List<String> m_logFilesInAppdata = new List<String>();
        private List<String> m_installLogs = new List<String>();
        private List<String> m_regFiles = new List<String>();
        private Dictionary<String, String> m_importantData = new Dictionary<String, String>();
        /// <summary>
        /// Names are compared exactly and case-sensitively against each value's name.
        /// </summary>
        private String[] m_searchImportData = new String[] { "ClientID", "Version", "InstallationDirectory", "Path", "LicenseType", "Proxy_IP" };

        public String m_programm { get; set; }
        /// <summary>
        /// RouterConnectionsHelper drops the first seven characters of this text and looks for the
        /// newest major version in the rest, so a non-null value must be at least seven characters
        /// long.
        /// </summary>
        public String m_version { get; set; }
        public String m_InstallDir { get; set; }
        public String m_tempDirectory { get; set; }
        /// <summary>
        /// Set by RouterConnectionsHelper to the path of the file it wrote for this installation;
        /// left null when no router was found.
        /// </summary>
        public String m_LastRouterConnections { get; set; }
        public String m_LastRouterConnectionsInAppData { get; set; }
        public String m_LastRouterConnectionsKeepAlive { get; set; }
        public String m_LastRouterConnectionsInKeepAliveAppData { get; set; }

        public List<IReg> registryKeys
        {
            get { return m_registryKeys; }
            set { m_registryKeys = value; }
        }

        public List<String> regFiles
        {
            get { return m_regFiles; }
            set { m_regFiles = value; }
        }

        public List<String> logFiles
        {
            get { return m_logFiles; }
            set { m_logFiles = value; }
        }

        public List<String> logFilesInAppdata
        {
            get { return m_logFilesInAppdata; }
            set { m_logFilesInAppdata = value; }
        }

        public List<String> installLogs
        {
            get { return m_installLogs; }
            set { m_installLogs = value; }
        }

        public Dictionary<String, String> importantData
        {
            get { return m_importantData; }
            set { m_importantData = value; }
        }

        public void FindImportantData()
        {
            foreach (IReg child in registryKeys)
            {
                FindImportantRegistryEntries(child);
            }
        }

        private void FindImportantRegistryEntries(IReg p_registryEntry)
        {
            // Keys are only descended into; only non-key entries are compared with the search
            // list.
            if (p_registryEntry.IsRegKey())
            {
                foreach (IReg child in p_registryEntry.m_subKeys)
                {
                    FindImportantRegistryEntries(child);
                }
            }
            else
            {
                foreach (String entry in m_searchImportData)
                {
                    if (p_registryEntry.m_name == entry)
                    {
                        // The first value found for a name wins, in list order and depth-first, so
                        // later duplicates are ignored.
                        if (!m_importantData.ContainsKey(entry))
                        {
                            String value = p_registryEntry.m_value;
                            if (p_registryEntry.m_type == RegKeyType.REG_DWORD)
                            {
                                // DWORD values are stored as hex text, for example "1a" becomes
                                // 26. int.Parse throws on non-hex text, and values above
                                // 0x7FFFFFFF turn negative, so the value is written unsigned.
                                int val = int.Parse(p_registryEntry.m_value, System.Globalization.NumberStyles.HexNumber);
                                if (p_registryEntry.m_name == "LicenseType")
                                {
                                    value = Helper.GetLicenseType(val);
                                }
                                else
                                {
                                    // For example stored text "ffffffff" parses to -1 and is
                                    // written as "4294967295".
                                    value = ((uint)val).ToString();
                                }
                            }
                            m_importantData.Add(entry, value);
                        }
                        // Unlike importantData this runs for every match, so the last
                        // InstallationDirectory or Path value seen wins, and it keeps the raw
                        // text.
                        if ((p_registryEntry.m_name == "InstallationDirectory") || (p_registryEntry.m_name == "Path"))
                        {
                            m_InstallDir = p_registryEntry.m_value;
                        }
                    }
                }
            }
        }
    }
}
