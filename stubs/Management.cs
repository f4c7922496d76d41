// Stand-in for System.Management (WMI, a Windows service): only what SystemInformationCollector and
// NetworkCollector call. A query answers the WQL class it names from this machine's own data:
// /etc/os-release, the current culture and clock, systemd's unit files, the running processes and
// System.Net.NetworkInformation. A property this machine has no answer for is null, as WMI gives null.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// One instance of a WMI class: its properties by name.
    /// </summary>
    public class ManagementObject
    {
        private Dictionary<string, object> m_properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get
            {
                object value;
                m_properties.TryGetValue(propertyName, out value);
                return value;
            }
            internal set { m_properties[propertyName] = value; }
        }
    }

    /// <summary>
    /// The instances a query returned.
    /// </summary>
    public class ManagementObjectCollection
    {
        private List<ManagementObject> m_objects;

        internal ManagementObjectCollection(List<ManagementObject> p_objects)
        {
            m_objects = p_objects;
        }

        public IEnumerator<ManagementObject> GetEnumerator()
        {
            return m_objects.GetEnumerator();
        }
    }

    /// <summary>
    /// Runs a "SELECT * FROM class" query. Win32_NetworkAdapterConfiguration gives the IP-enabled
    /// adapters (those that are up with an address), whatever its WHERE clause says.
    /// </summary>
    public class ManagementObjectSearcher
    {
        private const string c_systemdFolder = "/etc/systemd/system";
        private string m_query;

        public ManagementObjectSearcher(string queryString) : this("root\\CIMV2", queryString)
        {
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            m_query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            string wmiClass = Regex.Match(m_query, @"FROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            switch (wmiClass.ToLowerInvariant())
            {
                case "win32_operatingsystem":
                    return new ManagementObjectCollection(new List<ManagementObject> { GetOperatingSystem() });
                case "win32_computersystem":
                    ManagementObject computer = new ManagementObject();
                    computer["SystemType"] = Environment.Is64BitOperatingSystem ? "x64-based PC" : "X86-based PC";
                    return new ManagementObjectCollection(new List<ManagementObject> { computer });
                case "win32_service":
                    return new ManagementObjectCollection(GetServices());
                case "win32_networkadapterconfiguration":
                    return new ManagementObjectCollection(GetAdapters());
                default:
                    throw new NotSupportedException(String.Format("Invalid class '{0}' in query: {1}", wmiClass, m_query));
            }
        }

        private static ManagementObject GetOperatingSystem()
        {
            ManagementObject os = new ManagementObject();
            if (File.Exists("/etc/os-release"))
            {
                string prettyName = File.ReadAllLines("/etc/os-release").FirstOrDefault(line => line.StartsWith("PRETTY_NAME="));
                if (prettyName != null)
                {
                    os["Caption"] = prettyName.Substring("PRETTY_NAME=".Length).Trim('"');
                }
            }
            os["OSArchitecture"] = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
            os["CSName"] = Environment.MachineName;
            os["Locale"] = CultureInfo.CurrentCulture.LCID.ToString("X4");
            // WMI's datetime form: local time, then the UTC offset in minutes with its sign.
            DateTime now = DateTime.Now;
            int offset = (int)TimeZoneInfo.Local.GetUtcOffset(now).TotalMinutes;
            os["LocalDateTime"] = now.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + (offset < 0 ? "-" : "+") + Math.Abs(offset).ToString("000");
            return os;
        }

        /// <summary>
        /// The systemd services; a unit in /etc/systemd/system overrides one of the same name in
        /// /lib/systemd/system. StartMode is Auto when a *.wants folder links the unit, Disabled when it
        /// is masked (empty or linked to /dev/null), else Manual; Started is true when a running
        /// process has the name of the ExecStart program.
        /// </summary>
        private static List<ManagementObject> GetServices()
        {
            SortedDictionary<string, string> units = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (string folder in new[] { "/lib/systemd/system", c_systemdFolder })
            {
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.GetFiles(folder, "*.service"))
                    {
                        units[Path.GetFileNameWithoutExtension(file)] = file;
                    }
                }
            }
            HashSet<string> wanted = new HashSet<string>();
            if (Directory.Exists(c_systemdFolder))
            {
                foreach (string folder in Directory.GetDirectories(c_systemdFolder, "*.wants"))
                {
                    wanted.UnionWith(Directory.GetFiles(folder, "*.service").Select(Path.GetFileNameWithoutExtension));
                }
            }
            // Process names are the kernel's, cut to 15 characters.
            HashSet<string> running = new HashSet<string>(Process.GetProcesses().Select(process => process.ProcessName));

            List<ManagementObject> services = new List<ManagementObject>();
            foreach (KeyValuePair<string, string> unit in units)
            {
                string[] lines = File.ReadAllLines(unit.Value);
                string description = UnitSetting(lines, "Description");
                string program = UnitSetting(lines, "ExecStart");
                if (program != null)
                {
                    program = Path.GetFileName(program.TrimStart('-', '@', ':', '+', '!').Split(' ')[0]);
                    program = program.Length > 15 ? program.Substring(0, 15) : program;
                }
                ManagementObject service = new ManagementObject();
                service["Name"] = unit.Key;
                // systemd shows the unit name where a unit has no description.
                service["Caption"] = description ?? unit.Key;
                service["StartMode"] = lines.Length == 0 ? "Disabled" : (wanted.Contains(unit.Key) ? "Auto" : "Manual");
                service["Started"] = program != null && running.Contains(program);
                services.Add(service);
            }
            return services;
        }

        private static string UnitSetting(string[] p_lines, string p_name)
        {
            string line = p_lines.FirstOrDefault(entry => entry.StartsWith(p_name + "="));
            return line == null ? null : line.Substring(p_name.Length + 1).Trim();
        }

        /// <summary>
        /// The adapters that are up with an address: IPSubnet holds the IPv4 mask or the IPv6 prefix
        /// length of each address, in the order of IPAddress.
        /// </summary>
        private static List<ManagementObject> GetAdapters()
        {
            List<ManagementObject> adapters = new List<ManagementObject>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties properties = networkInterface.GetIPProperties();
                if (networkInterface.OperationalStatus != OperationalStatus.Up || properties.UnicastAddresses.Count == 0)
                {
                    continue;
                }
                List<string> addresses = new List<string>();
                List<string> subnets = new List<string>();
                foreach (UnicastIPAddressInformation unicast in properties.UnicastAddresses)
                {
                    addresses.Add(unicast.Address.ToString());
                    subnets.Add(unicast.Address.AddressFamily == AddressFamily.InterNetwork ? unicast.IPv4Mask.ToString() : PrefixLength(networkInterface.Name, unicast.Address));
                }
                string[] gateways = properties.GatewayAddresses.Select(gateway => gateway.Address.ToString()).ToArray();
                byte[] mac = networkInterface.GetPhysicalAddress().GetAddressBytes();

                ManagementObject adapter = new ManagementObject();
                adapter["Description"] = networkInterface.Description;
                adapter["MACAddress"] = mac.Length == 0 ? null : String.Join(":", mac.Select(part => part.ToString("X2")));
                adapter["IPAddress"] = addresses.ToArray();
                adapter["IPSubnet"] = subnets.ToArray();
                adapter["DefaultIPGateway"] = gateways.Length == 0 ? null : gateways;
                adapters.Add(adapter);
            }
            return adapters;
        }

        /// <summary>
        /// The prefix length of an IPv6 address, from the kernel's list of them (Mono does not
        /// implement UnicastIPAddressInformation.PrefixLength).
        /// </summary>
        private static string PrefixLength(string p_interface, IPAddress p_address)
        {
            string hex = String.Concat(p_address.GetAddressBytes().Select(part => part.ToString("x2")));
            if (File.Exists("/proc/net/if_inet6"))
            {
                foreach (string line in File.ReadAllLines("/proc/net/if_inet6"))
                {
                    string[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length == 6 && fields[0] == hex && fields[5] == p_interface)
                    {
                        return Convert.ToInt32(fields[2], 16).ToString();
                    }
                }
            }
            return null;
        }
    }
}
