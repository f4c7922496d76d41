/*
 * Collects one program's registry data in three ordered passes over a shared DataToCollect. First
 * each requested key is expanded in place into its whole subkey tree. Then every key in that grown
 * list is reopened and its values are turned into export-style strings. Finally those values go to
 * RegFileCreator. Callers read the results through GetCollectedData.
 */
using System;
using System.Collections.Generic;
using SupportCollector.DataHelper;
using Microsoft.Win32;
using System.IO;
using System.Text;


namespace SupportCollector.DataHelper
{
    using SupportCollector.DataHelper.TypeHelper;

    /// <summary>
    /// Expands the requested keys into all their subkeys, reads their values as plain strings and
    /// writes them into one .reg.txt file per program.
    /// </summary>
    class RegistryCollectorHelper
    {
        /// <summary>
        /// The registry list held here is extended by AddRegistrySubKeys, so the caller's list
        /// grows too.
        /// </summary>
        DataToCollect m_data;
        /// <summary>
        /// Starts with empty lists and strings, so callers see empty rather than null members
        /// before CollectRegistry runs.
        /// </summary>
        CollectedData m_collectedData = new CollectedData
        {
            files = new List<CollectableFile>(),
            registry = new List<IReg>(),
            registryFile = "",
            program = ""
        };

        public RegistryCollectorHelper(DataToCollect data)
        {
            m_data = data;
        }

        /// <summary>
        /// Values are read only for keys already in m_data.registry, so expansion must run first,
        /// and the file is written from the finished values list.
        /// </summary>
        public void CollectRegistry()
        {
            AddRegistrySubKeys();
            CollectRegistryValues();
            WriteRegistryFile();
        }

        private void WriteRegistryFile()
        {
            RegFileCreator creator = new RegFileCreator();
            creator.CreateFile(m_data.outputDirectory, m_data.program, m_collectedData.registry);

            // Must match the name RegFileCreator uses when given the same directory and program.
            m_collectedData.registryFile = Path.Combine(m_data.outputDirectory, String.Format("Reg_{0}.reg.txt", m_data.program));
        }

        private void AddRegistrySubKeys()
        {
            // Iterates a copy because AddSubKeysRecursivly appends to m_data.registry during the
            // loop.
            List<IReg> subKeys = new List<IReg>(m_data.registry);
            foreach (IReg key in subKeys)
            {
                // The path is relative to the hive: m_path "SOFTWARE\Foo" and m_name "Bar" give
                // "SOFTWARE\Foo\Bar".
                string registryPath = Path.Combine(key.m_path, key.m_name);
                RegistryKey baseKey = null;

                try
                {
                    baseKey = key.m_baseHive.OpenSubKey(registryPath);
                }
                catch (Exception e)
                {
                    // An exception skips only this key, after it is logged; a missing key (null)
                    // is logged at info level below.
                    Logger.WriteError(String.Format("{0}: Could not open Registry Key {1} ({2})", this.ToString(), registryPath, e.Message));                   
                    continue;
                }

                if (baseKey == null)
                {
                    Logger.WriteInfo(String.Format("{0}: Could not open Registry Key {1}", this.ToString(), registryPath));
                    continue;
                }

                AddSubKeysRecursivly(key.m_baseHive, baseKey);
                baseKey.Close();
            }
        }

        private void AddSubKeysRecursivly(RegistryKey baseHive, RegistryKey key)
        {
            foreach (string subKeyName in key.GetSubKeyNames())
            {
                // key.Name starts with the hive name, and cutting through the first backslash
                // leaves the hive-relative path, so "HKEY_LOCAL_MACHINE\SOFTWARE\Foo" becomes
                // "SOFTWARE\Foo".
                RegKey subKey = new RegKey(subKeyName, key.Name.Substring(key.Name.IndexOf('\\') + 1));
                subKey.m_baseHive = baseHive;
                // Added keys are values only in the next pass; each expanded key adds its whole
                // subtree to m_data.registry.
                m_data.registry.Add(subKey);
                using (RegistryKey regSubKey = key.OpenSubKey(subKeyName))
                {
                    // Depth-first: a subkey's children are appended right after it, before its
                    // next sibling.
                    AddSubKeysRecursivly(baseHive, regSubKey);
                }
            }
        }

        private void CollectRegistryValues()
        {
            // Covers the requested keys and every added subkey; keys that cannot be opened are
            // skipped without logging.
            foreach (IReg key in m_data.registry)
            {
                string registryPath = Path.Combine(key.m_path, key.m_name);
                RegistryKey baseKey = key.m_baseHive.OpenSubKey(registryPath);
                if (baseKey == null)
                {
                    continue;
                }
                foreach (string valueName in baseKey.GetValueNames())
                {
                    // Values are stored in export form: DWORDs in hex, binary and multi-string values
                    // as their comma-separated bytes; no blacklist is applied here.
                    object data = baseKey.GetValue(valueName);
                    if (data is int)
                    {
                        // Lowercase hex without padding: 255 gives "ff" and -1 gives "ffffffff".
                        data = ((int)data).ToString("x");
                    }
                    else if (data is byte[])
                    {
                        // Bytes 0x0A, 0xFF become "0a,ff".
                        data = BitConverter.ToString((byte[])data).Replace('-', ',').ToLower();
                    }
                    else if (data is string[])
                    {
                        // The strings are joined with NUL, given a double-NUL end and encoded as
                        // UTF-16LE, so {"a","b"} becomes "61,00,00,00,62,00,00,00,00,00".
                        data = BitConverter.ToString(Encoding.Unicode.GetBytes(String.Join("\0", (string[])data) + "\0\0")).Replace('-', ',').ToLower();
                    }
                    // Other data, such as a QWORD, keeps its ToString form.
                    RegValue value = new RegValue(valueName, data.ToString(), ConvertRegistryKind(baseKey.GetValueKind(valueName)));
                    m_collectedData.registry.Add(value);
                }
                baseKey.Close();
            }
        }

        /// <summary>
        /// Only four kinds have a matching RegKeyType; all others map to UNDEFINED.
        /// </summary>
        private RegKeyType ConvertRegistryKind(RegistryValueKind registryValueKind)
        {
            switch (registryValueKind)
            {
                case RegistryValueKind.Binary:
                    return RegKeyType.REG_BINARY;
                case RegistryValueKind.DWord:
                    return RegKeyType.REG_DWORD;
                case RegistryValueKind.MultiString:
                    return RegKeyType.REG_MULTI_SZ;
                case RegistryValueKind.String:
                    return RegKeyType.REG_SZ;
                default:
                    return RegKeyType.UNDEFINED;
            }
        }

        /// <summary>
        /// Returns the live instance, so later collection changes what callers already hold.
        /// </summary>
        public CollectedData GetCollectedData()
        {
            return m_collectedData;
        }

    }
}
