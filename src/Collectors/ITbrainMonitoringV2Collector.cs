/*
 * Copies log, minidump and JSON files of a monitoring program from program files and temp folders
 * into one output folder, then reads its registry data and writes it to a file through
 * RegFileCreator. All results gather in m_itBrainPrograms, keyed by program name, which the model
 * returned by GetCollectedData wraps. StartCollecting must run searchLogfiles before
 * CollectRegistryData, because the file scan creates the program entry that the registry step
 * fills in. Each step catches and logs its own errors, so a failure in one keeps the data gathered
 * so far.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using SupportCollector.DataHelper;


namespace SupportCollector.Collectors
{
    /// <summary>
    /// Collector for ITbrain Logfiles
    /// </summary>
    class ITbrainMonitoringV2Collector : Collector
    {
        #region private 
        /// <summary>
        /// Flat target folder for every copied file and for the registry file; files with the same
        /// name from different source folders overwrite one another here.
        /// </summary>
        string outputDir = Path.Combine(Controller.m_tempPathData, @"ITbrain\MonitoringV2");

        /// <summary>
        /// Matched as case-insensitive substrings of the full path, not as endings, so a file such
        /// as a.log.bak also matches ".log".
        /// </summary>
        string[] m_searchContent = new string[]
            { 
                ".log",
                ".mdmp",
                ".json"
            };
        List<string> m_tmpLogfiles = new List<string>();

        /// <summary>
        /// One FenneToData per program name; searchFilesinDirectory creates the entry on its first
        /// call for that name and merges later results into it.
        /// </summary>
        Dictionary<string, FenneToData> m_itBrainPrograms = new Dictionary<string, FenneToData>();

        static string[] m_RegistrySearchPathsLocalMachine_x64 = new string[] { 
            @"SOFTWARE\Wow6432Node\ITbrain"
        };

        static string[] m_RegistrySearchPathsLocalMachine_x86 = new string[]{
            @"SOFTWARE\ITbrain"
        };

        /// <summary>
        /// Empty, so RegistryCollector gets no current-user paths to search.
        /// </summary>
        static string[] m_RegistrySearchPathsCurrentUser = new string[]{
        };

        static string[] m_searchRegistryProgramms = new string[] {
            @"Monitoring"
        };

        /// <summary>
        /// Program names for the file scan; CollectRegistryData writes registry keys only to the
        /// first of them.
        /// </summary>
        static string[] m_searchProgramms = new string[]
        {
            @"Monitoring"
        };
        #endregion

        /// <summary>
        /// Collector for ITbrain Logfiles
        /// </summary>
        public ITbrainMonitoringV2Collector()
        {
            Logger.WriteInfo(String.Format("########## {0} ##########", this.ToString()));
        }

        public override string ToString()
        {
            return "ITbrainMonitoringCollector";
        }
        public override System.Type GetType()
        {
            return typeof(ITbrainMonitoringV2Collector);
        }
        public override void StartCollecting()

        //start collecting the log files
        {
            Logger.WriteInfo(String.Format("{0}: Start collecting ITbrainMonitoring Data", this.ToString()));

            searchLogfiles();

            CollectRegistryData();

            Logger.WriteInfo(String.Format("{0}: End collecting ITbrainMonitoring Data", this.ToString()));
        }

        public override SupportCollector.CollectorReturnModels.CollectorModel GetCollectedData()
        {
            return new SupportCollector.CollectorReturnModels.ITbrainMonitoringV2CollectorModel(m_itBrainPrograms);
        }

        private void searchLogfiles()
        {
            // Each path is built by plain concatenation, so an unset variable leaves a path that
            // begins with the backslash, which Directory.Exists later checks like any other.
            string windowsTemp = Environment.GetEnvironmentVariable("WINDIR") + "\\Temp\\ITbrain\\Monitoring";
            string temp = Environment.GetEnvironmentVariable("TEMP") + "\\ITbrain\\Monitoring";
            string tmp = Environment.GetEnvironmentVariable("TMP") + "\\ITbrain\\Monitoring";
            string programFiles = Environment.GetEnvironmentVariable("ProgramFiles") + "\\ITbrain\\Monitoring";
            string programFilesx86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)") + "\\ITbrain\\Monitoring";

            string[] searchDirectories;
            // TMP is listed only when it differs from TEMP under exact, case-sensitive string
            // equality.
            if (temp.Equals(tmp))
            {
                searchDirectories = new string[] { programFiles, programFilesx86, windowsTemp, temp };
            }
            else
            {
                searchDirectories = new string[] { programFiles, programFilesx86, windowsTemp, temp, tmp };
            }
            foreach (String program in m_searchProgramms)
            {
                // A 32-bit process on 64-bit Windows gets the x86 folder in both program files variables.
                foreach (string searchPath in searchDirectories.Distinct())
                {
                    // Called even for folders that do not exist, which still creates the program's
                    // entry with empty lists.
                    searchFilesinDirectory(program, searchPath, this.outputDir);
                }
            }
        }

        private void searchFilesinDirectory(string program, string directory, string outputDir)
        {
            try
            {
                List<string> logFiles = new List<string>();
                List<string> installLogs = new List<string>();
                //test if directory exists
                if (Directory.Exists(directory))
                {
                    //get paths of all files in directory
                    string[] allFiles = Directory.GetFiles(directory);
                    // loop through all found files
                    foreach (string filePath in allFiles)
                    {
                        //loop through all search algorithms
                        foreach (string endings in m_searchContent)
                        {
                            //if file contains search pattern copy to temp directory
                            if (filePath.ToUpperInvariant().Contains(endings.ToUpperInvariant()))
                            {
                                // Only the last segment after either slash kind is kept, so files
                                // land directly in the flat output folder under their own names.
                                string[] parts = filePath.Split('\\', '/');
                                // the path, where the files are copied to
                                string tmpPath = Path.Combine(outputDir, parts[parts.Length - 1]);

                                //test if temp directory exists
                                if (!Directory.Exists(outputDir))
                                {
                                    Directory.CreateDirectory(outputDir);
                                }

                                //copy file to tempdirectory
                                try
                                {
                                    // Overwrites an earlier copy with the same name, whether from
                                    // a previous run or from another searched folder.
                                    File.Copy(filePath, tmpPath, true);
                                }
                                catch (Exception e)
                                {
                                    // A file that cannot be copied, such as a log held open, is skipped; the scan goes on.
                                    Logger.WriteError(String.Format("{0}: Error in Collecting Logfile {1} ({2})", this.ToString(), filePath, e.ToString()));
                                    continue;
                                }

                                // Install logs are told apart by the path containing INSTALL.LOG
                                // in any case; every other match, including .mdmp and .json files,
                                // goes into logFiles.
                                if (filePath.ToUpperInvariant().Contains("INSTALL.LOG"))
                                {
                                    installLogs.Add(tmpPath);
                                }
                                else
                                {
                                    logFiles.Add(tmpPath);
                                }
                                // The pattern loop does not stop after a match, so a file such as
                                // a.log.json is copied and listed once for each pattern it
                                // matches.
                                Logger.WriteInfo(String.Format("{0}: Collected log file from {1}", this.ToString(), filePath));
                            }
                        }
                    }
                }
                // The first call for a program takes over the local lists as its own, and later
                // calls append to them, so after the scan the entry holds the files from every
                // searched folder.
                if (!this.m_itBrainPrograms.ContainsKey(program))
                {
                    this.m_itBrainPrograms.Add(program, new FenneToData());
                    this.m_itBrainPrograms[program].m_version = "Version2";
                    this.m_itBrainPrograms[program].logFiles = logFiles;
                    this.m_itBrainPrograms[program].installLogs = installLogs;
                }
                else
                {
                    logFiles.ForEach(logFile =>
                    {
                        this.m_itBrainPrograms[program].logFiles.Add(logFile);
                    });
                    installLogs.ForEach(installLog =>
                    {
                        this.m_itBrainPrograms[program].installLogs.Add(installLog);
                    });
                }
            }
            catch (Exception e)
            {
                // An exception here, for example from Directory.GetFiles, drops this folder's
                // files and leaves the entry uncreated if no earlier call made it.
                Logger.WriteError(String.Format("{0}: Error in Collecting Logfiles searchFilesinDirectory({1})", this.ToString(), e.ToString()));
            }
        }

        private void CollectRegistryData()
        {
            try
            {
                Logger.WriteInfo(String.Format("{0}: Search in RegistryPaths for x86 Architecture", this.ToString()));
                // Only the LocalMachine x86 list is searched.
                RegistryCollector registry = new RegistryCollector(m_RegistrySearchPathsLocalMachine_x86, m_RegistrySearchPathsCurrentUser, m_searchRegistryProgramms);
                registry.StartCollecting();

                SupportCollector.CollectorReturnModels.RegistryCollectorModel registryCollectorModel = (SupportCollector.CollectorReturnModels.RegistryCollectorModel)registry.GetCollectedData();
                // Throws KeyNotFoundException if the file scan never created the entry, and the
                // catch below logs it; the collected keys replace any already stored.
                this.m_itBrainPrograms[m_searchProgramms[0]].registryKeys = registryCollectorModel.m_AllTVRegistryData;
                // Reached only after the keys are assigned, so a failed registry step also means
                // no registry file.
                CreateRegFiles();
            }
            catch (Exception e)
            {
                Logger.WriteError(String.Format("{0}: Error in Collecting ITbrainMonitoring RegistryData ({1})", this.ToString(), e.ToString()));
            }
        }

        private void CreateRegFiles()
        {
            try
            {
                foreach (String program in this.m_itBrainPrograms.Keys)
                {
                    Logger.WriteInfo(String.Format("{0}: Create Regfile for {1} {2}", this.ToString(), program, this.m_itBrainPrograms[program].m_version));
                    // An empty key set is only logged and a file is still created; a null set
                    // makes Count throw, which ends the loop through the catch below.
                    if (this.m_itBrainPrograms[program].registryKeys.Count == 0)
                    {
                        Logger.WriteInfo(String.Format("{0}: No keys found to write for following regfile:  {1} {2}", this.ToString(), program, this.m_itBrainPrograms[program].m_version));
                    }
                    RegFileCreator tmp_creator = new RegFileCreator();
                    // Passes outputDir, the version text (Version2 for entries made by the scan)
                    // and the keys, and appends the value returned by CreateFile to regFiles.
                    this.m_itBrainPrograms[program].regFiles.Add(tmp_creator.CreateFile(outputDir, this.m_itBrainPrograms[program].m_version, this.m_itBrainPrograms[program].registryKeys));
                    Logger.WriteInfo(String.Format("{0}: Created OEM Regfile for {1} {2}", this.ToString(), program, this.m_itBrainPrograms[program].m_version));
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(String.Format("{0}: Error in creating Regfiles ({1})", this.ToString(), e.ToString()));
            }
            Logger.WriteInfo(String.Format("{0}: Finished creating regfiles", this.ToString()));
        }
    }
}
