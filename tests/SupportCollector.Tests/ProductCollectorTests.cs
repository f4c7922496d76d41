/*
 * Checks the FenneTo and Blizz collectors and their helpers against registry keys and files set up
 * for each test. Tests that touch the machine run inside Seeded, which takes a fresh host folder
 * from HostEnvironment.Prepare. Key and Files record each key and path they create in m_keys and
 * m_paths, and Seeded's finally block removes those, any new entry under Controller.m_tempPathData
 * and the host folder. SeedProduct lays out one product (registry version key, install folder,
 * AppData and TEMP logs), and AssertVersion15 checks what a collector filed for it. Other tests
 * build registry trees or program dictionaries in memory and reach private members by reflection,
 * while LogOf isolates what one run appends to the shared log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using SupportCollector.CollectorReturnModels;
using SupportCollector.Collectors;
using SupportCollector.DataHelper;
using Xunit;
using Programs = System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, SupportCollector.DataHelper.FenneToData>>;

namespace SupportCollector.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so m_keys, m_paths and m_host start empty every
    /// time and are filled only through Seeded, Key and Files.
    /// </summary>
    public class ProductCollectorTests
    {
        /// <summary>
        /// A passive-session log line naming server331. SeedProduct writes it into the
        /// install-folder log, and the FenneTo test then expects an nslookup line for that server.
        /// The router test reuses it, once with 331 replaced by 14.
        /// </summary>
        private const string c_router = "CommandHandlerRouting::StartPassiveSession(): incoming session via fenneto.com (port 80) from server331.fenneto.com";
        /// <summary>
        /// The real roaming AppData folder. Folders seeded below it go through Files, so they are
        /// recorded and removed afterwards.
        /// </summary>
        private static readonly string s_appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Hive and subkey-path pairs for Seeded to delete. Each is the outermost key that a Key
        /// call created.
        /// </summary>
        private readonly List<KeyValuePair<RegistryKey, string>> m_keys = new List<KeyValuePair<RegistryKey, string>>();
        /// <summary>
        /// Seeded files, and any folders Files had to create, deleted in Seeded's finally block.
        /// </summary>
        private readonly List<string> m_paths = new List<string>();
        /// <summary>
        /// Folder of the current Seeded run, under which Program Files, Temp and Windows are
        /// seeded. It is deleted last.
        /// </summary>
        private string m_host;

        /// <summary>
        /// Obtains the Controller before any member reads its static m_tempPath and m_tempPathData.
        /// </summary>
        public ProductCollectorTests()
        {
            Controller.GetInstance();
        }

        /// <summary>
        /// Expected path under the collector's data folder, written with forward slashes. For
        /// example, Data("Fenneto_Version15", "LastRouter.txt") gives
        /// &lt;data&gt;/Fenneto_Version15/LastRouter.txt, which compares with Norm of a collected
        /// path.
        /// </summary>
        private static string Data(params string[] p_parts)
        {
            return Norm(Path.Combine(new[] { Controller.m_tempPathData }.Concat(p_parts).ToArray()));
        }

        /// <summary>
        /// Replaces every backslash with a slash, so paths joined with either separator compare
        /// equal.
        /// </summary>
        private static string Norm(string p_path)
        {
            return p_path.Replace('\\', '/');
        }

        // Mono's registry lists values in no fixed order.
        private static string[] Sorted(params string[] p_lines)
        {
            // Both sides of an array comparison pass through this ordinal sort, so the comparison
            // ignores order.
            return p_lines.OrderBy(line => line, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Returns only the text p_run appends to BelmeBex.log in m_tempPath, cutting at the length
        /// the log had before the run. The log must already exist, and the run must only append to
        /// it.
        /// </summary>
        private static string LogOf(Action p_run)
        {
            string log = Path.Combine(Controller.m_tempPath, "BelmeBex.log");
            int start = File.ReadAllText(log).Length;
            p_run();
            return File.ReadAllText(log).Substring(start);
        }

        // Runs p_test on a fresh host; then removes seeded keys and files, new Data entries and the host.
        private void Seeded(Action p_test)
        {
            m_host = HostEnvironment.Prepare();
            // Snapshot of the data folder taken before the test, so cleanup removes only entries
            // the test produced.
            string[] data = Directory.GetFileSystemEntries(Controller.m_tempPathData);
            try
            {
                p_test();
            }
            finally
            {
                // Keys are deleted first, and the false argument skips keys that are already gone.
                // Then each recorded path, each new data entry and the host are removed, whether
                // file or folder.
                m_keys.ForEach(key => key.Key.DeleteSubKeyTree(key.Value, false));
                foreach (string path in m_paths.Concat(Directory.GetFileSystemEntries(Controller.m_tempPathData).Except(data)).Concat(new[] { m_host }))
                {
                    if (File.Exists(path)) File.Delete(path);
                    if (Directory.Exists(path)) Directory.Delete(path, true);
                }
            }
        }

        // Sets name/value pairs on p_path; the outermost key this creates is deleted afterwards.
        private void Key(RegistryKey p_hive, string p_path, params object[] p_values)
        {
            string[] parts = p_path.Split('\\');
            // The shortest prefix of p_path that the hive lacks. For SOFTWARE\Wow6432Node\FenneTo
            // with only SOFTWARE present, this is SOFTWARE\Wow6432Node, and deleting that one key
            // undoes everything CreateSubKey adds. When all parts exist, nothing is recorded.
            string missing = Enumerable.Range(1, parts.Length).Select(i => string.Join("\\", parts.Take(i))).FirstOrDefault(path => p_hive.OpenSubKey(path) == null);
            if (missing != null) m_keys.Add(new KeyValuePair<RegistryKey, string>(p_hive, missing));
            using (RegistryKey key = p_hive.CreateSubKey(p_path))
            {
                // p_values alternates name and value. SetValue picks the kind from the value's
                // type: int becomes DWORD, string becomes REG_SZ, byte[] becomes binary and
                // string[] becomes multi-string, which the export test relies on.
                for (int i = 0; i < p_values.Length; i += 2) key.SetValue((string)p_values[i], p_values[i + 1]);
            }
        }

        // Writes name/text pairs into p_folder; the files and the folder (when new) are deleted afterwards.
        private void Files(string p_folder, params string[] p_files)
        {
            // Only a folder created here is recorded, so an existing folder such as AppData itself
            // is kept.
            if (!Directory.Exists(p_folder)) m_paths.Add(Directory.CreateDirectory(p_folder).FullName);
            for (int i = 0; i < p_files.Length; i += 2)
            {
                // Each path is recorded before it is written, so a file is still removed if its
                // write throws.
                m_paths.Add(Path.Combine(p_folder, p_files[i]));
                File.WriteAllText(m_paths.Last(), p_files[i + 1]);
            }
        }

        // Version key, install folder (log with the router line, .ini), AppData log, install log in TEMP\<program>.
        private string SeedProduct(string p_name, string p_program, string p_secret)
        {
            string install = Path.Combine(m_host, "Program Files", p_name);
            // The install folder gets <name>15_Logfile.log holding the router line, plus
            // <name>.ini. AssertVersion15 expects both to be copied into <program>_Version15.
            Files(install, p_name + "15_Logfile.log", "1 DEBUG " + c_router + "\n", p_name + ".ini", "[Settings]");
            Files(Path.Combine(s_appData, p_name), p_name + "15_Logfile.log", "appdata");
            // Install log under <host>/Temp/<program>, named TV15Install.log, or
            // TV15BlizzInstall.log for Blizz. AssertVersion15 expects it under TMPData/Version15.
            Files(Path.Combine(m_host, "Temp", p_program), "TV15" + (p_name == "Blizz" ? "Blizz" : "") + "Install.log", "install");
            // Makes sure HKCU\SOFTWARE exists, recording it for deletion when it was absent.
            Key(Registry.CurrentUser, "SOFTWARE");
            // The integers become DWORDs: 12345 shows as dword:3039 and 26 as dword:1a in the
            // export. The value named p_secret holds s3cret, which is expected to be masked.
            Key(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\" + p_name, "ClientID", 12345, "Version", "15.2.3", "InstallationDirectory", install,
                "LicenseType", 26, "Proxy_IP", "10.0.0.8:3128", p_secret, "s3cret");
            return install;
        }

        /// <summary>
        /// Checks the Version15 entry of p_program: the six exported values, the important data and
        /// the files copied for it. It returns the entry so callers can check more.
        /// </summary>
        private static FenneToData AssertVersion15(FenneToCollectorModel p_model, string p_program, string p_install, string p_secret, string p_installLog)
        {
            FenneToData data = p_model.m_tvPrograms[p_program]["Version15"];
            // name is the last part of the install folder, which is the product name; dir is the
            // data subfolder, e.g. Fenneto_Version15.
            string name = Path.GetFileName(p_install), dir = p_program + "_Version15";
            // Skipping three lines and taking six leaves the value lines of the Wow6432Node key,
            // where the secret is written as ___PRIVATE___.
            Assert.Equal(Sorted("\"" + p_secret + "\"=\"___PRIVATE___\"", "\"ClientID\"=dword:3039", "\"InstallationDirectory\"=\"" + p_install + "\"",
                "\"LicenseType\"=dword:1a", "\"Proxy_IP\"=\"10.0.0.8:3128\"", "\"Version\"=\"15.2.3\""), Sorted(File.ReadAllLines(data.regFiles.Single()).Skip(3).Take(6).ToArray()));
            // The important data holds five keys and no secret, and LicenseType 26 is shown as
            // License type 26.
            Assert.Equal("ClientID=12345|InstallationDirectory=" + p_install + "|LicenseType=License type 26|Proxy_IP=10.0.0.8:3128|Version=15.2.3",
                string.Join("|", data.importantData.OrderBy(e => e.Key).Select(e => e.Key + "=" + e.Value)));
            // Only paths that exist are counted. The existing paths drawn from all five lists must
            // be exactly these six.
            Assert.Equal(Sorted(Data(dir, name + ".ini"), Data(dir, name + "15_Logfile.log"), Data(dir, "Appdata", name + "15_Logfile.log"),
                Data(dir, "TMPData", "Version15", p_installLog), Data(dir, "LastRouter.txt"), Data(dir, "Reg_Version15.reg.txt")),
                Sorted(data.logFiles.Concat(data.logFilesInAppdata).Concat(data.installLogs).Concat(data.regFiles).Concat(new[] { data.m_LastRouterConnections }).Where(File.Exists).Select(Norm).ToArray()));
            return data;
        }

        /// <summary>
        /// Joins the API results, in their order, as key=value pairs separated by |.
        /// </summary>
        private static string Results(FenneToCollectorModel p_model)
        {
            return string.Join("|", p_model.m_apiResults.Select(result => result.Key + "=" + result.Value));
        }

        [Fact]
        public void FenneToCollectsRegistryLogsDumpsAddInsApiResultsAndLastRouter()
        {
            // Seeds a FenneTo install, three add-in keys, a Windows minidump, an AppData .mdmp and
            // the FenneTo.Application class, then runs the full collection.
            Seeded(() =>
            {
                string install = SeedProduct("FenneTo", "Fenneto", "SecurityPasswordAES");
                string addIns = @"SOFTWARE\Wow6432Node\Microsoft\Office\Outlook\Addins\";
                // Add-in names are expected in lower case. LoadBehavior 3 reads as Load at
                // startup, 16 as Load first time, then load on demand, and a missing value as an
                // empty status. Only the two FenneTo keys count as FenneTo.
                Key(Registry.LocalMachine, addIns + "FenneTo.MeetingAddin", "FriendlyName", "FenneTo Meeting Add-In", "LoadBehavior", 3);
                Key(Registry.LocalMachine, addIns + "FenneTo.MeetingAddin64", "FriendlyName", "FenneTo Meeting Add-In (64)");
                Key(Registry.LocalMachine, addIns + "Other.Addin", "FriendlyName", "Other Add-In", "LoadBehavior", 16);
                // A minidump under <host>/Windows is expected in Data/WindowsDumps, filed under a
                // Windows Dumps entry.
                Files(Path.Combine(m_host, "Windows"), "Mini0101.dmp", "dump");
                // This AppData dump must not reach the Version15 lists, since AssertVersion15
                // allows no file beyond its six.
                Files(Path.Combine(s_appData, "FenneTo"), "FenneTo15.mdmp", "dump");
                // A registered FenneTo.Application lets the interop probe succeed, as the last
                // assertion expects.
                Key(Registry.ClassesRoot, "FenneTo.Application");
                FenneToCollector collector = new FenneToCollector(false, "null", Controller.m_tempPathData);

                // The nslookup and API version lines are looked for only in what this run appends.
                string log = LogOf(collector.StartCollecting);

                FenneToCollectorModel model = (FenneToCollectorModel)collector.GetCollectedData();
                AssertVersion15(model, "Fenneto", install, "SecurityPasswordAES", "TV15Install.log");
                // The only session line in the install log names server331, so that address is
                // looked up.
                Assert.Contains("collect nslookup.exe information from Address: server331.fenneto.com", log);
                // The registry version 15.2.3 appears in the log both as the installed version and
                // as the API version.
                Assert.Contains("API access: FenneTo version is 15.2.3 - API version is 15.2.3.", log);
                Assert.Equal(Data("WindowsDumps", "Mini0101.dmp"), Norm(model.m_tvPrograms["Fenneto"]["Windows Dumps"].logFilesInAppdata.Single()));
                Assert.True(model.m_outlookAddInCollectorModel.m_markFenneTo);
                Assert.Equal(Sorted("fenneto.meetingaddin:True:Load at startup", "fenneto.meetingaddin64:True:", "other.addin:False:Load first time, then load on demand"),
                    Sorted(model.m_outlookAddInCollectorModel.m_addIns.Values.Select(a => a.Name + ":" + a.IsFenneTo + ":" + a.Status).ToArray()));
                // The marked add-ins make the probe try the API install, which fails like the PowerShell test.
                Assert.Equal("POWERSHELL API TEST=Test failed|API INSTALLATION=API could not be installed|INTEROP API TEST=Test success", Results(model));
            });
        }

        [Fact]
        public void BlizzCollectsRegistryLogsApiResultsAndLastRouter()
        {
            // Seeds a Blizz install plus an HKCU MachineFallback key, an AppData connection log, a
            // version 14 dump and an .ini under <host>/Temp/Blizz.
            Seeded(() =>
            {
                string install = SeedProduct("Blizz", "Blizz", "AccessToken");
                Key(Registry.CurrentUser, @"SOFTWARE\Blizz\MachineFallback", "UserSetting", "fallback");
                Key(Registry.ClassesRoot, "Blizz.Application");
                Files(Path.Combine(s_appData, "Blizz"), "Connections.txt", c_router, "Blizz14_0054F553.mdmp", "dump");
                // TEMP holds no Blizz folder, TMP does.
                Environment.SetEnvironmentVariable("TEMP", m_host);
                Files(Path.Combine(m_host, "Temp", "Blizz"), "Blizz.ini", "[Temp]");
                BlizzCollector collector = new BlizzCollector(false, null, Controller.m_tempPathData);

                collector.StartCollecting();

                FenneToCollectorModel model = (FenneToCollectorModel)collector.GetCollectedData();
                FenneToData data = AssertVersion15(model, "Blizz", install, "AccessToken", "TV15BlizzInstall.log");
                // After the three header lines and six HKLM values, the same export continues with
                // a blank line and the HKCU key in lower case.
                Assert.Equal(new[] { "", @"[HKEY_CURRENT_USER\software\blizz\machinefallback]", "\"UserSetting\"=\"fallback\"" }, File.ReadAllLines(data.regFiles[0]).Skip(9));
                // No add-ins are seeded here, and no API INSTALLATION entry appears.
                Assert.Equal("POWERSHELL API TEST=Test failed|INTEROP API TEST=Test success", Results(model));
                // Connections.txt is filed under its own Connections entry and copied to
                // Data/Appdata/Blizz.
                Assert.Equal(Data("Appdata", "Blizz", "Connections.txt"), Norm(model.m_tvPrograms["Blizz"]["Connections"].logFilesInAppdata.Single()));
                // A dump named Blizz14_... gets a Version14 entry of its own, although the
                // registry holds only version 15.
                Assert.Equal(Data("Blizz_Version14", "Appdata", "Blizz14_0054F553.mdmp"), Norm(model.m_tvPrograms["Blizz"]["Version14"].logFilesInAppdata.Single()));
                // The .ini from <host>/Temp/Blizz is copied under the Version15 TMPData folder.
                Assert.True(File.Exists(Data("Blizz_Version15", "TMPData", "Version15", "Blizz.ini")));
            });
        }

        [Fact]
        public void BlizzTempLogsOfTheServerProgramAreFiledUnderServer()
        {
            // Runs without Seeded, so nothing is written to disk; only in-memory dictionaries and
            // a private list are filled.
            BlizzCollector collector = new BlizzCollector(false, null, Controller.m_tempPathData);
            // The dictionary taken from the model is the one AddTempDataToVersion files into, as
            // the final assertion on it shows.
            Programs programs = ((FenneToCollectorModel)collector.GetCollectedData()).m_tvPrograms;
            programs.Add("Blizz", new Dictionary<string, FenneToData>());
            programs.Add("Server", new Dictionary<string, FenneToData>());
            string log = Data("Server_Version15", "TMPData", "Version15", "Server.log");
            ((List<string>)typeof(BlizzCollector).GetField("m_tempData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(collector)).Add(log);

            collector.AddTempDataToVersion();

            // Although Blizz is also a program, the log lands in a Version15 entry created under
            // Server, in installLogs.
            Assert.Equal(new[] { log }, programs["Server"]["Version15"].installLogs);
        }

        [Fact]
        public void AnOemNameMakesItsKeyAVersionWithItsOwnApiProbeAndCollectsItsAppData()
        {
            // Passes MyOEM as the OEM name, with a MyOEM key holding version 15.1.0 and an
            // AppData/MyOEM log, but no FenneTo key.
            Seeded(() =>
            {
                string install = Path.Combine(m_host, "Program Files", "MyOEM");
                Key(Registry.CurrentUser, "SOFTWARE");
                Key(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\MyOEM", "Version", "15.1.0", "InstallationDirectory", install);
                Files(Path.Combine(s_appData, "MyOEM"), "MyOEM.log", "oem");
                FenneToCollector collector = new FenneToCollector(false, "MyOEM", Controller.m_tempPathData);

                collector.StartCollecting();

                FenneToCollectorModel model = (FenneToCollectorModel)collector.GetCollectedData();
                // The OEM key is read like a product: 15.1.0 yields Version15, and
                // InstallationDirectory becomes m_InstallDir.
                FenneToData data = model.m_tvPrograms["MyOEM"]["Version15"];
                Assert.Equal(install, data.m_InstallDir);
                Assert.Contains("\"Version\"=\"15.1.0\"", File.ReadAllText(data.regFiles.Single()));
                // The AppData log is copied to Data/Appdata/MyOEM and listed in m_appDataLogs.
                Assert.Contains(Data("Appdata", "MyOEM", "MyOEM.log"), model.m_appDataLogs.Select(Norm));
                // No FenneTo.Application is registered, so both interop probes fail.
                Assert.Equal("POWERSHELL API TEST=Test failed|INTEROP API TEST=Test failed|MyOEM\n\rPOWERSHELL API TEST=Test failed|MyOEM\n\rINTEROP API TEST=Test failed", Results(model));
            });
        }

        /// <summary>
        /// Builds an in-memory key with the given values and subkeys. Every key, nested or not,
        /// gets the path HKEY_LOCAL_MACHINE\SOFTWARE\&lt;name&gt;, so only names and nesting matter
        /// to the reader.
        /// </summary>
        private static RegKey K(string p_name, params IReg[] p_entries)
        {
            RegKey key = new RegKey(p_name, @"HKEY_LOCAL_MACHINE\SOFTWARE\" + p_name);
            key.m_subKeys.AddRange(p_entries);
            return key;
        }

        /// <summary>
        /// A string value of kind REG_SZ.
        /// </summary>
        private static RegValue V(string p_name, string p_value)
        {
            return new RegValue(p_name, p_value, RegKeyType.REG_SZ);
        }

        [Fact]
        public void VersionKeysAreFoldedPerProgram()
        {
            FenneToCollector collector = new FenneToCollector(false, "null", Controller.m_tempPathData);
            List<IReg> registry = new List<IReg>
            {
                K("Fenneto3", V("Version", "3.6")),
                K("Fenneto", V("Version", "15.2.3"), V("InstallationDirectory", "/opt/FenneTo"), K("Version9", V("Version", "9.0")), K("Version14", V("Version", "14.1"))),
                K("FenneTo Manager", K("Version8", V("Path", "/opt/Manager")), K("Server", K("Version12", V("Version", "12.0")))),
                K("OEM", V("Version", "14.0.1")),
            };

            // Calls the private ReadProgramsFromRegistryData by reflection on the hand-built list.
            typeof(FenneToCollector).GetMethod("ReadProgramsFromRegistryData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(collector, new object[] { registry });

            // Version<digit>... subkeys are versions of their own, the program's values the current version; Server becomes a program.
            Programs programs = ((FenneToCollectorModel)collector.GetCollectedData()).m_tvPrograms;
            // Traced through the data: Fenneto3, holding 3.6, folds into Fenneto as Version3.
            // Fenneto's subkeys Version9 and Version14 come before its own 15.2.3, which becomes
            // Version15. FenneTo Manager keeps only Version8, and OEM with 14.0.1 becomes
            // Version14. The string also fixes the order of programs and versions.
            Assert.Equal("Fenneto:Version3,Version9,Version14,Version15|FenneTo Manager:Version8|Server:Version12|OEM:Version14",
                string.Join("|", programs.Select(p => p.Key + ":" + string.Join(",", p.Value.Keys))));
            // Each version entry keeps its own Version value, in the same order.
            Assert.Equal("3.6|9.0|14.1|15.2.3", string.Join("|", programs["Fenneto"].Values.Select(d => d.importantData["Version"])));
            // The install directory goes with the version built from Fenneto's own values.
            Assert.Equal("/opt/FenneTo", programs["Fenneto"]["Version15"].m_InstallDir);
        }

        [Fact]
        public void RegistryValuesAreWrittenInExportFormWithBlacklistedNamesMasked()
        {
            Seeded(() =>
            {
                Key(Registry.CurrentUser, "SOFTWARE");
                // One value of each kind: 255 and 7 as DWORDs, three bytes as binary, a two-string
                // and an empty multi-string, two names the masking matches, and one plain string.
                Key(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\FenneTo", "Dword", 255, "Small", 7, "Binary", new byte[] { 1, 171, 16 },
                    "Multi", new[] { "ab", "c" }, "NoStrings", new string[0], "Password", "pw", "Token", "tk", "Plain", "text");
                // Searches HKLM under SOFTWARE\Wow6432Node and HKCU under SOFTWARE for the program
                // Fenneto. The key is spelt FenneTo and is still found.
                RegistryCollector reg = new RegistryCollector(new[] { @"SOFTWARE\Wow6432Node" }, new[] { "SOFTWARE" }, new[] { "Fenneto" });

                reg.StartCollecting();

                // Writes the export into the host folder, which Seeded deletes.
                string[] lines = File.ReadAllLines(new RegFileCreator().CreateFile(m_host, "Version15", ((RegistryCollectorModel)reg.GetCollectedData()).m_AllTVRegistryData));
                // lines[2] is the key header after two leading lines, and its case is not checked.
                Assert.Equal(@"[HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\FenneTo]", lines[2], ignoreCase: true);
                // Traced: DWORDs print as lower-case hex without padding, so 255 is ff and 7 is 7.
                // Bytes 1, 171 and 16 print as 01,ab,10. The multi-string is UTF-16LE with a
                // terminator after each string and one more at the end: 61,00 62,00 then 00,00,
                // 63,00 then 00,00, then 00,00. An empty array gives no bytes.
                Assert.Equal(Sorted("\"Binary\"=hex:01,ab,10", "\"Dword\"=dword:ff", "\"Multi\"=hex(7):61,00,62,00,00,00,63,00,00,00,00,00", "\"NoStrings\"=hex(7):",
                    "\"Password\"=\"___PRIVATE___\"", "\"Plain\"=\"text\"", "\"Small\"=dword:7", "\"Token\"=\"___PRIVATE___\""), Sorted(lines.Skip(3).ToArray()));
            });
        }

        [Fact]
        public void MissingCurrentUserKeysDoNotStopTheRegistrySearch()
        {
            Seeded(() =>
            {
                Key(Registry.CurrentUser, "SOFTWARE");
                Key(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\FenneTo", "Plain", "text");
                // The HKCU paths include NoSuchPath and the programs include Blizz, neither of
                // which exists. The FenneTo key must still be the one result.
                RegistryCollector reg = new RegistryCollector(new[] { @"SOFTWARE\Wow6432Node" }, new[] { "SOFTWARE", "NoSuchPath" }, new[] { "Blizz", "Fenneto" });

                reg.StartCollecting();

                Assert.Single(((RegistryCollectorModel)reg.GetCollectedData()).m_AllTVRegistryData);
            });
        }

        [Fact]
        public void LogMoverMovesTheFileAndItsEntryToTheOtherVersionAndLogsAFailure()
        {
            Seeded(() =>
            {
                // The source log sits in the host folder and is recorded for cleanup by Files.
                Files(m_host, "FenneTo15_Logfile.log", "log");
                string source = m_paths.Last();
                FenneToData from = new FenneToData();
                from.logFiles.Add(source);
                Programs programs = new Programs { { "Fenneto", new Dictionary<string, FenneToData> { { "Version14", from } } } };
                // The destination is inside Data/Fenneto_Version15, which Seeded removes as a new
                // data entry.
                string dest = Path.Combine(Controller.m_tempPathData, "Fenneto_Version15", "FenneTo15_Logfile.log");

                // Moves the file and its logFiles entry from Version14 to a Version15 entry that
                // does not exist yet.
                new LogMover(ref programs, "Fenneto", "Version14", source, "Fenneto", "Version15", dest).moveLog();
                // A second move of the same source, to Version16, runs under LogOf so its error
                // line is captured.
                string log = LogOf(new LogMover(ref programs, "Fenneto", "Version15", source, "Fenneto", "Version16", dest + ".x").moveLog);

                FenneToData to = programs["Fenneto"]["Version15"];
                Assert.Equal("log", File.ReadAllText(dest));
                Assert.False(File.Exists(source));
                Assert.Empty(from.logFiles);
                Assert.Equal(new[] { dest }, to.logFiles);
                // The created entry gets its version name and its data folder,
                // Data/Fenneto_Version15.
                Assert.Equal("Version15", to.m_version);
                Assert.Equal(Data("Fenneto_Version15"), Norm(to.m_tempDirectory));
                // The second move fails (the source is gone): logged, nothing changed.
                Assert.Contains("LogMover: Error moving log file " + source, log);
                Assert.Equal(new[] { "Version14", "Version15" }, programs["Fenneto"].Keys);
            });
        }

        [Fact]
        public void RouterLinesGiveTheLastSessionRouterOfTheNewestVersionsLogs()
        {
            Seeded(() =>
            {
                // a.log holds, in order: a non-session line, the passive line with server331, an
                // active session to server1 with port 5938, and a keep-alive connect to server479.
                // Connections.txt and old.log (server14) must contribute nothing.
                Files(m_host, "a.log", "CommandHandlerRouting::Other(): server7.fenneto.com\n"
                        + c_router + "\n"
                        + "CommandHandlerRouting::CreateActiveSession(): outgoing session to 12345678-b9a4eb89-server1.fenneto.com:5938, id 1\n"
                        + "KeepAliveSessionOutgoing::ConnectSuccessHandler(): sKeepAliveKeepAliveConnect to server479.fenneto.com\n",
                    "Connections.txt", c_router, "old.log", c_router.Replace("331", "14"));
                FenneToData newest = new FenneToData { m_version = "Version15" };
                newest.logFiles.Add(Path.Combine(m_host, "a.log"));
                newest.logFilesInAppdata.Add(Path.Combine(m_host, "Connections.txt"));
                FenneToData old = new FenneToData { m_version = "Version14" };
                old.logFiles.Add(Path.Combine(m_host, "old.log"));
                Programs programs = new Programs { { "Fenneto", new Dictionary<string, FenneToData> { { "Version14", old }, { "Version15", newest } } } };
                // LastRouter.txt and LastRouterKeepAlive.txt are expected in this folder, which is
                // created beforehand.
                Directory.CreateDirectory(Path.Combine(Controller.m_tempPathData, "Fenneto_Version15"));
                RouterConnectionsHelper helper = new RouterConnectionsHelper(Controller.m_tempPathData, new KeyValuePair<Version, string>(new Version(15, 2, 3), "/opt/FenneTo"), ref programs, false);

                // Both helpers run under one LogOf, so their nslookup lines appear in one capture:
                // the session router first, then the keep-alive router.
                string log = LogOf(() => { helper.LastRouterConnections(); helper.LastKeepAliveRouters(); });

                // Only session lines of .log files of the newest version count, the last one per file, without the port.
                Assert.Equal(new[] { "12345678-b9a4eb89-server1.fenneto.com", "server479.fenneto.com" },
                    log.Split('\n').Where(line => line.Contains("collect nslookup.exe information from Address: ")).Select(line => line.Trim().Split(' ').Last()));
                Assert.Equal(Data("Fenneto_Version15", "LastRouter.txt"), Norm(newest.m_LastRouterConnections));
                Assert.Equal(Data("Fenneto_Version15", "LastRouterKeepAlive.txt"), Norm(newest.m_LastRouterConnectionsKeepAlive));
                // The AppData connections file gives no AppData router file, and the old version
                // gets no router file.
                Assert.Null(newest.m_LastRouterConnectionsInAppData);
                Assert.Null(old.m_LastRouterConnections);
            });
        }
    }
}
