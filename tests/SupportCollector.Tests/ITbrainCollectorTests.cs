/*
 * Tests the ITbrain collectors and the file and registry helpers under them against a fake Windows
 * host. Each test calls Prepare, which removes the ITbrain registry key and folders an earlier run
 * left and sets up a fresh host root. It then seeds files with Seed and values with SeedKey, runs
 * a collector or helper, and compares the files written under Controller.m_tempPathData, listed by
 * Names, with the expected relative paths. Every test ends in a finally block calling Cleanup, so
 * a failed assertion still leaves nothing behind for the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SupportCollector.Collectors;
using SupportCollector.CollectorReturnModels;
using SupportCollector.DataHelper;
using Xunit;

namespace SupportCollector.Tests
{
    using SupportCollector.DataHelper.TypeHelper;

    public class ITbrainCollectorTests
    {
        private const string c_key = @"SOFTWARE\ITbrain";
        private const string c_jobId = "{6E820F39-1F0F-4C22-A9F6-5E7CAE6F6FA7}";
        /// <summary>
        /// Backup jobs and the ITbrain folder they sit in are created here, outside the host root,
        /// so Cleanup has to delete this folder on its own.
        /// </summary>
        private static readonly string s_commonData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ITbrain");

        /// <summary>
        /// Host and controller set up, no ITbrain data left; returns the host root.
        /// </summary>
        private static string Prepare()
        {
            Controller.GetInstance();
            // Cleanup runs before HostEnvironment.Prepare, while the previous test's settings
            // still hold, so it removes what that test left; Prepare then deletes and recreates
            // the host root itself.
            Cleanup(null);
            return HostEnvironment.Prepare();
        }

        private static void Cleanup(string p_root)
        {
            // The false argument makes a missing key no error, as on a first run.
            Registry.LocalMachine.DeleteSubKeyTree(c_key, false);
            // p_root is null when called from Prepare; Directory.Exists gives false for null, so
            // that entry is skipped.
            foreach (string folder in new[] { s_commonData, Path.Combine(Path.GetTempPath(), "ITbrain"), Path.Combine(Controller.m_tempPathData, "ITbrain"), p_root })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// Each file holds its own name as content; the folder is returned so it can be kept and
        /// reused, as v1, v2, flat and product are.
        /// </summary>
        private static string Seed(string p_folder, params string[] p_names)
        {
            Directory.CreateDirectory(p_folder);
            foreach (string name in p_names)
            {
                File.WriteAllText(Path.Combine(p_folder, name), name);
            }
            return p_folder;
        }

        /// <summary>
        /// CreateSubKey creates every missing key on the way, so a nested path such as
        /// Subtree\Jobs\Daily needs no parent seeded first.
        /// </summary>
        private static void SeedKey(string p_subKey, string p_name, string p_value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(c_key + @"\" + p_subKey))
            {
                key.SetValue(p_name, p_value);
            }
        }

        /// <summary>
        /// The files below p_folder as relative '/' paths in ordinal order.
        /// </summary>
        private static string[] Names(string p_folder)
        {
            // p_folder must not end in a separator, or the Substring cuts off each name's first
            // letter; for example, folder /x/out and file /x/out/Deep/c.log give Deep/c.log.
            return Directory.GetFiles(p_folder, "*", SearchOption.AllDirectories)
                .Select(file => file.Substring(p_folder.Length + 1).Replace('\\', '/'))
                .OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        private static string Output(string p_program)
        {
            return Path.Combine(Controller.m_tempPathData, "ITbrain", p_program);
        }

        [Fact]
        public void MonitoringV1CopiesLogsSettingsAndConfigOfTheAgentFolder()
        {
            string root = Prepare();
            try
            {
                // notes.txt is a file the collector must leave behind.
                Seed(Path.Combine(root, "Program Files (x86)", "ITbrain Agent"), "agent.log", "settings.ini", "config.xml", "notes.txt");

                ITbrainMonitoringV1Collector collector = new ITbrainMonitoringV1Collector();
                collector.StartCollecting();

                Assert.Equal(new[] { "agent.log", "config.xml", "settings.ini" }, Names(Output("MonitoringV1")));
                // One listed path per copied file, and each path names an existing file.
                List<string> listed = ((ITbrainMonitoringV1CollectorModel)collector.GetCollectedData()).m_tmpLogfiles;
                Assert.Equal(3, listed.Count);
                Assert.All(listed, path => Assert.True(File.Exists(path)));
            }
            finally
            {
                Cleanup(root);
            }
        }

        [Fact]
        public void MonitoringV2CopiesProgramAndTempFilesKeepsInstallLogApartAndWritesTheRegFile()
        {
            string root = Prepare();
            try
            {
                // readme.txt must not be collected; install.log is copied but kept apart from the
                // logs.
                Seed(Path.Combine(root, "Program Files", "ITbrain", "Monitoring"), "monitor.log", "crash.mdmp", "state.json", "install.log", "readme.txt");
                // A second source folder; its update.log ends up beside the program's own files.
                Seed(Path.Combine(root, "Temp", "ITbrain", "Monitoring"), "update.log");
                SeedKey("Monitoring", "Version", "2.1");

                ITbrainMonitoringV2Collector collector = new ITbrainMonitoringV2Collector();
                collector.StartCollecting();

                // Five copied files plus the .reg text of the Monitoring key; readme.txt is
                // dropped.
                Assert.Equal(new[] { "Reg_Version2.reg.txt", "crash.mdmp", "install.log", "monitor.log", "state.json", "update.log" }, Names(Output("MonitoringV2")));
                FenneToData data = ((ITbrainMonitoringV2CollectorModel)collector.GetCollectedData()).m_itBrainPrograms["Monitoring"];
                // Of the five copied files, install.log goes to installLogs only, leaving 4 in
                // logFiles: monitor.log, crash.mdmp, state.json and update.log.
                Assert.Equal(4, data.logFiles.Count);
                Assert.EndsWith("install.log", Assert.Single(data.installLogs));
                Assert.Contains("\"Version\"=\"2.1\"", File.ReadAllText(Assert.Single(data.regFiles)));
            }
            finally
            {
                Cleanup(root);
            }
        }

        [Fact]
        public void ALogHeldOpenIsSkippedAndTheRestOfItsFolderIsStillCollected()
        {
            string root = Prepare();
            try
            {
                string v1 = Seed(Path.Combine(root, "Program Files (x86)", "ITbrain Agent"), "agent.log", "settings.ini", "config.xml");
                string v2 = Seed(Path.Combine(root, "Program Files", "ITbrain", "Monitoring"), "monitor.log", "state.json", "update.log");
                // The first file of each folder, as the collectors list them, is held open as a running agent holds its log.
                using (new FileStream(Directory.GetFiles(v1)[0], FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                using (new FileStream(Directory.GetFiles(v2)[0], FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    // Both collectors run inside the using blocks, while the two files are still
                    // locked.
                    ITbrainMonitoringV1Collector monitoringV1 = new ITbrainMonitoringV1Collector();
                    monitoringV1.StartCollecting();
                    ITbrainMonitoringV2Collector monitoringV2 = new ITbrainMonitoringV2Collector();
                    monitoringV2.StartCollecting();

                    // Three seeded files minus the locked one gives 2, so the collector carries on
                    // past the failed copy.
                    Assert.Equal(2, ((ITbrainMonitoringV1CollectorModel)monitoringV1.GetCollectedData()).m_tmpLogfiles.Count);
                    FenneToData data = ((ITbrainMonitoringV2CollectorModel)monitoringV2.GetCollectedData()).m_itBrainPrograms["Monitoring"];
                    // None of the three files is install.log, so all three are log candidates and
                    // the locked one leaves 2.
                    Assert.Equal(2, data.logFiles.Count);
                }
            }
            finally
            {
                Cleanup(root);
            }
        }

        [Fact]
        public void BackupCollectsTheJobFolderTheProductLogsAndTheRegFile()
        {
            string root = Prepare();
            try
            {
                // The job folder's name is the job's id, here c_jobId.
                string job = Path.Combine(s_commonData, "Backup", "Jobs", c_jobId);
                Seed(Path.Combine(job, "Logs"), "job.log");
                Seed(job, "Config.xml");
                // backup.exe is seeded as a file that must not be copied.
                string product = Seed(Path.Combine(root, "Program Files", "ITbrain", "Backup"), "service.log", "itbrain_backup_db.json", "backup.exe");
                Seed(Path.Combine(product, "Internal", "Logs"), "internal.log");
                SeedKey("Backup", "Destination", "nas01");

                ITbrainBackupCollector collector = new ITbrainBackupCollector();
                collector.StartCollecting();

                // The job folder appears twice, under Jobs with its Logs subfolder kept and under
                // ProgramData flattened; Internal/Logs becomes InternalLogs, and backup.exe is
                // left out.
                Assert.Equal(new[] { "InternalLogs/internal.log", "Jobs/Config.xml", "Jobs/Logs/job.log", "ProgramData/Config.xml", "ProgramData/job.log", "Reg_Backup.reg.txt", "itbrain_backup_db.json", "service.log" },
                    Names(Output("Backup")));
                CollectedData data = ((ITbrainBackupCollectorModel)collector.GetCollectedData()).m_collectedData;
                // Eight output names less the .reg text: 1 internal log, 2 in Jobs, 2 in
                // ProgramData, the database json and service.log make 7.
                Assert.Equal(7, data.files.Count);
                Assert.Contains("\"Destination\"=\"nas01\"", File.ReadAllText(data.registryFile));
            }
            finally
            {
                Cleanup(root);
            }
        }

        [Fact]
        public void BackupWithoutAJobFolderIsNotInstalledAndCopiesNothing()
        {
            string root = Prepare();
            try
            {
                Seed(Path.Combine(root, "Program Files", "ITbrain", "Backup"), "service.log");
                SeedKey("Backup", "Destination", "nas01");

                // First no Jobs folder at all, then an empty one.
                foreach (bool emptyJobs in new[] { false, true })
                {
                    if (emptyJobs)
                    {
                        Directory.CreateDirectory(Path.Combine(s_commonData, "Backup", "Jobs"));
                    }
                    ITbrainBackupCollector collector = new ITbrainBackupCollector();
                    collector.StartCollecting();

                    Assert.Null(((ITbrainBackupCollectorModel)collector.GetCollectedData()).m_collectedData);
                    // Prepare removed the output folder, so its absence shows the collector
                    // created nothing, in either round.
                    Assert.False(Directory.Exists(Output("Backup")));
                }
            }
            finally
            {
                Cleanup(root);
            }
        }

        [Fact]
        public void AntiMalwareCollectsItsLogsAndRegFileOnlyWhenItsKeyExists()
        {
            string root = Prepare();
            try
            {
                Seed(Path.Combine(root, "Program Files", "ITbrain", "AntiMalware"), "engine.log", "engine.cfg");
                // The scan log is seeded under the process's temp path, not the host root.
                Seed(Path.Combine(Path.GetTempPath(), "ITbrain", "AntiMalware", "Scans"), "scan.log");

                // Without the AntiMalware key, the seeded files are ignored entirely.
                ITbrainAntiMalwareCollector absent = new ITbrainAntiMalwareCollector();
                absent.StartCollecting();
                Assert.Null(((ITbrainAntiMalwareCollectorModel)absent.GetCollectedData()).m_collectedData);
                Assert.False(Directory.Exists(Output("AntiMalware")));

                SeedKey("AntiMalware", "Engine", "1.0");
                ITbrainAntiMalwareCollector collector = new ITbrainAntiMalwareCollector();
                collector.StartCollecting();

                // engine.cfg is not taken, and the scan log keeps its Scans folder under Temp.
                Assert.Equal(new[] { "Reg_AntiMalware.reg.txt", "Temp/Scans/scan.log", "engine.log" }, Names(Output("AntiMalware")));
                CollectedData data = ((ITbrainAntiMalwareCollectorModel)collector.GetCollectedData()).m_collectedData;
                // engine.log and scan.log; the .reg text is kept apart in registryFile.
                Assert.Equal(2, data.files.Count);
                Assert.Contains("\"Engine\"=\"1.0\"", File.ReadAllText(data.registryFile));
            }
            finally
            {
                Cleanup(root);
            }
        }

        [Fact]
        public void FileHelperCopiesOnlyMatchingEndingsAndDescendsOnlyWhereTheFlagSays()
        {
            string root = Prepare();
            try
            {
                // Cases for the ending rules: a.LOG tests letter case, settings.ini.bak shows an
                // ending must end the name, log.txt matches no ending, and sub/b.log lies below a
                // folder that is not descended into.
                string flat = Seed(Path.Combine(root, "flat"), "a.LOG", "settings.ini", "settings.ini.bak", "log.txt");
                Seed(Path.Combine(flat, "sub"), "b.log");
                string deep = Seed(Path.Combine(root, "deep"), "c.log");
                // d.dat tests the endings filter inside a folder where descent is on.
                Seed(Path.Combine(deep, "sub", "inner"), "d.log", "d.dat");
                string output = Path.Combine(root, "out");

                // The missing folder and the missing file are skipped without failing the run.
                FileCollectorHelper helper = new FileCollectorHelper(new DataToCollect
                {
                    program = "Rules",
                    directories = new List<CollectableDirectory>
                    {
                        new CollectableDirectory { path = flat, outputDirectory = "Flat", collectSubdirectories = false },
                        new CollectableDirectory { path = deep, outputDirectory = "Deep", collectSubdirectories = true },
                        new CollectableDirectory { path = Path.Combine(root, "missing"), outputDirectory = "Missing", collectSubdirectories = true }
                    },
                    files = new List<CollectableFile>
                    {
                        new CollectableFile { path = Path.Combine(flat, "log.txt"), outputDirectory = "Files" },
                        new CollectableFile { path = Path.Combine(root, "missing.txt"), outputDirectory = "Files" }
                    },
                    extensions = new List<string> { ".log", "settings.ini" },
                    outputDirectory = output
                });
                helper.CollectFiles();

                // log.txt arrives through the explicit file list, which ignores the endings, not
                // through Flat; under Deep the subfolder path is kept.
                Assert.Equal(new[] { "Deep/c.log", "Deep/sub/inner/d.log", "Files/log.txt", "Flat/a.LOG", "Flat/settings.ini" }, Names(output));
                CollectedData data = helper.GetCollectedData();
                Assert.Equal("Rules", data.program);
                // One entry per copied file; the missing sources add none.
                Assert.Equal(5, data.files.Count);
            }
            finally
            {
                Cleanup(root);
            }
        }

        [Fact]
        public void RegistryHelperWritesTheValuesOfTheWholeSubtree()
        {
            string root = Prepare();
            try
            {
                // Three levels under Subtree, one value each.
                SeedKey("Subtree", "Top", "t");
                SeedKey(@"Subtree\Jobs", "Middle", "m");
                SeedKey(@"Subtree\Jobs\Daily", "Deep", "d");

                RegistryCollectorHelper helper = new RegistryCollectorHelper(new DataToCollect
                {
                    program = "Subtree",
                    outputDirectory = Path.Combine(root, "reg"),
                    registry = new List<IReg> { new RegKey("Subtree", c_key) { m_baseHive = Registry.LocalMachine } }
                });
                helper.CollectRegistry();

                CollectedData data = helper.GetCollectedData();
                // All three values are found though only Subtree is named, so the helper walks
                // every subkey below it.
                Assert.Equal(new[] { "Deep", "Middle", "Top" }, data.registry.Select(value => value.m_name).OrderBy(name => name));
                Assert.Contains("\"Deep\"=\"d\"", File.ReadAllText(data.registryFile));
            }
            finally
            {
                Cleanup(root);
            }
        }

        [Fact]
        public void RegistryHelperSkipsAMissingKeyAndExpandsTheKeysAfterIt()
        {
            string root = Prepare();
            try
            {
                // Subtree itself holds no value, only its Jobs subkey does.
                SeedKey(@"Subtree\Jobs", "Middle", "m");

                // Missing is listed first, so its absence must not stop the key after it.
                RegistryCollectorHelper helper = new RegistryCollectorHelper(new DataToCollect
                {
                    program = "Subtree",
                    outputDirectory = Path.Combine(root, "reg"),
                    registry = new List<IReg> { new RegKey("Missing", c_key) { m_baseHive = Registry.LocalMachine }, new RegKey("Subtree", c_key) { m_baseHive = Registry.LocalMachine } }
                });
                helper.CollectRegistry();

                // Middle can only come from expanding Subtree, which comes after the failed
                // Missing key.
                Assert.Contains("\"Middle\"=\"m\"", File.ReadAllText(helper.GetCollectedData().registryFile));
            }
            finally
            {
                Cleanup(root);
            }
        }
    }
}
