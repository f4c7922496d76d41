/*
 * Reads the installed-program list from two uninstall registry paths under HKEY_LOCAL_MACHINE,
 * whose exact paths come from resource strings, and writes each list to its own text file in the
 * temporary folder. The constructor makes sure that folder exists. StartCollecting then fills
 * m_installedPrograms32 and m_installedPrograms64 and writes the files, and GetCollectedData hands
 * the same two lists to a SoftwareCollectorModel. StartCollecting must therefore run before
 * GetCollectedData, or the model receives empty lists. Collection errors are logged rather than
 * thrown, both for each registry entry and for the run as a whole.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using SupportCollector.CollectorReturnModels;
using SupportCollector.DataHelper;
using SupportCollector.Properties;

namespace SupportCollector.Collectors
{
    class SoftwareCollector : Collector
    {
        /// <summary>
        /// Program entries found under the first uninstall path, kept sorted by program name. If
        /// that path yields nothing, the entries from the second path are moved here before the
        /// files are written.
        /// </summary>
        private List<SoftwareData> m_installedPrograms32 = new List<SoftwareData>();
        /// <summary>
        /// Entries from the second uninstall path. This list is emptied when its entries are moved
        /// into the first list.
        /// </summary>
        private List<SoftwareData> m_installedPrograms64 = new List<SoftwareData>();

        /// <summary>
        /// Folder that receives both text files; the constructor creates it if it is missing.
        /// </summary>
        private String m_tmpFilePath;
        /// <summary>
        /// Both files are written on a successful run, the second one possibly for an empty list.
        /// </summary>
        private static String m_filename32 = "InstalledSoftware32.txt";
        private static String m_filename64 = "InstalledSoftware64.txt";

        public SoftwareCollector(String p_tmpFilePath)
        {
            Logger.WriteInfo(String.Format("########## {0} ##########", this.ToString()));
            m_tmpFilePath = p_tmpFilePath;
            if (!Directory.Exists(m_tmpFilePath))
            {
                Directory.CreateDirectory(m_tmpFilePath);
            }
        }

        public override String ToString()
        {
            return "SoftwareCollector";
        }

        public override void StartCollecting()
        {
            Logger.WriteInfo(String.Format("{0}: Start collecting", this.ToString()));
            CollectSystemInfo();
            Logger.WriteInfo(String.Format("{0}: End collecting", this.ToString()));
        }

        /// <summary>
        /// Two passes run the same steps over two registry paths, each feeding its own list; after
        /// both passes the lists may be merged and are then written out. Any exception outside the
        /// per-key handling, such as a failure writing a file, ends the run and is logged, and
        /// whatever was already collected stays in the lists.
        /// </summary>
        private void CollectSystemInfo()
        {
            try
            {
                Logger.WriteInfo(String.Format("{0}: collect 32-bit Software", this.ToString()));

                // A null result means the path does not exist on this machine, so the pass is
                // skipped and its list stays empty.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(Resources.REGISTRY_SOFTWARE_UNINSTALL);
                if (rk != null)
                {
                    String[] keyNames = rk.GetSubKeyNames();
                    if (keyNames != null)
                    {
                        foreach (String s in keyNames)
                        {
                            // The try covers one subkey at a time, so an unreadable entry is
                            // logged and the remaining entries are still read.
                            try
                            {
                                if (s == null)
                                {
                                    continue;
                                }
                                RegistryKey key = rk.OpenSubKey(s);

                                if (key == null)
                                {
                                    continue;
                                }
                                Object displayName = key.GetValue("DisplayName");
                                Object displayVersion = key.GetValue("DisplayVersion");
                                // The cast throws when DisplayName holds a non-string value such
                                // as a number; the catch below then logs the error and the entry
                                // is not listed.
                                String name = (String)displayName;
                                // Entries without DisplayName fall back to QuitDisplayName. If
                                // both are missing, the entry is not listed at all.
                                if (name == null)
                                {
                                    name = (String)key.GetValue("QuitDisplayName");
                                }
                                key.Close();
                                String version = (String)displayVersion;
                                // A missing version is shown as "-", so every listed entry carries
                                // a version text.
                                if (version == null)
                                {
                                    version = "-";
                                }
                                if (name != null)
                                {
                                    SoftwareData data = new SoftwareData();
                                    data.m_programname = name;
                                    data.m_version = version;
                                    m_installedPrograms32.Add(data);
                                }
                                // The list is re-sorted by name with culture-sensitive string
                                // comparison after each subkey. Names are never null here, because
                                // only non-null names are added.
                                m_installedPrograms32.Sort(
                                    (SoftwareData d1, SoftwareData d2) => d1.m_programname.CompareTo(d2.m_programname));
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteError(String.Format("{0}: Error opening regkey (x86) ({1})", this.ToString(), ex.ToString()));
                            }
                        }
                    }
                    rk.Close();
                }

                Logger.WriteInfo(String.Format("{0}: collect 64-bit Software", this.ToString()));
                // The second pass repeats the steps of the first, differing only in the registry
                // path, the target list and the error text.
                rk = Registry.LocalMachine.OpenSubKey(Resources.REGISTRY_SOFTWARE_UNINSTALL_X64);
                if (rk != null)
                {
                    String[] keyNames = rk.GetSubKeyNames();
                    if (keyNames != null)
                    {
                        foreach (String s in keyNames)
                        {
                            try
                            {
                                if (s == null)
                                {
                                    continue;
                                }
                                RegistryKey key = rk.OpenSubKey(s);

                                if (key == null)
                                {
                                    continue;
                                }
                                Object displayName = key.GetValue("DisplayName");
                                Object displayVersion = key.GetValue("DisplayVersion");
                                String name = (String)displayName;
                                if (name == null)
                                {
                                    name = (String)key.GetValue("QuitDisplayName");
                                }
                                key.Close();
                                String version = (String)displayVersion;
                                if (version == null)
                                {
                                    version = "-";
                                }
                                if (name != null)
                                {
                                    SoftwareData data = new SoftwareData();
                                    data.m_programname = name;
                                    data.m_version = version;
                                    m_installedPrograms64.Add(data);
                                }
                                m_installedPrograms64.Sort(
                                    (SoftwareData d1, SoftwareData d2) => d1.m_programname.CompareTo(d2.m_programname));
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteError(String.Format("{0}: Error opening regkey (x64) ({1})", this.ToString(), ex.ToString()));
                            }
                        }
                    }
                    rk.Close();
                }

                //reassign to match the user's normal expectations
                if (m_installedPrograms32.Count == 0)
                {
                    // Example: if the first path yields 0 entries and the second yields 120, all
                    // 120 move into the first list and the second list becomes empty. The first
                    // file then holds all of them, and the second file is written with no entries.
                    // The moved entries keep the sort order of the second list.
                    m_installedPrograms32.AddRange(m_installedPrograms64);
                    m_installedPrograms64.Clear();
                }
                TextFileCreator txtFileCreator = new TextFileCreator();
                txtFileCreator.CreateFile(m_tmpFilePath, m_filename32, m_installedPrograms32);
                txtFileCreator.CreateFile(m_tmpFilePath, m_filename64, m_installedPrograms64);
            }
            catch (Exception ex)
            {
                Logger.WriteError(String.Format("{0}: Error in collecting installed Software ({1})", this.ToString(), ex.ToString()));
            }
        }

        /// <summary>
        /// Passes the collector's own list objects to the model, so the model sees the results of
        /// the last StartCollecting run.
        /// </summary>
        public override CollectorModel GetCollectedData()
        {
            return new SoftwareCollectorModel(m_installedPrograms32, m_installedPrograms64);
        }

        /// <summary>
        /// Reports the type of the model that GetCollectedData produces, not the collector's own
        /// type.
        /// </summary>
        public override Type GetType()
        {
            return typeof(SoftwareCollectorModel);
        }
    }
}
