/*
 * Runs the system collectors (MsInfo32, system information, network, proxy, software and Autoruns)
 * on the test host and checks the files and models they produce. Run invokes either
 * StartCollecting or one private step by reflection, then returns the model. Proxy tests go
 * through WithProxySeeds, which frees the IE registry key and the Firefox folder for SetIe and
 * SetFirefox and restores both afterwards. Other tests put files, symlinks, PATH entries or
 * registry keys in place and undo them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using SupportCollector.CollectorReturnModels;
using SupportCollector.Collectors;
using SupportCollector.DataHelper;
using Xunit;

namespace SupportCollector.Tests
{
    /// <summary>
    /// Each test gets its own instance, so m_host is a fresh folder from HostEnvironment.Prepare
    /// for every test.
    /// </summary>
    public class SystemCollectorTests
    {
        /// <summary>
        /// HKCU key whose ProxyEnable, ProxyServer and ProxyOverride values the tests set.
        /// </summary>
        private const string IeKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        /// <summary>
        /// Key under which the proxy model files the Windows settings.
        /// </summary>
        private const string Ie = "Windows proxy settings (IE/Edge)";
        /// <summary>
        /// Firefox folder under roaming AppData. Any existing one is moved aside during proxy
        /// tests.
        /// </summary>
        private static readonly string Firefox = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "Firefox");
        private readonly string m_host = HostEnvironment.Prepare();

        public SystemCollectorTests()
        {
            Controller.GetInstance();
        }

        // Runs p_method of the collector (StartCollecting when null) and returns its model.
        private static CollectorModel Run(Collector p_collector, string p_method = null)
        {
            if (p_method == null)
            {
                p_collector.StartCollecting();
            }
            else
            {
                ((object)p_collector).GetType().GetMethod(p_method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(p_collector, null);
            }
            return p_collector.GetCollectedData();
        }

        /// <summary>
        /// Flattens a dictionary into key=value pairs joined by ;, in its enumeration order.
        /// </summary>
        private static string Flat(Dictionary<string, string> p_entries)
        {
            return string.Join(";", p_entries.Select(entry => entry.Key + "=" + entry.Value));
        }

        // The outermost key of p_path that p_root lacks (null when it has them all): deleting it undoes the seeding.
        private static string FirstMissing(RegistryKey p_root, string p_path)
        {
            string parent = p_path.Contains("\\") ? p_path.Substring(0, p_path.LastIndexOf('\\')) : null;
            if (p_root.OpenSubKey(p_path) != null)
            {
                return null;
            }
            // For example, for A\B\C when only A exists: A\B\C and its parent A\B are both absent,
            // so the call recurses on A\B, whose parent A exists, giving A\B. An absent path
            // without a backslash is returned itself.
            return parent == null || p_root.OpenSubKey(parent) != null ? p_path : FirstMissing(p_root, parent);
        }

        // Runs p_test with the IE key and the Firefox folder free for seeding, then puts back what was there.
        private static void WithProxySeeds(Action p_test)
        {
            // Captured before anything changes: the key to delete if the IE key is absent, and
            // otherwise the three values to put back, with null for any that was absent.
            string missing = FirstMissing(Registry.CurrentUser, IeKey);
            RegistryKey old = Registry.CurrentUser.OpenSubKey(IeKey);
            string[] names = { "ProxyEnable", "ProxyServer", "ProxyOverride" };
            object[] values = names.Select(name => old == null ? null : old.GetValue(name)).ToArray();
            // The folder to delete afterwards: Firefox itself when its Mozilla parent exists,
            // otherwise the Mozilla folder that SetFirefox would create.
            string made = Directory.Exists(Path.GetDirectoryName(Firefox)) ? Firefox : Path.GetDirectoryName(Firefox);
            bool firefox = Directory.Exists(Firefox);
            // An existing Firefox folder is moved aside and moved back after the seeded one is
            // deleted.
            if (firefox) Directory.Move(Firefox, Firefox + ".save");
            try
            {
                p_test();
            }
            finally
            {
                // An IE key that did not exist is removed outright. Otherwise each value is
                // restored, or deleted if it was absent before.
                if (missing != null) Registry.CurrentUser.DeleteSubKeyTree(missing, false);
                else using (RegistryKey key = Registry.CurrentUser.CreateSubKey(IeKey))
                {
                    for (int i = 0; i < names.Length; i++)
                    {
                        if (values[i] == null) key.DeleteValue(names[i], false); else key.SetValue(names[i], values[i]);
                    }
                }
                if (Directory.Exists(made)) Directory.Delete(made, true);
                if (firefox) Directory.Move(Firefox + ".save", Firefox);
            }
        }

        private static void SetIe(int p_enable, string p_server, string p_override)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(IeKey))
            {
                // ProxyEnable is written as a DWORD, while the other two values are strings.
                key.SetValue("ProxyEnable", p_enable, RegistryValueKind.DWord);
                key.SetValue("ProxyServer", p_server);
                key.SetValue("ProxyOverride", p_override);
            }
        }

        // A profiles.ini marking one profile Default, and its prefs.js of network.proxy.NAME, VALUE pairs.
        private static void SetFirefox(params string[] p_prefs)
        {
            Directory.CreateDirectory(Path.Combine(Firefox, "Profiles", "t.default"));
            File.WriteAllText(Path.Combine(Firefox, "profiles.ini"), "[Profile0]\nName=default\nIsRelative=1\nPath=Profiles/t.default\nDefault=1\n");
            // Pairs become user_pref lines with the name prefixed by network.proxy.. Each value is
            // written as given, so strings carry their own quotes, e.g. "fw". An odd trailing item
            // is dropped by the integer division.
            File.WriteAllLines(Path.Combine(Firefox, "Profiles", "t.default", "prefs.js"),
                Enumerable.Range(0, p_prefs.Length / 2).Select(i => "user_pref(\"network.proxy." + p_prefs[2 * i] + "\", " + p_prefs[2 * i + 1] + ");"));
        }

        [Fact]
        public void MsInfo32WritesTheNfoReport()
        {
            // Runs the full collector; the model holds the path of MSInfo32.nfo in the data
            // folder.
            string nfo = ((MsInfo32CollectorModel)Run(new MsInfo32Collector(Controller.m_tempPathData))).m_tmpFilePathNFO;

            Assert.Equal(Path.Combine(Controller.m_tempPathData, "MSInfo32.nfo"), nfo);
            Assert.Contains("<Category name=\"System Summary\">", File.ReadAllText(nfo));
        }

        [Fact]
        public void SystemInformationReadsTheOsValuesTheServicesAndTheHotfixes()
        {
            SystemInformationCollectorModel model = (SystemInformationCollectorModel)Run(new SystemInformationCollector(Controller.m_tempPathData));

            Assert.Equal(Environment.MachineName, model.m_OSInformations["ComputerName"]);
            // The time as two-digit hours, minutes and seconds, then a date with a four-digit
            // year, then a UTC offset in whole hours or in hours and minutes.
            Assert.Matches("^\\d\\d:\\d\\d:\\d\\d \\d\\d-\\d\\d-\\d{4} \\(UTC[+-]\\d+(:\\d\\d)?\\)$", model.m_OSInformations["LocaleDateTime"]);
            Assert.True(model.m_OSInformations.ContainsKey("OS") && model.m_OSInformations.ContainsKey("Language"));
            Assert.NotEmpty(model.m_services.service);
            // The hotfix dump is a table with a HotFixID column.
            Assert.Contains("<th>HotFixID</th>", File.ReadAllText(model.m_hotfixDumpPath));
        }

        [Fact]
        public void NetworkCollectorWritesTheToolOutputsReadsEcnAndTheAdaptersAndCopiesTheHosts()
        {
            // Run from a folder holding the Windows hosts path, under both names Mono reads it by.
            string etc = Path.Combine(m_host, "c:", "Windows", "System32", "drivers", "etc");
            // One symlink sits under real nested folders c:/Windows/..., and the other is a single
            // file name containing backslashes. Both point to /etc/hosts.
            Directory.CreateDirectory(etc);
            Process.Start("ln", "-s /etc/hosts " + Path.Combine(etc, "hosts")).WaitForExit();
            Process.Start("ln", "-s /etc/hosts \"" + Path.Combine(m_host, @"c:\Windows\System32\drivers\etc\hosts") + "\"").WaitForExit();
            // An old hosts.txt is removed, so the copy checked below comes from this run.
            File.Delete(Path.Combine(Controller.m_tempPathData, "hosts.txt"));
            string folder = Environment.CurrentDirectory;
            // The current directory is restored in finally even if the collector throws.
            Environment.CurrentDirectory = m_host;
            NetworkCollectorModel model;
            try
            {
                model = (NetworkCollectorModel)Run(new NetworkCollector(false, Controller.m_tempPathData));
            }
            finally
            {
                Environment.CurrentDirectory = folder;
            }

            Assert.Contains("Windows IP Configuration", File.ReadAllText(model.m_ipConfigPath));
            Assert.Contains("IPv4 Route Table", File.ReadAllText(model.m_routeTablePath));
            // Expects 18 nslookup sections in one file.
            Assert.Equal(18, Regex.Matches(File.ReadAllText(model.m_nslookupPath), "nslookup information for: ").Count);
            Assert.Contains("Tracing route to 8.8.8.8", File.ReadAllText(model.m_tracertPathV4));
            Assert.Contains("Tracing route to 2001:4860:4860::8888", File.ReadAllText(model.m_tracertPathV6));
            // Expected true when the kernel tcp_ecn value is 1, 3 or 4, and false for any other
            // value, e.g. 2.
            Assert.Equal("1 3 4".Contains(File.ReadAllText("/proc/sys/net/ipv4/tcp_ecn").Trim()), model.m_ecnState);
            // The public IP is a static field and stays - in this run.
            Assert.Equal("-", NetworkAdapterData.m_pubIp);
            string[] addresses = NetworkInterface.GetAllNetworkInterfaces().Where(adapter => adapter.OperationalStatus == OperationalStatus.Up)
                .SelectMany(adapter => adapter.GetIPProperties().UnicastAddresses).Select(unicast => unicast.Address.ToString()).ToArray();
            // Some adapter with a MAC must share an address with an interface that is up. The
            // adapter's IPv4 and IPv6 lists are joined with ; and split again.
            Assert.Contains(model.m_adapterData, adapter => adapter.m_mac != null && addresses.Intersect((adapter.m_IPv4 + "; " + adapter.m_IPv6).Split(new[] { "; " }, StringSplitOptions.None)).Any());
            Assert.Equal(File.ReadAllText("/etc/hosts"), File.ReadAllText(model.m_hostsFilePath));
        }

        [Fact]
        public void ProxyCollectorReportsWindowsAndFirefoxSettingsAndEachHost()
        {
            WithProxySeeds(() =>
            {
                // HTTP and HTTPS servers, plus a bypass list of <local> and *.corp.
                SetIe(1, "http=proxy:8080;https=proxy:8443", "<local>;*.corp");
                // A manual Firefox proxy (type 1) with HTTP and SSL hosts and ports.
                SetFirefox("type", "1", "http", "\"fw\"", "http_port", "3128", "ssl", "\"fw\"", "ssl_port", "3129");
                ProxyInformationCollectorModel model = (ProxyInformationCollectorModel)Run(new ProxyInformationCollector(Controller.m_tempPathData));

                ProxyInformationData ie = model.m_proxyDataHelper[Ie], firefox = model.m_proxyDataHelper["Mozilla Firefox"];
                Assert.True(ie.getProxyActivated() && ie.getLocalAdressProxy() && firefox.getProxyActivated());
                // Protocol names come out in upper case. <local> sets the local-address flag and
                // is left out of the free URL list.
                Assert.Equal("HTTP=proxy:8080;HTTPS=proxy:8443", Flat(ie.getProxyDictionary()));
                Assert.Equal(new[] { "*.corp" }, ie.getProxyFreeURL());
                Assert.Equal("HTTP=fw, port 3128;SSL=fw, port 3129", Flat(firefox.getProxyDictionary()));
                // No WPAD file is recorded here.
                Assert.Null(model.m_wpadPath);
                string v4 = File.ReadAllText(model.m_proxyErrorDetectionIPv4Path), v6 = File.ReadAllText(model.m_proxyErrorDetectionIPv6Path);
                Assert.Contains("Connect with IPV4 to server1.support.example", v4);
                Assert.Contains("Connect with IPV6 to: server1.support.example", v6);
                // The IPv4 and IPv6 probe files together hold eight connect results, with
                // successes and errors counted alike.
                Assert.Equal(8, Regex.Matches(v4 + v6, "Succesfully connected|Error connecting to").Count);
            });
        }

        [Fact]
        public void ProxyRulesReadEachWindowsFormAndFirefoxType()
        {
            WithProxySeeds(() =>
            {
                // read runs one private step of a fresh collector and picks the named entry. ie
                // and ff seed first, then read.
                Func<string, string, ProxyInformationData> read = (method, entry) =>
                    ((ProxyInformationCollectorModel)Run(new ProxyInformationCollector(Controller.m_tempPathData), method)).m_proxyDataHelper[entry];
                Func<int, string, ProxyInformationData> ie = (enable, server) => { SetIe(enable, server, "<local>"); return read("GetIEProxy", Ie); };
                Func<string[], ProxyInformationData> ff = (prefs) => { SetFirefox(prefs); return read("GetFirefoxProxy", "Mozilla Firefox"); };
                // A server without a protocol= prefix is a global proxy, listed as Global Proxy.
                ProxyInformationData data = ie(1, "proxy:3128");
                Assert.True(data.gethttpGlobal() && data.getLocalAdressProxy());
                Assert.Equal("Global Proxy=proxy:3128", Flat(data.getProxyDictionary()));
                Assert.Equal("FTP=files:21;SOCKS=socks:1080", Flat(ie(1, "ftp=files:21;socks=socks:1080").getProxyDictionary()));
                // ProxyEnable 0 gives no activation, no local flag despite <local>, and no
                // entries.
                data = ie(0, "proxy:3128");
                Assert.False(data.getProxyActivated() || data.getLocalAdressProxy());
                Assert.Empty(data.getProxyDictionary());

                // Firefox type 0 is inactive, type 2 yields the autoconfig URL without quotes,
                // type 4 gives automatic detection, and no type at all means the system proxy.
                Assert.False(ff(new[] { "type", "0" }).getProxyActivated());
                Assert.Equal("http://pac/x.pac", ff(new[] { "type", "2", "autoconfig_url", "\"http://pac/x.pac\"" }).getAutoConfigURL());
                Assert.Equal("Automatic=Automatic proxy detection", Flat(ff(new[] { "type", "4" }).getProxyDictionary()));
                Assert.Equal("System=Use system proxy", Flat(ff(new[] { "http", "\"fw\"" }).getProxyDictionary()));
                // With backup.ssl present, the manual http and ssl pair yields a single Global
                // entry with the http host and port.
                data = ff(new[] { "type", "1", "backup.ssl", "\"old\"", "http", "\"fw\"", "http_port", "3128", "ssl", "\"tls\"", "ssl_port", "3129" });
                Assert.Equal("Global=fw, port 3128", Flat(data.getProxyDictionary()));
                // no_proxies_on is split at commas without trimming: <local> sets the local flag
                // and is dropped, while .corp keeps its leading space.
                data = ff(new[] { "type", "1", "socks", "\"sk\"", "socks_port", "1080", "socks_remote_dns", "true", "socks_version", "4", "no_proxies_on", "\"lan, <local>, .corp\"" });
                Assert.Equal("SOCKS=sk, port 1080", Flat(data.getProxyDictionary()));
                Assert.True(data.getSocksVersion() == 4 && data.getRemoteDNS() == null && data.getLocalAdressProxy());
                Assert.Equal(new[] { "lan", " .corp" }, data.getProxyFreeURL());
            });
        }

        [Fact]
        public void WindowsProxyWithoutProxyEnableIsReadAsDisabled()
        {
            WithProxySeeds(() =>
            {
                SetIe(1, "proxy:3128", "<local>");
                // Leaves ProxyServer and ProxyOverride in place but removes the ProxyEnable value.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(IeKey)) key.DeleteValue("ProxyEnable");
                Assert.False(((ProxyInformationCollectorModel)Run(new ProxyInformationCollector(Controller.m_tempPathData), "GetIEProxy")).m_proxyDataHelper[Ie].getProxyActivated());
            });
        }

        [Fact]
        public void WindowsProxyListSkipsEmptyAndUnknownEntries()
        {
            WithProxySeeds(() =>
            {
                // The trailing semicolon gives an empty entry, and gopher is not a listed
                // protocol, so both are left out.
                SetIe(1, "http=proxy:8080;gopher=old:70;https=proxy:8443;", "<local>");
                ProxyInformationData ie = ((ProxyInformationCollectorModel)Run(new ProxyInformationCollector(Controller.m_tempPathData), "GetIEProxy")).m_proxyDataHelper[Ie];
                Assert.Equal("HTTP=proxy:8080;HTTPS=proxy:8443", Flat(ie.getProxyDictionary()));
            });
        }

        [Fact]
        public void FirefoxProfileOfTheInstallSectionIsRead()
        {
            WithProxySeeds(() =>
            {
                SetFirefox("type", "4");
                string ini = Path.Combine(Firefox, "profiles.ini");
                // Prepends an Install section whose Default names the same profile, ahead of the
                // Profile0 section; the profile must be found through it.
                File.WriteAllText(ini, "[Install4F96D1932A9F858E]\nDefault=Profiles/t.default\nLocked=1\n\n" + File.ReadAllText(ini));
                ProxyInformationData firefox = ((ProxyInformationCollectorModel)Run(new ProxyInformationCollector(Controller.m_tempPathData), "GetFirefoxProxy")).m_proxyDataHelper["Mozilla Firefox"];
                Assert.Equal("Automatic=Automatic proxy detection", Flat(firefox.getProxyDictionary()));
            });
        }

        [Fact]
        public void EcnStateFollowsTheEcnLineOfNetsh()
        {
            // A bash script named netsh that prints the netsh.txt file beside it. With its folder
            // first on PATH, the collector's netsh call runs this script.
            string netsh = Path.Combine(m_host, "netsh", "netsh");
            Directory.CreateDirectory(Path.GetDirectoryName(netsh));
            File.WriteAllText(netsh, "#!/bin/bash\ncat \"$0.txt\"\n");
            Process.Start("chmod", "+x " + netsh).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(netsh) + Path.PathSeparator + path);
            // Writes the given output, then runs only the private checkEcnStatus and returns the
            // model's ECN state.
            Func<string, bool?> ecn = (output) =>
            {
                File.WriteAllText(netsh + ".txt", output);
                return ((NetworkCollectorModel)Run(new NetworkCollector(false, Controller.m_tempPathData), "checkEcnStatus")).m_ecnState;
            };
            try
            {
                // ECN Capability enabled gives true and disabled gives false. A default value, or
                // no ECN line at all, gives null whatever the other lines say.
                Assert.True(ecn("Receive Window Auto-Tuning Level : disabled\nECN Capability : enabled\n"));
                Assert.False(ecn("Receive Window Auto-Tuning Level : enabled\nECN Capability : disabled\n"));
                Assert.Null(ecn("ECN Capability : default\nRFC 1323 Timestamps : enabled\n"));
                Assert.Null(ecn("RFC 1323 Timestamps : enabled\n"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void SoftwareListsTheUninstallKeysSortedWithVersionAndNameFallbacks()
        {
            string root = Properties.Resources.REGISTRY_SOFTWARE_UNINSTALL;
            // FirstMissing notes what the seeding would create, so it can be removed afterwards.
            string missing = FirstMissing(Registry.LocalMachine, root);
            // Each seed is key|value name|name|version. Alpha has no DisplayVersion, Quit names
            // itself through QuitDisplayName, and None has only Comments.
            string[] seeds = { "Beta|DisplayName|SC Beta|2.0", "Alpha|DisplayName|SC Alpha|", "Quit|QuitDisplayName|SC Gamma|1.5", "None|Comments|SC Delta|9.9" };
            try
            {
                foreach (string[] seed in seeds.Select(seed => seed.Split('|')))
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(root + "\\SC." + seed[0]))
                    {
                        key.SetValue(seed[1], seed[2]);
                        if (seed[3] != "") key.SetValue("DisplayVersion", seed[3]);
                    }
                }
                Run(new SoftwareCollector(Controller.m_tempPathData));

                // Entries are sorted by name, with a tab before the version. A missing version
                // prints -, QuitDisplayName serves as the name, and a key with no name is not
                // listed. Only lines starting with SC are compared, so other installed software
                // does not matter.
                Assert.Equal(new[] { "SC Alpha\t-", "SC Beta\t2.0", "SC Gamma\t1.5" },
                    File.ReadAllLines(Path.Combine(Controller.m_tempPathData, "InstalledSoftware32.txt")).Where(line => line.StartsWith("SC ")));
            }
            finally
            {
                // The seed keys are deleted one by one, then the outermost ancestor the seeding
                // created, if any.
                foreach (string seed in seeds)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(root + "\\SC." + seed.Split('|')[0], false);
                }
                if (missing != null) Registry.LocalMachine.DeleteSubKeyTree(missing);
            }
        }

        [Fact]
        public void AutorunsIsSkippedWithoutTheToolAndRunsFromTheSuiteZip()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "autoruns.exe");
            string zip = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SysInternalsSuite.zip");
            // Runs a CollectionManager with the ten listed collectors switched off and returns its
            // private collected list.
            Func<List<CollectorModel>> run = () =>
            {
                ActiveCollectors active = new ActiveCollectors();
                foreach (string key in "fenneto blizz itMonitoring itBackup itAntiMalware msInfo sys net proxy software".Split(' '))
                {
                    active.Add("chk_" + key, false);
                }
                CollectedData data = new CollectedData();
                new CollectionManager(ref data, "null").Collect(new BackgroundWorker { WorkerReportsProgress = true }, active);
                return (List<CollectorModel>)typeof(CollectedData).GetField("m_collectedData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(data);
            };
            // Without autoruns.exe or the suite zip, nothing is collected.
            Assert.Empty(run());
            try
            {
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    // The upper 16 bits hold the Unix mode: 0x81ED is octal 100755, a regular file
                    // with rwxr-xr-x, so the extracted tool can run.
                    archive.CreateEntryFromFile(Path.Combine(HostEnvironment.RepoRoot, "stubs", "bin", "autoruns.exe"), "autoruns.exe").ExternalAttributes = 0x81ED << 16;
                }
                // With the zip present, exactly one model comes back, and it points to
                // Data/autoruns/Autoruns.arn.
                string arn = ((SysInternalsAutoRunCollectorModel)run().Single()).m_autorunsPath;
                Assert.Equal(Path.Combine(Controller.m_tempPathData, "autoruns", "Autoruns.arn"), arn);
                Assert.StartsWith("Entry Location\tEntry", File.ReadAllText(arn));
            }
            finally
            {
                // Both autoruns.exe and the zip are removed, so the next run again finds neither.
                File.Delete(exe);
                File.Delete(zip);
            }
        }
    }
}
