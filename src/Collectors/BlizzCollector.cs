/*
 * Gathers the registry data, log files, install logs, dump files and COM API results of the Blizz
 * program, plus one optional extra program name, into a nested dictionary keyed first by program
 * name and then by version key such as "Version15". StartCollecting runs the steps in a fixed
 * order, and each step reads what the earlier ones left in the shared fields: m_tvPrograms,
 * m_tempData, m_appDataLogs, m_currentVersion and g_newestInstallDir. Files are copied into
 * folders under Controller.m_tempPathData and then moved into per-version subfolders, and each
 * moved path is written back into the collections. GetCollectedData wraps the collections in a
 * model afterwards.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.IO;
using System.Text.RegularExpressions;
using SupportCollector.DataHelper;
using SupportCollector.CollectorReturnModels;

namespace SupportCollector.Collectors
{
    class BlizzCollector : Collector
    {
        // Pathlist for the registry searcher search
        private static string[] m_RegistrySearchPathsLocalMachine_x64 = new[] { @"SOFTWARE\Wow6432Node" };
        /// <summary>
        /// Root used for the local machine search on 32-bit systems, in place of the Wow6432Node
        /// root. The current-user root is the same on both kinds of system.
        /// </summary>
        private static string[] m_RegistrySearchPathsLocalMachine_x86 = new[] { @"SOFTWARE" };
        private static string[] m_RegistrySearchPathsCurrentUser = new[] { @"SOFTWARE" };

        /// <summary>
        /// Static, so the constructor's replacement with the additional program name stays in
        /// effect for every instance created afterwards.
        /// </summary>
        private static string[] m_searchProgramms = new[] { "Blizz" };

        private static string[] m_AppDataPathNames = new[]{"Blizz"};

        /// <summary>
        /// Only handed on to RouterConnectionsHelper at the end of StartCollecting.
        /// </summary>
        private String g_tmpFilePath;
        /// <summary>
        /// Cached by GetNeutralInstallDir. Once it is set, later calls return it without reading
        /// their registry list.
        /// </summary>
        private string m_neutralInstallDir;
        /// <summary>
        /// "Version" plus the major version from the registry, for example "Version15", cached by
        /// GetCurrentVersion. It stays null when no "Version" value exists, and CollectLogFiles
        /// then skips copying current-version TMP logs.
        /// </summary>
        private string m_currentVersion;
        /// <summary>
        /// Paths of AppData files copied by CollectLogFiles. LogfilesInAppdataToVersions replaces
        /// each entry that it moves with the file's new path.
        /// </summary>
        private List<string> m_appDataLogs = new List<string>();

        private String g_additionalBlizzVersionName;

        /// <summary>
        /// Only handed on to RouterConnectionsHelper.
        /// </summary>
        private bool winMTRAvailable;

        /// <summary>
        /// Passed to ComApiCollector in CheckAPI. The constructor sets it to false, so it must be
        /// set before StartCollecting to have any effect.
        /// </summary>
        public bool InstallAPI { get; set; }

        /// <summary>
        /// Outer key is the program name ("Blizz", "Server" or another top-level registry name),
        /// inner key is the version key ("Version15") or a special entry ("Outlook AddIn",
        /// "Connections"). LogMover and RouterConnectionsHelper receive this dictionary by ref.
        /// </summary>
        private Dictionary<string, Dictionary<string, FenneToData>> m_tvPrograms = new Dictionary<string, Dictionary<string, FenneToData>>();

        /// <summary>
        /// Paths of files copied from the temporary directories, which AddTempDataToVersion later
        /// moves and files under a version.
        /// </summary>
        private List<string> m_tempData = new List<string>();
        /// <summary>
        /// Stays an empty list unless ComApiCollector returns non-null results.
        /// </summary>
        private List<KeyValuePair<string, string>> m_apiResults = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Makes sure only the first "Blizz" registry entry sets the install directory of its
        /// version.
        /// </summary>
        private bool initBlizzData = true;

        /// <summary>
        /// Starts at version 0.0.0 with an empty path, so the first version that parses replaces
        /// it. If none parses, CheckAPI receives the empty path.
        /// </summary>
        private KeyValuePair<Version, string> g_newestInstallDir = new KeyValuePair<Version, string>(new Version("0.0.0"), "");

        public BlizzCollector(bool winMTRAvailable, String p_additionalTvVersionName, String p_tmpFilePath)
        {
            this.winMTRAvailable = winMTRAvailable;
            this.g_tmpFilePath = p_tmpFilePath;
            this.g_additionalBlizzVersionName = p_additionalTvVersionName;
            // Both a null value and the literal string "null" count as no additional program name.
            if (p_additionalTvVersionName != "null" && p_additionalTvVersionName != null)
            {
                m_searchProgramms = new String[] { "Blizz", p_additionalTvVersionName };
                m_AppDataPathNames = new string[] { "Blizz", p_additionalTvVersionName };
            }

            Logger.WriteInfo(String.Format("########## {0} ##########", this.ToString()));

            InstallAPI = false;
        }

        public override string ToString()
        {
            return "BlizzCollector";
        }

        /// <summary>
        /// Hides object.GetType. It reports the model type FenneToCollectorModel, even though
        /// GetCollectedData returns a BlizzCollectorModel.
        /// </summary>
        public override Type GetType() { return typeof(FenneToCollectorModel);}

        /// <summary>
        /// The order matters: the registry step creates the version entries and the newest install
        /// dir, the API check and log collection read them, and the mapping steps move the copied
        /// files into version folders before the router helper runs.
        /// </summary>
        public override void StartCollecting()
        {
            try
            {
                Logger.WriteInfo(String.Format("{0}: Start collecting", this.ToString()));
           
                CollectRegistryData();
                // Relies on g_newestInstallDir, which CreateRegFiles fills during
                // CollectRegistryData.
                CheckAPI();
                // Needs m_InstallDir, m_tempDirectory and m_currentVersion, which the registry
                // step has already set.
                CollectLogFiles();
                // Both mapping steps work only on the lists that CollectLogFiles filled.
                LogfilesinInstallDirToVersions();
                LogfilesInAppdataToVersions();
                // Must run before AddTempDataToVersion, because it adds the copied install logs to
                // m_tempData.
                CollectInstallLogFiles();
                AddTempDataToVersion();

                // Runs last, so it sees m_tvPrograms with every file already mapped to its
                // version.
                RouterConnectionsHelper connectionsHelper = new RouterConnectionsHelper(g_tmpFilePath, g_newestInstallDir, ref m_tvPrograms, winMTRAvailable);

                connectionsHelper.LastRouterConnections();
                connectionsHelper.LastKeepAliveRouters();
       
                Logger.WriteInfo(String.Format("{0}: End collecting", this.ToString()));
            }
            catch (Exception e)
            {
                // Only exceptions that a step does not catch itself reach this point, for example
                // from LogfilesinInstallDirToVersions or AddTempDataToVersion, and the steps after
                // it are then skipped.
                Logger.WriteError(String.Format("{0}: Error collecting Blizz data ({1})", this.ToString(),e.ToString()));
            }
        }

        /// <summary>
        /// Builds a new model from the current collections on every call. Before StartCollecting
        /// has run, they are empty.
        /// </summary>
        public override CollectorModel GetCollectedData()
        {
            // m_appDataLogs stays empty if CollectLogFiles failed before reading the AppData
            // folder.
            return new BlizzCollectorModel(m_tvPrograms, m_appDataLogs, m_apiResults);
        }

        /// <summary>
        /// Picks the registry roots by OS bitness; on 64-bit systems only the Wow6432Node root is
        /// searched under the local machine. It then turns the result into version entries and
        /// writes .reg files, and that order is needed because CreateRegFiles reads the
        /// importantData that ReadProgramsFromRegistryData fills.
        /// </summary>
        private void CollectRegistryData()
        {
            try
            {
                RegistryCollector registrySearch;
                if (Helper.is64BitOS())
                {
                    Logger.WriteInfo(String.Format("{0}: Search in RegistryPaths for x64 and x86 Architecture", this.ToString()));
                    registrySearch = new RegistryCollector(m_RegistrySearchPathsLocalMachine_x64, m_RegistrySearchPathsCurrentUser, m_searchProgramms);
                }
                else
                {
                    Logger.WriteInfo(String.Format("{0}: Search in RegistryPaths for x86 Architecture", this.ToString()));
                    registrySearch = new RegistryCollector(m_RegistrySearchPathsLocalMachine_x86, m_RegistrySearchPathsCurrentUser, m_searchProgramms);
                }

                registrySearch.StartCollecting();
                RegistryCollectorModel data = (RegistryCollectorModel)registrySearch.GetCollectedData();

                ReadProgramsFromRegistryData(data.m_AllTVRegistryData);
                Logger.WriteInfo(String.Format("{0}: create RegFiles in tempPath", this.ToString()));
                CreateRegFiles();
            }
            catch (Exception e)
            {
                Logger.WriteError(String.Format("{0}: Error in Collecting BlizzData ({1})", this.ToString(), e.ToString()));
            }
        }
		
        /// <summary>
        /// Turns the top-level registry entries into m_tvPrograms. Under the "Blizz" entry, all
        /// values and subkeys are wrapped in one key named after the current version, so they
        /// become that single version. Any other name becomes its own program, with its subkeys as
        /// versions. FindImportantData is called at the end on every version that was found.
        /// </summary>
        private void ReadProgramsFromRegistryData(List<IReg> p_registrieEntries)
        {
            foreach (IReg entry in p_registrieEntries)
            {
                Logger.WriteInfo(String.Format("{0} : Read Programs from Registry ", this.ToString()));
                if (entry.m_name.Equals("Blizz"))
                {
                    List<IReg> tempSubKeys = entry.m_subKeys;
                    List<IReg> tempEntries = new List<IReg>();

                    if (!(m_tvPrograms.ContainsKey(entry.m_name)))
                    {
                        m_tvPrograms.Add(entry.m_name, new Dictionary<string, FenneToData>());
                    }

                    try
                    {
                        // The wrapper key is named after the current version, for example
                        // "Version15", and it takes over all of the entry's original subkeys.
                        RegKey currentVersionKey = new RegKey(this.GetCurrentVersion(tempSubKeys), entry.m_path);
                        currentVersionKey.m_subKeys = tempSubKeys;

                        // Replaces the subkeys on the registry model entry itself, so the entry
                        // now holds only the wrapper.
                        entry.m_subKeys = new List<IReg>();
                        entry.m_subKeys.Add(currentVersionKey);

                        ReadVersionsFromRegistryData(entry.m_name, entry.m_subKeys);

                        Dictionary<string, FenneToData> value;

                        // Runs for the first "Blizz" entry only. It gives the current version the
                        // install directory found among the original subkeys.
                        if (entry.m_name != null
                        && m_tvPrograms.TryGetValue(entry.m_name, out value) && this.initBlizzData == true)
                        {
                            FenneToData update;
                            string key = GetCurrentVersion(tempSubKeys);
                            // The updated data is removed and added again under the same key, so
                            // the dictionary ends up holding it.
                            if (key != null && value.TryGetValue(key, out update))
                            {
                                update.m_InstallDir = GetNeutralInstallDir(tempSubKeys);
                                value.Remove(key);
                                value.Add(key, update);
                            }
                            this.initBlizzData = false;
                        }
                    }
                    catch (Exception)
                    {
                        Logger.WriteError(String.Format("{0}: Error reading programs from registry", this.ToString()));
                    }
                }
                // "Blizz" is already a key at this point, so this branch only handles other names.
                // A name that appears again after its first entry is not read a second time.
                if (!m_tvPrograms.ContainsKey(entry.m_name))
                {
                    m_tvPrograms.Add(entry.m_name, new Dictionary<string, FenneToData>());
                    ReadVersionsFromRegistryData(entry.m_name, entry.m_subKeys);
                }
            }

            // FindImportantData runs only after every entry has been read, so it covers all
            // versions, including those added under "Server".
            foreach (KeyValuePair<string, Dictionary<string, FenneToData>> pair in m_tvPrograms)
            {
                foreach(KeyValuePair<string, FenneToData> data in pair.Value)
                    data.Value.FindImportantData();
                   
            }
        }

        /// <summary>
        /// A child named "Server" becomes its own program, and its children are read recursively as
        /// that program's versions. Any other child is a version of p_program. The first child with
        /// a given name creates its data, and a later child with the same name only adds its key.
        /// For example, program "Blizz" with child "Version15" gets the temp directory
        /// "&lt;m_tempPathData&gt;\Blizz_Version15".
        /// </summary>
        private void ReadVersionsFromRegistryData(string p_program, List<IReg> p_registryEntry)
        {
            foreach (IReg entry in p_registryEntry)
            {
                if (entry != null && entry.m_name != null)
                {
                    if (entry.m_name == "Server")
                    {

                        if (m_tvPrograms.ContainsKey(entry.m_name))
                        {
                            ReadVersionsFromRegistryData(entry.m_name, entry.m_subKeys);
                        }
                        else
                        {
                            m_tvPrograms.Add(entry.m_name, new Dictionary<string, FenneToData>());
                            ReadVersionsFromRegistryData(entry.m_name, entry.m_subKeys);
                        }
                    }
                    else if (m_tvPrograms[p_program].ContainsKey(entry.m_name))
                    {
                        m_tvPrograms[p_program][entry.m_name].registryKeys.Add(entry);
                    }
                    else
                    {
                        FenneToData data = new FenneToData();
                        data.m_version = entry.m_name;
                        data.m_tempDirectory = Path.Combine(Controller.m_tempPathData, p_program + "_" + entry.m_name);

                        data.registryKeys.Add(entry);
                        m_tvPrograms[p_program].Add(entry.m_name, data);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one .reg file per version into that version's temp directory, even when it has no
        /// keys, in which case this is only logged. It also keeps the install directory of the
        /// highest parsable "Version" value in g_newestInstallDir.
        /// </summary>
        private void CreateRegFiles()
        {
            try
            {
                foreach (KeyValuePair<string, Dictionary<string, FenneToData>> pair in m_tvPrograms)
                {
                    foreach (KeyValuePair<string, FenneToData> data in pair.Value)
                    {
                        Logger.WriteInfo(String.Format("{0}: Create Regfile for {1} {2}", this.ToString(), pair.Key, data.Key));

                        if (data.Value.registryKeys.Count == 0)
                        {
                            Logger.WriteInfo(String.Format("{0}: No keys found to write for following regfile:  {1} {2}",
                                this.ToString(), pair.Key, data.Key));
                        }

                        RegFileCreator regFileCreator = new RegFileCreator();

                        // Create <version>.reg File
                        data.Value.regFiles.Add(regFileCreator.CreateFile(data.Value.m_tempDirectory, data.Key, data.Value.registryKeys));

                        String version;
                        String intallationDir;

                        if (data.Value.importantData.TryGetValue("Version", out version)
                            && data.Value.importantData.TryGetValue("InstallationDirectory", out intallationDir))
                        {
                            Logger.WriteInfo(String.Format("{0}: Save Installpath of version {1} for API: {2}", this.ToString(), version, intallationDir));
                            Version v;

                            try
                            {
                                // "Beta" is removed before parsing, so "15.4.3 Beta" becomes
                                // 15.4.3. A value that still fails to parse skips only this
                                // version's comparison, because its .reg file was already written.
                                v = new Version(version.Replace("Beta", "").Trim());
                                 Logger.WriteInfo(String.Format("{0}: Saved Installpath for API: {1}", this.ToString(), v.ToString()));
                            }
                            catch (Exception e)
                            {
                                Logger.WriteError(String.Format("{0} : Error when trying to create verison object. Perhabs wrong version entry in registry! ({1})", this.ToString(), e.ToString()));
                                continue;
                            }

                            // Save the newest install dir
                            if (g_newestInstallDir.Key.CompareTo(v) < 0)
                            {
                                Logger.WriteInfo(String.Format("{0}: Set newest install directory to : {1}", this.ToString(), intallationDir));
                                g_newestInstallDir = new KeyValuePair<Version, string>(v, intallationDir);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception that gets here stops the .reg files and comparisons of all the
                // remaining versions.
                Logger.WriteError(String.Format("{0}: Error in creating Regfiles ({1})",this.ToString(),e.ToString()));
            }
            Logger.WriteInfo(String.Format("{0}: Finished creating regfiles", this.ToString()));
        }

        /// <summary>
        /// Runs ComApiCollector against the newest install directory, which is empty when none was
        /// found. A NullReferenceException is logged as a warning meaning no API result was found,
        /// and any other exception is logged as an error.
        /// </summary>
        private void CheckAPI()
        {
            try
            {
                ComApiCollector comApiCollector = new ComApiCollector(g_newestInstallDir.Value, InstallAPI, "", true);
                Logger.WriteInfo(String.Format("{0}: Start ComApiCollector", this.ToString()));

                comApiCollector.StartCollecting();

                Logger.WriteInfo(String.Format("{0}: End ComApiCollector", this.ToString()));
                // GetCollectedData is called once for the null check and once again for the cast.
                if(comApiCollector.GetCollectedData() != null)
                { 
                    Logger.WriteInfo(String.Format("{0}: Create ComApiCollectorModel", this.ToString()));

                    ComApiCollectorModel apiCollectorModel= (ComApiCollectorModel)comApiCollector.GetCollectedData();
                    if (apiCollectorModel.m_results != null)
                            m_apiResults = apiCollectorModel.m_results;

                    Logger.WriteInfo(String.Format("{0}: Created ComApiCollectorModel", this.ToString()));
                }
            }
            catch(NullReferenceException)
            {
                Logger.WriteWarn(String.Format("{0}: Warning in CheckApi(): No Result found for the ComApiCollector(), maybe there is no Blizz Meeting Add-In for Outlook installed.", this.ToString()));
            }
            catch (Exception e)
            {
                Logger.WriteError(String.Format("{0}: Error in CheckApi() ({1})", this.ToString(), e.ToString()));
            }
        }

        /// <summary>
        /// Searches a subfolder named after each program in TMP, in TEMP and in %WINDIR%\temp, and
        /// copies files whose name contains "BlizzInstall.log" and ends with one of the listed
        /// types. For example, "TV15BlizzInstall.log" found through TMP gives version "15" and is
        /// copied to "&lt;m_tempPathData&gt;\Blizz_Version15\TMPData\Version15\".
        /// </summary>
        private void CollectInstallLogFiles()
        {
            try
            {
                string[] temporaryDirectoryEnvironmentVars;
                // When TMP and TEMP point to the same folder, it is searched only once.
                if(Environment.GetEnvironmentVariable("TMP") == Environment.GetEnvironmentVariable("TEMP"))
                {
                    temporaryDirectoryEnvironmentVars = new String[] { "TMP", "WINDIR" };
                }
                else
                {
                    temporaryDirectoryEnvironmentVars = new String[] { "TMP", "TEMP", "WINDIR" };
                }  
                
                foreach (string env in temporaryDirectoryEnvironmentVars)
                {
                    string envValue = Environment.GetEnvironmentVariable(env);
                    if (env == "WINDIR")
                        envValue += "\\temp";     //Only the installation Logfiles are in the TEMP Directory if this env Variable is used
                    Logger.WriteInfo(String.Format("{0}: Start collecting install logfiles in " + env + ": " + envValue, this.ToString()));

                    foreach (string programm in m_tvPrograms.Keys)
                    {
                        string tempInstallDir = Path.Combine(envValue, programm);

                        string desDirectory = Controller.m_tempPathData;
                        string outputVersionName = "";

                        List<String> filetypes = new List<string>(new string[] { ".log", ".mdmp", ".ini", "Connections.txt", "Connections_incoming.txt"});

                        if (Directory.Exists(tempInstallDir))
                        {
                            String[] installFiles = Directory.GetFiles(tempInstallDir);
                            foreach (String sourceFile in installFiles)
                            {
                                foreach (string type in filetypes)
                                {
                                    if(sourceFile.EndsWith(type) && sourceFile.Contains("BlizzInstall.log"))
                                    {

                                        Regex regex = new Regex(@"[\\/]");
                                        String[] foldersInPath = regex.Split(sourceFile);

                                        // The version is what remains of the file name after
                                        // "BlizzInstall.log" and then "TV" are removed.
                                        outputVersionName = foldersInPath[foldersInPath.Length - 1].Replace("BlizzInstall.log","");
                                        outputVersionName = outputVersionName.Replace("TV", "");

                                        if (!Directory.Exists(desDirectory + programm + "_Version" + outputVersionName + "\\" + env +"Data"))
                                        {
                                            Directory.CreateDirectory(Path.Combine(desDirectory,programm + "_Version" + outputVersionName + "\\" + env + "Data"));
                                        }
                                        if (!Directory.Exists(desDirectory + programm + "_Version" + outputVersionName +"\\"+ env +"Data\\Version" + outputVersionName))
                                        {
                                           Directory.CreateDirectory(Path.Combine(desDirectory, programm + "_Version" + outputVersionName + "\\" + env + "Data\\Version" + outputVersionName));
                                        }
                                        String tempdesDirectory = Path.Combine(desDirectory, programm + "_Version" + outputVersionName + "\\" + env + "Data\\Version" + outputVersionName);
                                        // A file that is already present at the target is neither
                                        // copied again nor added to m_tempData a second time.
                                        if (!File.Exists(tempdesDirectory + "\\" + foldersInPath[foldersInPath.Length - 1]))
                                        {
                                            File.Copy(sourceFile, tempdesDirectory + "\\" + foldersInPath[foldersInPath.Length-1]);
                                            m_tempData.Add(tempdesDirectory + "\\" + foldersInPath[foldersInPath.Length - 1]);
                                        }

                                    }
                                }
                            }
                        }
                    }
                    Logger.WriteInfo(String.Format("{0}: End collecting install Logfiles in " + env, this.ToString()));
                }
            }
            catch(Exception e)
            {
                Logger.WriteError(String.Format("{0}: Error in collecting install Logfiles ({1})", this.ToString(), e.ToString()));
            }
        }

        /// <summary>
        /// Has three parts: each version's logs from its install dir are copied into its temp
        /// directory, the logs in %APPDATA%\Blizz are copied into
        /// "&lt;m_tempPathData&gt;\Appdata\Blizz", and the temporary-directory logs are copied per
        /// program. An exception in any part ends the whole method.
        /// </summary>
        private void CollectLogFiles()
        {
            try
            {
                // Generic Logfiles (for every version like connections log)
                foreach (KeyValuePair<string, Dictionary<string, FenneToData>> pair in m_tvPrograms)
                {
                    foreach (KeyValuePair<string, FenneToData> data in pair.Value)
                    {
                        Logger.WriteInfo(String.Format("{0}:Start collecting logfiles for {1} {2}", this.ToString(), pair.Key, data.Key));

                        LogCollector searchLogs = new LogCollector(data.Value.m_InstallDir, data.Value.m_tempDirectory);

                        searchLogs.StartCollecting();

                        Logger.WriteInfo(String.Format("{0}: End collecting logfiles for {1} {2}", this.ToString(), pair.Key, data.Key));

                        LogCollectorModel logCollectorModel = (LogCollectorModel)searchLogs.GetCollectedData();
                        // Replaces the version's log list rather than adding to it.
                        data.Value.logFiles = logCollectorModel.m_tmpLogfiles;
                    }
                }

                // AppData logfiles 
                Logger.WriteInfo(String.Format("{0}: Start collecting logfiles in Appdata: " +
                    Environment.SpecialFolder.ApplicationData, this.ToString()));

                LogCollector searchAppDataLogs = new LogCollector(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Blizz"), Path.Combine(Controller.m_tempPathData,Path.Combine("Appdata","Blizz")));

                searchAppDataLogs.StartCollecting();

                Logger.WriteInfo(String.Format("{0}: End collecting logfiles in Appdata", this.ToString()));

                LogCollectorModel appDataCollectedLogs = (LogCollectorModel)searchAppDataLogs.GetCollectedData();
                // Replaced with the collector's list. LogfilesInAppdataToVersions sorts these
                // files out later.
                m_appDataLogs = appDataCollectedLogs.m_tmpLogfiles;
                
                // TMP Logs 
                string[] temporaryDirectoryEnvironmentVars;
                // Equal TEMP and TMP values are searched only once.
                if (Environment.GetEnvironmentVariable("TEMP") == Environment.GetEnvironmentVariable("TMP"))
                {
                    temporaryDirectoryEnvironmentVars = new String[] { "TMP"};
                }
                else
                {
                    temporaryDirectoryEnvironmentVars = new String[] { "TEMP", "TMP" };
                }

                foreach (string env in temporaryDirectoryEnvironmentVars)
                {
                    foreach (string programm in m_tvPrograms.Keys)
                    {
                        string tempDirectory = Environment.GetEnvironmentVariable(env);
                        string tempInstallDir = Path.Combine(tempDirectory, programm);
                        Logger.WriteInfo(String.Format("{0}: Start collecting logfiles in " + env + ": " + tempInstallDir, this.ToString()));

                        string desDirectory = Controller.m_tempPathData;

                        // For example, "C:\Temp\Blizz" with current version "Version15" is copied
                        // to "<m_tempPathData>\Blizz_Version15\TMPData\Version15". Paths already
                        // in m_tempData are not added again.
                        if (m_currentVersion != null)
                        {
                            LogCollector searchTempLogsInCurrentVersion = new LogCollector(tempInstallDir, Path.Combine(Path.Combine(desDirectory, Path.GetFileName(tempInstallDir) + "_" + m_currentVersion), Path.Combine("TMPData", m_currentVersion)));

                            searchTempLogsInCurrentVersion.StartCollecting();

                            LogCollectorModel logCollectorModel = (LogCollectorModel)searchTempLogsInCurrentVersion.GetCollectedData();
                            foreach (string tempFile in logCollectorModel.m_tmpLogfiles)
                            {
                                if (!m_tempData.Contains(tempFile))
                                    m_tempData.Add(tempFile);
                            }
                        }
                        else
                        {
                            Logger.WriteError(String.Format("{0}: No Blizz version is installed, or Blizz were never installed on this device! ", this.ToString()));
                        }

                        Logger.WriteInfo(String.Format("{0}: End collecting logfiles in " + env, this.ToString()));
                        // TMP Logs for other versions, if any
                        if (Directory.Exists(tempInstallDir))
                        {
                            foreach(string directory in Directory.GetDirectories(tempInstallDir, "Version*"))
                            {
                                LogCollector searchTempLogsInOtherVersions = new LogCollector(directory, Path.Combine(Path.Combine(desDirectory, "Blizz_" + Path.GetFileName(directory)), Path.Combine("TMPData", Path.GetFileName(directory))));

                                searchTempLogsInOtherVersions.StartCollecting();

                                LogCollectorModel logCollectorModel = (LogCollectorModel)searchTempLogsInOtherVersions.GetCollectedData();
                                m_tempData.AddRange(logCollectorModel.m_tmpLogfiles);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(String.Format("{0}: Error in searching Logfiles ({1})", this.ToString(), e.ToString()));
            }
        }
        
        /// <summary>
        /// Moves install-dir logs whose names carry a different version than the entry they were
        /// collected for. For example, "Blizz11_Service_Logfile.log" found under "Version15" gets a
        /// LogMover to "Version11" with the target
        /// "&lt;m_tempPathData&gt;\Blizz_Version11\Blizz11_Service_Logfile.log". There is no
        /// try/catch here, so an exception reaches StartCollecting.
        /// </summary>
        private void LogfilesinInstallDirToVersions()
        {
            Logger.WriteInfo(String.Format("{0}: Start mapping Logfiles from InstallDir to correct Versions", this.ToString()));
            List<LogMover> logMovers = new List<LogMover>(); 

            string[]  logsWithVersionName = new[] { "Blizz" };
            // Find Versions in Logfiles
            foreach (KeyValuePair<string, Dictionary<string, FenneToData>> pair in m_tvPrograms)
            {
                foreach (KeyValuePair<string, FenneToData> data in pair.Value)
                {
                    // Created Version files
                    for (int i = data.Value.logFiles.Count - 1; i >= 0 ; i--)
                    {
                        string logFileName = Path.GetFileName(data.Value.logFiles[i]);
                        foreach (string name in logsWithVersionName)
                        {
                            // Matches "Blizz", then optional "_", "Service_" and "Desktop_", then
                            // digits. The first run of digits in the name is taken as the version.
                            string versionPattern = "^" + name+ "(_)?(Service_)?(Desktop_)?\\d+";
                            if (Regex.IsMatch(logFileName, versionPattern))
                            {
                                // Get version
                                String fileVersion = Regex.Match(logFileName, @"\d+").Value;
                                
                                if (data.Key != "Version" + fileVersion)
                                {
                                    string desPath = Path.Combine(Path.Combine(Controller.m_tempPathData, pair.Key + "_Version" + fileVersion),
                                        Path.GetFileName(data.Value.logFiles[i]));
                                    LogMover mover = new LogMover(ref m_tvPrograms, pair.Key, data.Key,data.Value.logFiles[i],pair.Key, "Version"+fileVersion, desPath);
                                    logMovers.Add(mover);
                                }
                            }
                        }

                        string dumpFilePattern = "^DesktopHang(_)?";
                        // For DesktopHang dumps the first digits in the name are the version. A
                        // name without digits gives an empty version and the key "Version".
                        if (Regex.IsMatch(logFileName, dumpFilePattern))
                        {
                            string fileVersion = Regex.Match(logFileName, @"\d+").Value;
                            if (data.Key != "Version" + fileVersion)
                            {
                                string desPath = Path.Combine(Path.Combine(Controller.m_tempPathData, pair.Key + "_Version" + fileVersion),
                                        Path.GetFileName(data.Value.logFiles[i]));
                                LogMover mover = new LogMover(ref m_tvPrograms, pair.Key, data.Key, data.Value.logFiles[i], pair.Key, "Version" + fileVersion, desPath);
                                logMovers.Add(mover);
                            }
                        }
                    }
                }
            }
            Logger.WriteInfo(String.Format("{0}: Start moving log files to correct directory", this.ToString()));
            // The moves are queued and run only after both loops have finished, so nothing is
            // moved while m_tvPrograms and the log lists are being enumerated.
            foreach (LogMover mover in logMovers)
            {
                mover.moveLog();
            }
            Logger.WriteInfo(String.Format("{0}: Stop moving log files to correct directory", this.ToString()));
            Logger.WriteInfo(String.Format("{0}: End mapping Logfiles from InstallDir to correct Versions", this.ToString()));
        }

        /// <summary>
        /// Sorts the AppData files into three groups. "Blizz&lt;n&gt;_Logfile" files are moved
        /// under version n and their entries are updated to the new path. The two Outlook add-in
        /// logs, matched case-insensitively, are recorded under "Outlook AddIn" without being
        /// moved. Every other file goes to FindOtherImportantAppData. Nothing is recorded when
        /// there is no "Blizz" program.
        /// </summary>
        private void LogfilesInAppdataToVersions()
        {
            Logger.WriteInfo(String.Format("{0}: Start mapping Logfiles in Appdata to Versions", this.ToString()));
            // AppDataLogfiles 
            for (int i = 0; i < m_appDataLogs.Count; i++)
            {
                // For example, "Blizz15_Logfile.log" gives "15" and moves to
                // "<m_tempPathData>\Blizz_Version15\Appdata\".
                string pattern = "^Blizz\\d+_Logfile";
                string fileName = Path.GetFileName(m_appDataLogs[i]);
                if (Regex.IsMatch(fileName, pattern))
                {
                    String fileVersion = Regex.Match(fileName, @"\d+").Value;
                    if (m_tvPrograms.ContainsKey("Blizz"))
                    {
                        try
                        {
                            // A version that the registry did not report is created empty here, so
                            // the log still has an entry to belong to.
                            if (!m_tvPrograms["Blizz"].ContainsKey("Version" + fileVersion))
                            {
                                m_tvPrograms["Blizz"].Add("Version" + fileVersion, new FenneToData());
                            }
                            string path = Path.Combine(Path.Combine(Controller.m_tempPathData, "Blizz_Version" + fileVersion),"Appdata");
                            if (!Directory.Exists(path))
                            {
                                Directory.CreateDirectory(path);
                            }
                            path = Path.Combine(path, Path.GetFileName(m_appDataLogs[i]));
                            File.Move(m_appDataLogs[i], path);
                            // The list entry gets the new path, so the model later reports where
                            // the file now lives.
                            m_appDataLogs[i] = path;
                            m_tvPrograms["Blizz"]["Version" + fileVersion].logFilesInAppdata.Add(m_appDataLogs[i]);
                            Logger.WriteInfo(String.Format("{0}: The file " + m_appDataLogs[i] + " moved to: " + path, this.ToString()));
                        }
                        catch (Exception e)
                        {
                            Logger.WriteError(String.Format("{0}: Error moving log file to Appdata directory of correct version ({1})", this.ToString(),e.ToString()));
                        }
                    }
                }
                else if(fileName.ToLower().Equals("blizzoutlookaddin_logfile.log") ||
                    fileName.ToLower().Equals("blizzoutlookaddin_verbose.log"))
                {
                    if (m_tvPrograms.ContainsKey("Blizz"))
                    {
                        if (m_tvPrograms["Blizz"].ContainsKey("Outlook AddIn"))
                        {
                             m_tvPrograms["Blizz"]["Outlook AddIn"].logFilesInAppdata.Add(m_appDataLogs[i]);
                        }
                        else
                        {
                            FenneToData tvData = new FenneToData();
                            tvData.logFilesInAppdata.Add(m_appDataLogs[i]);
                            m_tvPrograms["Blizz"].Add("Outlook AddIn", tvData);
                        }

                    }

                }
                else{
                    // The returned path replaces the entry, whether the file was moved or not.
                    m_appDataLogs[i] = FindOtherImportantAppData(m_appDataLogs[i]);
                }
            }
            Logger.WriteInfo(String.Format("{0}: End mapping Logfiles in Appdata to Versions", this.ToString()));
        }

        /// <summary>
        /// Sets the program to "Blizz" only when the path, with '/' changed to '\', lies in the
        /// AppData copy folder; otherwise it stays null. Dump files are handed to
        /// DumpFileInAppDataToVerison, and "Connections.txt" becomes a "Connections" entry. It
        /// returns the file's path, which has changed if the file was moved.
        /// </summary>
        private string FindOtherImportantAppData(string path)
        {
            Logger.WriteInfo(String.Format("{0}: Start finding other important AppData", this.ToString()));
            string tempTVVersionName = null;
            if (path.Replace('/', '\\').Contains(@"Fenneto\SupportCollector\Data\Appdata\Blizz"))
            {
                tempTVVersionName = "Blizz";
            }

            string fileName = Path.GetFileName(path);

            if (fileName.EndsWith(".mdmp"))
            {
                path = DumpFileInAppDataToVerison(tempTVVersionName, path);
            }

            else if (fileName.Equals("Connections.txt"))
            {
                if (m_tvPrograms.ContainsKey(tempTVVersionName))
                {
                    FenneToData data = new FenneToData();
                    data.logFilesInAppdata.Add(path);
                    m_tvPrograms[tempTVVersionName].Add("Connections", data);
                }
            }

            Logger.WriteInfo(String.Format("{0}: End finding other important AppData", this.ToString()));
            return path;
        }

        private string DumpFileInAppDataToVerison(string tvVersionName, string path)
        {
            Logger.WriteInfo(String.Format("{0}: Start mapping dumpfile to version", this.ToString()));
            String fileName = Path.GetFileName(path);

            /* known form of a dump file: 
             * 1. "Blizz11_0054F553.mdmp" 
             * 2. "Blizz11_Service_00543B37.mdmp"
             * 3. "Blizz11_Service_Desktop_004BA042.mdmp"*/
            String[] fileNameSplit = fileName.Split(new Char[] { '_' });
            // The digits of the first part of the name are the version, so "Blizz11_0054F553.mdmp"
            // gives "11"; a name without '_' is read the same way.
            String fileVersion = Regex.Match(fileNameSplit[0], @"\d+").Value;
            try
            {

                // If tvVersionName is null, ContainsKey throws ArgumentNullException. The catch
                // logs it and the original path is returned.
                if (m_tvPrograms.ContainsKey(tvVersionName))
                {
                    if (!m_tvPrograms[tvVersionName].ContainsKey("Version" + fileVersion))
                    {
                        m_tvPrograms[tvVersionName].Add("Version" + fileVersion, new FenneToData());
                    }
                    // For example, "Blizz11_0054F553.mdmp" moves to
                    // "<m_tempPathData>\Blizz_Version11\Appdata\Blizz11_0054F553.mdmp".
                    string tmpPath = System.IO.Path.Combine(Path.Combine(Controller.m_tempPathData, tvVersionName + "_Version" + fileVersion), "Appdata");
                    if (!Directory.Exists(tmpPath))
                    {
                        Directory.CreateDirectory(tmpPath);
                    }
                    tmpPath = Path.Combine(tmpPath, Path.GetFileName(path));
                    File.Move(path, tmpPath);
                    // The path is updated only after File.Move succeeds, so a failed move returns
                    // the original path.
                    path = tmpPath;
                    m_tvPrograms[tvVersionName]["Version" + fileVersion].logFilesInAppdata.Add(path);

                }
            }
            catch (Exception e)
            {
                Logger.WriteError(String.Format("{0}: Error moving dump file to Appdata directory of correct version ({1})", this.ToString(), e.ToString()));
            }

            Logger.WriteInfo(String.Format("{0}: End mapping dumpfile to version", this.ToString()));
            return path;
        }

        /// <summary>
        /// Files each copied temp ".log" under a program and version. A file starting with
        /// "Blizz&lt;n&gt;" whose parent folder is not "Version&lt;n&gt;" is first moved to
        /// "&lt;m_tempPathData&gt;\Blizz_Version&lt;n&gt;\TempData\Version&lt;n&gt;". The file's
        /// parent folder name then becomes its version key, for example
        /// "...\Blizz_Version15\TMPData\Version15\Blizz15_Install.log" is added to
        /// ["Blizz"]["Version15"].installLogs. Files that are not ".log" files are left as they
        /// are.
        /// </summary>
        public void AddTempDataToVersion()
        {
            Logger.WriteInfo(String.Format("{0}: Start mapping TempData to version", this.ToString()));
            for (int i = 0; i < m_tempData.Count; i++)
            {
                String filePath = m_tempData[i]; 
                if (filePath.EndsWith(".log"))
                {
                    string parentDirectory = new DirectoryInfo(filePath).Parent.Name;
                    try
                    {
                        string pattern = "^Blizz\\d+";
                        string fileName = Path.GetFileName(filePath);
                        if (Regex.IsMatch(fileName, pattern))
                        {
                            String fileVersion = Regex.Match(fileName, @"\d+").Value;

                            if (parentDirectory != "Version" + fileVersion)
                            {
                                string tmpPath = Path.Combine(Path.Combine(Controller.m_tempPathData, "Blizz_Version" + fileVersion), Path.Combine("TempData","Version"+ fileVersion));
                                if (!Directory.Exists(tmpPath))
                                {
                                    Directory.CreateDirectory(tmpPath);
                                }
                                tmpPath = Path.Combine(tmpPath, fileName);
                                File.Move(filePath, tmpPath);
                                // The list entry, the local path and the parent folder name are
                                // all updated, so the file is recorded under its new folder.
                                m_tempData[i] = filePath = tmpPath;
                                parentDirectory = new DirectoryInfo(filePath).Parent.Name;
                            }

                        }                        
                    }
                    catch (Exception e)
                    {
                        Logger.WriteError(String.Format("{0}: Error moving log file to TempData directory of correct version ({1})", this.ToString(),e.ToString()));
                    }

                    // Nothing is recorded unless a "Blizz" program exists.
                    if (m_tvPrograms.ContainsKey("Blizz"))
                    {
                        // A path without "Blizz" belongs to the program whose data folder holds
                        // it, for example "Server" for Server_Version15.
                        string program = filePath.Substring(Controller.m_tempPathData.Length + 1).Split('_')[0];
                        if (filePath.Contains("Blizz"))
                        {
                            program = "Blizz";
                        }

                        // This lookup is outside the try, so a program name that is not in
                        // m_tvPrograms throws KeyNotFoundException up to StartCollecting.
                        if (m_tvPrograms[program].ContainsKey(parentDirectory))
                        {
                            m_tvPrograms[program][parentDirectory].installLogs.Add(filePath);
                        }
                        else
                        {
                            m_tvPrograms[program].Add(parentDirectory, new FenneToData());
                            m_tvPrograms[program][parentDirectory].installLogs.Add(filePath);
                        }
                    }
                }
            }
            Logger.WriteInfo(String.Format("{0}: End mapping TempData to version", this.ToString()));
        }

        /// <summary>
        /// Only the first call searches its list, and the last "InstallationDirectory" value found
        /// there wins. Every later call returns that cached value, even for a different list, or
        /// null if none was found.
        /// </summary>
        private String GetNeutralInstallDir(List<IReg> p_registryEntry)
        {
            Logger.WriteInfo(String.Format("{0}: Get neutral install dir", this.ToString()));
            if (m_neutralInstallDir == null)
            {
                foreach (IReg entry in p_registryEntry)
                {
                    if (entry.m_name.Equals("InstallationDirectory"))
                    {
                        m_neutralInstallDir = entry.m_value;
                    }
                }
            }
            return m_neutralInstallDir;
        }

        /// <summary>
        /// Caches its result like GetNeutralInstallDir, so the second call in
        /// ReadProgramsFromRegistryData returns the same value. The last "Version" entry in the
        /// first list wins.
        /// </summary>
        private String GetCurrentVersion(List<IReg> p_registryEntry)
        {
            Logger.WriteInfo(String.Format("{0}: Get current version", this.ToString()));
            if (m_currentVersion == null)
            {
                foreach (IReg entry in p_registryEntry)
                {
                    if (entry.m_name.Equals("Version"))
                    {
                        // Keeps the major version of the value. For example, "15.2.3" gives
                        // "Version15" and "9.0" gives "Version9".
                        m_currentVersion = "Version" + entry.m_value.Split('.')[0];
                    }
                }
            }
            return m_currentVersion;
        }
    }   
}
