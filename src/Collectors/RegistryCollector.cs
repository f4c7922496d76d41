/*
 * Copies registry subtrees for a set of program names into a tree of RegKey and RegValue objects
 * for a support report. StartCollecting looks up every program name under each configured
 * LocalMachine path and then each CurrentUser path. It reads each key found with all its subkeys
 * and appends one RegKey per hit to m_AllTVRegistryData, which GetCollectedData wraps into the
 * model. Values are turned into text according to their kind. A value whose full path or bare name
 * appears in the embedded RegistryBlacklist resources is masked.
 */
using SupportCollector.CollectorReturnModels;
using SupportCollector.DataHelper;
using SupportCollector.Language;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Resources;
using Microsoft.Win32;
using System.Reflection;
using System.IO;

namespace SupportCollector.Collectors
{
    class RegistryCollector : Collector
    {
        private String[] m_registrySearchPathsLocalMachine;
        private String[] m_registrySearchPathsCurrentUser;
        private String[] m_searchProgramms;
        private List<IReg> m_AllTVRegistryData = new List<IReg>();
        /// <summary>
        /// GetString returns null for names not in the blacklist; any non-null string, whatever its
        /// content, masks the value.
        /// </summary>
        private SingleAssemblyComponentResourceManager m_resManager = new SingleAssemblyComponentResourceManager(@"SupportCollector.Resources.RegistryBlacklist", Assembly.GetExecutingAssembly());

        /// <summary>
        /// All three arrays must be non-null, because String.Join throws on a null array before
        /// they are stored.
        /// </summary>
        public RegistryCollector(String[] p_registrySearchPathsLocalMachine, String[] p_registrySearchPathsCurrentUser, String[] p_searchProgramms)
        {
            Logger.WriteInfo(String.Format("########## {0} ##########", this.ToString()));
            Logger.WriteInfo(String.Format("{0}: SearchPaths LocalMachine: {1}", this.ToString(), String.Join(", ", p_registrySearchPathsLocalMachine)));
            Logger.WriteInfo(String.Format("{0}: SearchPaths CurrentUser: {1}", this.ToString(), String.Join(", ", p_registrySearchPathsCurrentUser)));
            Logger.WriteInfo(String.Format("{0}: Search Programms: {1}", this.ToString(), String.Join(", ", p_searchProgramms)));
            m_registrySearchPathsLocalMachine = p_registrySearchPathsLocalMachine;
            m_registrySearchPathsCurrentUser = p_registrySearchPathsCurrentUser;
            m_searchProgramms = p_searchProgramms;
        }

        public override String ToString()
        {
            return "RegistryCollector";
        }

        public override Type GetType()
        {
            return typeof(RegistryCollectorModel);
        }

        public override void StartCollecting()
        {
            Logger.WriteInfo(String.Format("{0}: Start collecting", this.ToString()));
            ReadRegistryPaths();
            Logger.WriteInfo(String.Format("{0}: End collecting", this.ToString()));
        }

        public override CollectorModel GetCollectedData()
        {
            return new RegistryCollectorModel(m_AllTVRegistryData);
        }

        private void ReadRegistryPaths()
        {
            try
            {
                // Program names form the outer loop, so results are grouped per program, with
                // LocalMachine hits before CurrentUser hits. A path lacking either key is skipped
                // silently. One try surrounds the whole loop, so any exception ends the scan but
                // keeps the keys already added.
                foreach (String programName in m_searchProgramms)
                {
                    // Local Machine Search
                    foreach (String path in m_registrySearchPathsLocalMachine)
                    {
                        Logger.WriteInfo(String.Format("{0}: Collect LocalMachine Registrydata in '{1}' for {2}", this.ToString(), path, programName));
                        RegistryKey regKey = Registry.LocalMachine.OpenSubKey(path);
                        if (regKey != null)
                        {
                            RegistryKey subKey = regKey.OpenSubKey(programName);
                            if (subKey != null)
                            {
                                RegKey tvRegistry = ReadRegistry(subKey, programName);
                                subKey.Close();
                                m_AllTVRegistryData.Add(tvRegistry);
                                Logger.WriteInfo(String.Format("{0}: Collected RegKey {1} with {2} subkeys", this.ToString(), tvRegistry.ToString(), tvRegistry.m_subKeys.Count));
                            }
                            regKey.Close();
                        }
                    }

                    // Current User Search
                    foreach (String path in m_registrySearchPathsCurrentUser)
                    {
                        Logger.WriteInfo(String.Format("{0}: Collect CurrentUser Registrydata in '{1}' for {2}", this.ToString(), path, programName));
                        RegistryKey pathKey = Registry.CurrentUser.OpenSubKey(path);
                        RegistryKey regKey = pathKey == null ? null : pathKey.OpenSubKey(programName);
                        if (programName == "Blizz" && regKey != null)
                        {
                            // For this program only its MachineFallback subkey is read.
                            RegistryKey programKey = regKey;
                            regKey = programKey.OpenSubKey("MachineFallback");
                            programKey.Close();
                        }
                        if (pathKey != null)
                        {
                            pathKey.Close();
                        }

                        if (regKey != null)
                        {
                            RegKey tvRegistry = ReadRegistry(regKey, programName);
                            regKey.Close();
                            m_AllTVRegistryData.Add(tvRegistry);
                            Logger.WriteInfo(String.Format("{0}: Collected RegKey {1} with {2} subkeys", this.ToString(), tvRegistry.ToString(), tvRegistry.m_subKeys.Count));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(String.Format("{0}: Error in Collecting Registrydata ({1})", this.ToString(), e.ToString()));
            }

        }

        /// <summary>
        /// Recurses through every subkey with no depth limit; the subkeys it opens are closed again.
        /// </summary>
        private RegKey ReadRegistry(RegistryKey p_regKey, String p_subKeyName)
        {
            RegKey key = new RegKey(p_subKeyName,p_regKey.Name);

            foreach (String valueName in p_regKey.GetValueNames())
            {
                RegKeyType type;
                String value;
                GetRegistryKeyTypeValue(out type, out value, p_regKey, valueName);
                RegValue regValue = new RegValue(valueName, value, type);
                // Path.Combine joins the key's full name and the value name with a backslash, e.g.
                // HKEY_CURRENT_USER\Software\X and "Name" give HKEY_CURRENT_USER\Software\X\Name.
                // The blacklist can list such a full path, or just a value name to mask it under
                // every key.
                String path = Path.Combine(p_regKey.Name, valueName);
                
                if (m_resManager.GetString(path) != null || m_resManager.GetString(valueName) != null)
                {
                    // Only the value text is replaced; the value's name and type stay visible.
                    regValue.m_value = "___PRIVATE___";
                }

                key.AddEntry(regValue);
            }

            foreach (String subKeyName in p_regKey.GetSubKeyNames())
            {
                using (RegistryKey regSubKey = p_regKey.OpenSubKey(subKeyName))
                {
                    RegKey subKey = ReadRegistry(regSubKey, subKeyName);
                    key.AddEntry(subKey);
                }
            }

            return key;
        }

        /// <summary>
        /// Converts a value to text according to its RegistryValueKind name. A DWord becomes
        /// lowercase hex without padding, e.g. 255 gives "ff" and -1 gives "ffffffff". Kinds not
        /// listed here, such as QWord or ExpandString, fall to UNDEFINED with plain ToString. An
        /// ExpandString arrives already expanded, because GetValue expands environment variables by
        /// default.
        /// </summary>
        private void GetRegistryKeyTypeValue(out RegKeyType p_type, out String p_value, RegistryKey p_regkey, String p_valueName)
        {
            if (p_regkey.GetValueKind(p_valueName).ToString().CompareTo("DWord") == 0)
            {
                p_type = RegKeyType.REG_DWORD;
                p_value = Convert.ToInt32(p_regkey.GetValue(p_valueName).ToString()).ToString("x");
            }
            else if (p_regkey.GetValueKind(p_valueName).ToString().CompareTo("Binary") == 0)
            {
                byte[] valueByte = (byte[])p_regkey.GetValue(p_valueName);
                // An empty binary value gives an empty string.
                String value = "";
                Boolean isFirst = true;
                foreach (byte i in valueByte)
                {
                    if (isFirst){ isFirst = false;}
                    else{value += ",";}

                    // Each byte prints as two hex digits, e.g. {1, 171} becomes "01,ab".
                    value += i.ToString("x2");
                }
                p_type = RegKeyType.REG_BINARY;
                p_value = value;

            }
            else if (p_regkey.GetValueKind(p_valueName).ToString().CompareTo("String") == 0)
            {
                p_type = RegKeyType.REG_SZ;
                p_value = p_regkey.GetValue(p_valueName).ToString();
            }
            else if (p_regkey.GetValueKind(p_valueName).ToString().CompareTo("MultiString") == 0)
            {
                String value = "";
                foreach (String multiStringValue in (String[])p_regkey.GetValue(p_valueName))
                {
                    foreach (char c in multiStringValue)
                    {
                        // Each character becomes its two UTF-16 bytes, low byte first, and each
                        // string ends with a 00,00 terminator.
                        value += String.Format("{0:x2},{1:x2},", c & 0xFF, c >> 8);
                    }
                    value += "00,00,";
                }
                // The final 00,00 closes the whole list, so {"ab"} gives
                // "61,00,62,00,00,00,00,00". An empty array gives "" with no terminator.
                if (value.Length > 0) value += "00,00";
                p_type = RegKeyType.REG_MULTI_SZ;
                p_value = value;
            }
            else
            {
                p_type = RegKeyType.UNDEFINED;
                p_value = p_regkey.GetValue(p_valueName).ToString();
            }
        }
    }
}
