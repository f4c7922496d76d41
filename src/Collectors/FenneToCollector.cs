/*
 * Gathers diagnostic data for several installed program variants into m_tvPrograms, a map from
 * program key to version key to FenneToData, plus separate lists of AppData logs and COM API
 * results. StartCollecting runs the steps in a fixed order. Registry reading builds the program
 * and version entries and records the newest standard and OEM install folders, and the API check
 * then uses those folders. Log collection copies files into per-version temp folders, and the
 * mapping steps afterwards re-file logs under the version their file names point to. m_tempData,
 * m_appDataLogs and m_tvPrograms are shared state handed from step to step, and GetCollectedData
 * wraps the result collections together with the add-in model once collecting is done.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using SupportCollector.CollectorReturnModels;
using SupportCollector.DataHelper;
using SupportCollector.Wizzard.Pages;
using SupportCollector.Language;


namespace SupportCollector.Collectors
{
    /// <summary>
    /// FenneToCollector
    /// </summary>
    class FenneToCollector : Collector
    {
        /// <summary>
        /// The neutral (= not existing in OEM version) registry path for x64 Architecture Systems (local machine)
        /// </summary>
        private static string[] m_RegistrySearchPathsLocalMachine_x64 = { @"SOFTWARE\Wow6432Node" };

        /// <summary>
        /// The neutral (= not existing in OEM version) registry paths for x86 Architecture Systems (local machine)
        /// </summary>
        private static string[] m_RegistrySearchPathsLocalMachine_x86 = { @"SOFTWARE" };

        /// <summary>
        /// The neutral (= not existing in OEM version) registry paths (current user)
        /// </summary>
        private static string[] m_RegistrySearchPathsCurrentUser = { @"SOFTWARE" };

        /// <summary>
        /// The programm names that are searched for
        /// </summary>
        private static string[] m_searchProgramms = { "Fenneto3", "Fenneto", "FenneTo Manager", "OEM" };

        /// <summary>
        /// The programm names that are searched for in appdata
        /// </summary>
        private static string[] m_AppDataPathNames = { @"FenneTo", "OEM" };

        /// <summary>
        /// The language resource manager
        /// </summary>
        private readonly SingleAssemblyComponentResourceManager resManager = new SingleAssemblyComponentResourceManager("SupportCollector.Language.lng", System.Reflection.Assembly.GetExecutingAssembly());

        /// <summary>
        /// The g_tmp file path
        /// </summary>
        private string g_tmpFilePath;

        /// <summary>
        /// Whether WinMTR is available
        /// </summary>
        private bool winMTRAvailable;

        /// <summary>
        /// The install API
        /// </summary>
        public bool InstallAPI { get; set; }

        /// <summary>
        /// The directory in which TV is installied, without OEM or (actual TV version)
        /// </summary>
        private string m_neutralInstallDir;

        /// <summary>
        /// The actual installed TV version
        /// </summary>
        private string m_currentVersion;

        /// <summary>
        /// The versions
        /// </summary>
        private Dictionary<string, Dictionary<string, FenneToData>> m_tvPrograms = new Dictionary<string, Dictionary<string, FenneToData>>();

        /// <summary>
        /// The app data logs
        /// </summary>
        private List<string> m_appDataLogs = new List<string>();

        /// <summary>
        /// The temporary data
        /// </summary>
        private List<string> m_tempData = new List<string>();

        /// <summary>
        /// The API results
        /// </summary>
        private List<KeyValuePair<string, string>> m_apiResults = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Saves the installation path and version of the newest installed standard FenneTo version
        /// </summary>
        private KeyValuePair<Version, string> m_newestInstallDir = new KeyValuePair<Version, string>(new Version("0.0.0"), "");

        /// <summary>
        /// Saves the installation path and version of the newest installed OEM version (use for availability of the corresponding com API)
        /// </summary>
        private KeyValuePair<Version, string> m_newestOEMInstallDir = new KeyValuePair<Version, string>(new Version("0.0.0"), "");

        /// <summary>
        /// name of the additional FenneTo version because of (OEM, QS, MSP, OS-Dependent)
        /// </summary>
        private string m_additionalTvVersionName;

        /// <summary>
        /// The add in collector model
        /// </summary>
        private OutlookAddInCollectorModel m_outlookAddinCollectorModel;

        /// <summary>
        /// Gets or sets a value indicating whether [add in installed].
        /// </summary>
        /// <value>
        /// <c>true</c> if [add in installed]; otherwise, <c>false</c>.
        /// </value>
        public bool addInInstalled { get; set; }

        /// <summary>
        /// True if data were already written to tvPrograms, to prevent them from getting overwritten (programs with the same version are overwritten to tvPrograms because of RegKey.cs)
        /// </summary>
        private bool initTVData = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="FenneToCollector" /> class.
        /// </summary>
        /// <param name="winMTRAvailable">Whether WinMTR is available.</param>
        /// <param name="p_additionalTvVersionName">Name of the p_additional tv version.</param>
        /// <param name="p_tmpFilePath">The tmp file path.</param>
        public FenneToCollector(bool winMTRAvailable, string p_additionalTvVersionName, string p_tmpFilePath)
        {
            //set WinMTR availability
            this.winMTRAvailable = winMTRAvailable;

            //set tmpFilePath
            this.g_tmpFilePath = p_tmpFilePath;

            //safe p_additionalTvVersionName
            this.m_additionalTvVersionName = p_additionalTvVersionName;

            //set tv param
            if (p_additionalTvVersionName != "null")
            {
                // Only a value other than the literal string "null" is appended to both search
                // lists. Both arrays are static, so from here on the new arrays replace the
                // defaults for every instance of this class.
                m_searchProgramms = new string[] { "Fenneto3", "Fenneto", "FenneTo Manager", "OEM", p_additionalTvVersionName };
                // The extra name is also looked for as a folder under the roaming application data
                // folder when CollectLogFiles runs.
                m_AppDataPathNames = new string[] { @"FenneTo", "OEM", p_additionalTvVersionName };
            }

            //Start logging
            Logger.WriteInfo("########## " + this.ToString() + " ##########");

            //Install API
            InstallAPI = false;
        }

        /// <summary>
        /// Returns a fixed name, which every log line in this class uses as its prefix through
        /// string.Format.
        /// </summary>
        public override string ToString()
        {
            return "FenneToCollector";
        }

        /// <summary>
        /// Gets the type of the collected data model.
        /// </summary>
        public override Type GetType()
        {
            // Reports the model type that GetCollectedData produces instead of this collector's
            // runtime type, so a caller asking GetType learns which CollectorModel to expect.
            return typeof(FenneToCollectorModel);
        }

        /// <summary>
        /// Starts the collecting.
        /// </summary>
        public override void StartCollecting()
        {
            // Each step fills or reads shared fields, so the order matters. Registry data must
            // exist before the API check and log collection, and m_tempData must be filled before
            // AddTempDataToVersion maps it. An exception that escapes a step lands in the catch
            // below and skips all later steps, but whatever earlier steps stored stays in the
            // fields.
            try
            {
                Logger.WriteInfo(string.Format("{0}: Start collecting", this.ToString()));

                CollectOutlookAddInData();

                // Builds the program and version entries in m_tvPrograms and, through
                // CreateRegFiles, sets m_newestInstallDir and m_newestOEMInstallDir, which
                // CheckAPI and the router helper read.
                CollectRegistryData();

                CheckAPI();

                // Needs the m_InstallDir and m_tempDirectory of each version entry and the
                // m_currentVersion found while reading the registry; it fills m_appDataLogs and
                // m_tempData for the mapping steps below.
                CollectLogFiles();

                // Re-files only the per-version logFiles lists gathered from install folders; the
                // AppData list is mapped separately in the next step.
                LogfilesinInstallDirToVersions();

                LogfilesInAppdataToVersions();

                // Install logs copied here are appended to m_tempData, so this must run before
                // AddTempDataToVersion.
                CollectInstallLogFiles();

                AddTempDataToVersion();

                // The dump entry is added only when the "Fenneto" program key already exists in
                // m_tvPrograms.
                WindowsMemoryDumps();

                // Shows a localized progress line on the collecting page before the router checks
                // start.
                CollectingPage.addListbox1(resManager.GetString("collection_tv_connection_router"));

                // The helper gets m_tvPrograms by reference together with the newest standard
                // install folder found by CreateRegFiles, and the two calls below run in this
                // order on that shared map.
                RouterConnectionsHelper conns = new RouterConnectionsHelper(g_tmpFilePath, m_newestInstallDir, ref m_tvPrograms, winMTRAvailable);
                conns.LastRouterConnections();
                conns.LastKeepAliveRouters();

                Logger.WriteInfo(string.Format("{0}: End collecting", this.ToString()));
            }
            catch (Exception e)
            {
                Logger.WriteError(string.Format("{0}: Error collecting FenneTo data ({1})", this.ToString(), e));
            }
        }

        /// <summary>
        /// Gets the collected data.
        /// </summary>
        /// <returns>The collected data model</returns>
        public override CollectorModel GetCollectedData()
        {
            // Before StartCollecting has run, the collections are still empty and the add-in model
            // is null.
            return new FenneToCollectorModel(m_tvPrograms, m_appDataLogs, m_apiResults, m_outlookAddinCollectorModel);
        }

        /// <summary>
        /// Collects the outlook add in data.
        /// </summary>
        private void CollectOutlookAddInData()
        {
            // Passes this collector itself to the add-in collector; the resulting model is kept
            // for GetCollectedData and is not merged into m_tvPrograms.
            OutlookAddInCollector outlookAddInCollector = new OutlookAddInCollector(this);
            outlookAddInCollector.StartCollecting();
            m_outlookAddinCollectorModel = (OutlookAddInCollectorModel)outlookAddInCollector.GetCollectedData();
        }

        /// <summary>
        /// Collects the registry data.
        /// </summary>
        private void CollectRegistryData()
        {
            try
            {
                //Create Fenneto Collector with search Paths for Registry according to the system architecture
                RegistryCollector reg;
                // On a 64-bit system the local-machine search uses the Wow6432Node branch, where
                // 32-bit programs keep their keys; otherwise the plain SOFTWARE branch is used.
                // The current-user paths and the program names are the same in both cases.
                if (Helper.is64BitOS())
                {
                    Logger.WriteInfo(string.Format("{0}: Search in RegistryPaths for x64 and x86 Architecture", this.ToString()));
                    reg = new RegistryCollector(m_RegistrySearchPathsLocalMachine_x64, m_RegistrySearchPathsCurrentUser, m_searchProgramms);
                }
                else
                {
                    Logger.WriteInfo(string.Format("{0}: Search in RegistryPaths for x86 Architecture", this.ToString()));
                    reg = new RegistryCollector(m_RegistrySearchPathsLocalMachine_x86, m_RegistrySearchPathsCurrentUser, m_searchProgramms);
                }

                reg.StartCollecting();
                // ReadProgramsFromRegistryData must run before CreateRegFiles, because reg files
                // are written per version entry and the newest install folders are read from each
                // entry's importantData once that method has finished.
                RegistryCollectorModel regCollectorModel = (RegistryCollectorModel)reg.GetCollectedData();

                //save the keys in the correct data structure
                ReadProgramsFromRegistryData(regCollectorModel.m_AllTVRegistryData);

                //create regfiles
                Logger.WriteInfo(string.Format("{0}: create RegFiles in tempPath", this.ToString()));
                CreateRegFiles();
            }
            catch (Exception e)
            {
                Logger.WriteError(string.Format("{0}: Error in Collecting FenneToData ({1})", this.ToString(), e));
            }
        }

        /// <summary>
        /// Saves the registry keys in the necessary data structure
        /// </summary>
        /// <param name="p_registrieEntries">Registrie</param>
        private void ReadProgramsFromRegistryData(List<IReg> p_registrieEntries)
        {
            // Program names are handled in three ways. "Fenneto3" is folded into a single Version3
            // entry under the "Fenneto" key, and "Fenneto", "OEM" and the extra variant name may
            // have their version subkeys split out. Every other name gets one entry per subkey.
            foreach (IReg program in p_registrieEntries)
            {
                //Programs below TV3
                if (program.m_name == @"Fenneto3")
                {
                    //Create entry in Fenneto Structure for Version3 and the registry keys
                    if (!m_tvPrograms.ContainsKey("Fenneto"))
                    {
                        // All Version3 keys of the older layout share one entry; a repeated key is
                        // added to that entry's registryKeys instead of creating a new entry.
                        m_tvPrograms.Add("Fenneto", new Dictionary<string, FenneToData>());
                    }
                    if (m_tvPrograms["Fenneto"].ContainsKey("Version3"))
                    {
                        m_tvPrograms["Fenneto"]["Version3"].registryKeys.Add(program);
                    }
                    else
                    {
                        FenneToData data = new FenneToData();
                        data.m_version = "Version3";
                        // The temp folder is <temp data path>\Fenneto_Version3, which is the same
                        // program_version naming that the later mapping steps rebuild.
                        data.m_tempDirectory = Path.Combine(Controller.m_tempPathData, string.Format("{0}_{1}", "Fenneto", "Version3"));
                        data.registryKeys.Add(program);
                        m_tvPrograms["Fenneto"].Add("Version3", data);
                    }
                }
                //Programs TV 4 and higher
                else
                {
                    // breakOut stays true unless the version-splitting path below succeeds. While
                    // it is true, the generic handling at the end reads program.m_subKeys as
                    // versions.
                    bool breakOut = true;
                    Logger.WriteInfo(string.Format("{0} : Read Programs from Registry ", this.ToString()));

                    //when u have TV4 installed, you have many versions added direct to registry. Here we compress these to key Version4
                    if (program.m_name.Equals("Fenneto") || program.m_name.Equals("OEM") || program.m_name.Equals(m_additionalTvVersionName))
                    {
                        //sort all versions below 10 per hand
                        Regex rx = new Regex("Version[1-9]");
                        // The pattern is not anchored, so any entry whose name contains Version
                        // followed by a digit from 1 to 9 matches. Version4 and Version15 both
                        // match, while entries named Version or InstallationDirectory, which
                        // GetCurrentVersion and GetNeutralInstallDir read from this same list, do
                        // not. Matched entries are gathered in remove and counted.
                        List<IReg> keys = program.m_subKeys;
                        List<IReg> remove = new List<IReg>();
                        int count = 0;

                        foreach (IReg keyVersion in keys)
                        {
                            if (rx.IsMatch(keyVersion.m_name))
                            {
                                count++;
                                remove.Add(keyVersion);
                            }
                        }
                        // The program key is created up front so that the recursive call and
                        // ReadVersionsFromRegistryData below find it.
                        if (!m_tvPrograms.ContainsKey(program.m_name))
                        {
                            m_tvPrograms.Add(program.m_name, new Dictionary<string, FenneToData>());
                        }

                        // When every entry matched, the splitting is skipped and the generic
                        // handling below treats each subkey as a version. This also happens for an
                        // empty list, since 0 equals 0. Otherwise the list also holds value
                        // entries of the current installation.
                        if (count != keys.Count)
                        {
                            if (remove.Count > 0)
                            {
                                // For example, the entries Version4, Version15, Version and
                                // InstallationDirectory give remove = {Version4, Version15}. The
                                // program is recursed with only those entries, so in the recursive
                                // call all entries match and each one becomes its own version
                                // entry through the generic path.
                                List<IReg> lastVersions = new List<IReg>();
                                program.m_subKeys = remove;
                                lastVersions.Add(program);

                                // Besides adding the versions, the recursive call also runs the
                                // FindImportantData pass at the end of this method over every
                                // entry collected so far, and the outer call runs that pass again
                                // afterwards.
                                ReadProgramsFromRegistryData(lastVersions);
                            }
                            Logger.WriteInfo(string.Format("{0} : Process versions > 10 ", this.ToString()));
                            try
                            {
                                // The remaining entries of the current installation are wrapped in
                                // one synthetic RegKey named after the major version: a Version
                                // value of 15.4.2 gives Version15 via GetCurrentVersion. The
                                // wrapper keeps the full original list, version subkeys included,
                                // because keys still refers to the list read above and only
                                // program.m_subKeys was replaced.
                                RegKey key = new RegKey(GetCurrentVersion(keys), program.m_path);
                                key.m_subKeys = keys;
                                program.m_subKeys = new List<IReg>();
                                program.m_subKeys.Add(key);
                                ReadVersionsFromRegistryData(program.m_name, program.m_subKeys);

                                //get tv data from current installed tv
                                Dictionary<string, FenneToData> dataDict;
                                // Only the first program that reaches this point gets its install
                                // folder set, because initTVData is cleared afterwards and
                                // GetNeutralInstallDir also caches its first non-null result.
                                if (program.m_name != null && m_tvPrograms.TryGetValue(program.m_name, out dataDict) && initTVData)
                                {
                                    FenneToData data;

                                    string version = GetCurrentVersion(keys);
                                    if (version != null && dataDict.TryGetValue(version, out data))
                                    {
                                        //get install dir
                                        data.m_InstallDir = GetNeutralInstallDir(keys);
                                        // Removing the entry and adding it again under the same
                                        // key stores the updated data back in the dictionary.
                                        dataDict.Remove(version);
                                        dataDict.Add(version, data);
                                    }
                                    initTVData = false;
                                }
                                // Clearing breakOut skips the generic pass at the end. That pass
                                // would otherwise add program.m_subKeys, which is now just the
                                // wrapper, a second time to the same entry's registryKeys.
                                breakOut = false;
                            }
                            catch (Exception)
                            {
                                // After a failure, breakOut is still true, so the generic pass
                                // below reads whatever program.m_subKeys holds at the point of the
                                // failure.
                                Logger.WriteError(string.Format("{0}: Error reading programs from registry", this.ToString()));
                            }
                        }
                    }
                    // Programs that did not take the splitting path land here; the program key is
                    // created if needed and each subkey becomes a version entry.
                    if (m_tvPrograms.ContainsKey(program.m_name))
                    {
                        if (breakOut)
                        {
                            ReadVersionsFromRegistryData(program.m_name, program.m_subKeys);
                        }
                    }
                    else
                    {
                        m_tvPrograms.Add(program.m_name, new Dictionary<string, FenneToData>());
                        ReadVersionsFromRegistryData(program.m_name, program.m_subKeys);
                    }
                }
            }
            //find important data for each dictionary
            foreach (KeyValuePair<string, Dictionary<string, FenneToData>> program in m_tvPrograms)
            {
                // FindImportantData is called on every version entry once all registry entries are
                // placed; CreateRegFiles later reads the Version and InstallationDirectory items
                // from importantData.
                foreach (KeyValuePair<string, FenneToData> version in program.Value)
                {
                    version.Value.FindImportantData();
                }
            }
        }

        /// <summary>
        /// Read versions in registry and create FenneToData if neccessary
        /// </summary>
        /// <param name="p_program">Programm name</param>
        /// <param name="p_registryEntry">Registryentry</param>
        private void ReadVersionsFromRegistryData(string p_program, List<IReg> p_registryEntry)
        {
            //Save the data to the program and version entry
            foreach (IReg version in p_registryEntry)
            {
                // Entries without a name are skipped. A subkey named Server is lifted out into its
                // own top-level program key "Server", and its subkeys become that program's
                // versions instead of a version of p_program.
                if (version != null && version.m_name != null)
                {
                    //jump over servicesession
                    if (version.m_name == "Server")
                    {
                        if (m_tvPrograms.ContainsKey(version.m_name))
                        {
                            ReadVersionsFromRegistryData(version.m_name, version.m_subKeys);
                        }
                        else
                        {
                            m_tvPrograms.Add(version.m_name, new Dictionary<string, FenneToData>());
                            ReadVersionsFromRegistryData(version.m_name, version.m_subKeys);
                        }
                    }
                    else
                    {
                        // p_program must already be a key of m_tvPrograms, and each caller creates
                        // it first. A repeated version name adds its registry key to the existing
                        // entry, so one entry can hold keys from several registry locations.
                        if (m_tvPrograms[p_program].ContainsKey(version.m_name))
                        {
                            m_tvPrograms[p_program][version.m_name].registryKeys.Add(version);
                        }
                        else
                        {
                            FenneToData data = new FenneToData();
                            data.m_version = version.m_name;
                            // The temp folder follows the <temp data path>\<program>_<version>
                            // scheme, for example OEM_Version15, which the log mapping methods
                            // rebuild from file names.
                            data.m_tempDirectory = Path.Combine(Controller.m_tempPathData, string.Format("{0}_{1}", p_program, version.m_name));
                            data.registryKeys.Add(version);
                            m_tvPrograms[p_program].Add(version.m_name, data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the reg files and saves the install paths for the API com interface.
        /// </summary>
        private void CreateRegFiles()
        {
            try
            {
                // A reg file is written into each version's temp folder even when the version has
                // no registry keys; that case is only logged. The same loop tracks the highest
                // parsed version among standard installs and among OEM installs.
                foreach (KeyValuePair<string, Dictionary<string, FenneToData>> program in m_tvPrograms)
                {
                    foreach (KeyValuePair<string, FenneToData> version in program.Value)
                    {
                        Logger.WriteInfo(string.Format("{0}: Create Regfile for {1} {2}", this.ToString(), program.Key, version.Key));
                        if (version.Value.registryKeys.Count == 0)
                        {
                            Logger.WriteInfo(string.Format("{0}: No keys found to write for following regfile:  {1} {2}", this.ToString(), program.Key, version.Key));
                        }
                        RegFileCreator regfile = new RegFileCreator();
                        version.Value.regFiles.Add(regfile.CreateFile(version.Value.m_tempDirectory, version.Key, version.Value.registryKeys));

                        //Save install path for API com interface
                        string currVersion;
                        string progInstallDir;

                        // Both items must be present in importantData; otherwise the entry takes
                        // part in neither newest-install comparison.
                        if (version.Value.importantData.TryGetValue("Version", out currVersion) && version.Value.importantData.TryGetValue("InstallationDirectory", out progInstallDir))
                        {
                            //Save the installationflags for standard TV Version
                            if (!progInstallDir.Contains("OEM") && !progInstallDir.Contains(m_additionalTvVersionName))
                            {
                                Logger.WriteInfo(string.Format("{0}: Save Installpath of version {1} for API: {2}", this.ToString(), currVersion, progInstallDir));
                                Version newestTvInstall;
                                try
                                {
                                    // For example, a Version item of "15.2.3 Beta" becomes "15.2.3
                                    // " once Beta is removed and "15.2.3" after Trim, which
                                    // Version parses as 15.2.3. Text that still does not parse
                                    // throws, the error is logged, and continue skips this entry,
                                    // including the OEM check below.
                                    string trimVersion = currVersion.Replace("Beta", "");
                                    trimVersion = trimVersion.Replace("H", "");
                                    newestTvInstall = new Version(trimVersion.Trim());
                                    Logger.WriteInfo(string.Format("{0}: Saved Installpath for API: {1}", this.ToString(), newestTvInstall));
                                }
                                catch(Exception e)
                                {
                                    Logger.WriteError(string.Format("{0} : Error when trying to create verison object. Perhabs wrong version entry in registry! ({1})", this.ToString(), e));
                                    continue;
                                }

                                // m_newestInstallDir starts at 0.0.0, so the first parsed version
                                // above that wins. A later entry replaces it only with a strictly
                                // higher version, so on a tie the entry met first stays.
                                if (m_newestInstallDir.Key.CompareTo(newestTvInstall) < 0)
                                {
                                    Logger.WriteInfo(string.Format("{0}: Set newest install directory to : {1}", this.ToString(), progInstallDir));
                                    //substitute install path, because its higher than the current one
                                    m_newestInstallDir = new KeyValuePair<Version, string>(newestTvInstall, progInstallDir);
                                }
                            }

                            //Save the installationflags for an OEM version
                            if (version.Value.importantData.TryGetValue("Version", out currVersion) && version.Value.importantData.TryGetValue("InstallationDirectory", out progInstallDir))
                            {
                                // The OEM test is the exact complement of the standard test above,
                                // so each entry feeds at most one of the two newest-install
                                // records.
                                if (progInstallDir.Contains("OEM") || progInstallDir.Contains(m_additionalTvVersionName))
                                {
                                    Logger.WriteInfo(string.Format("{0}: Save OEM Installpath of version {1} for API: {2}", this.ToString(), currVersion, progInstallDir));
                                    Version newestOEMInstall;
                                    try
                                    {
                                        // The program key and the extra variant name are also
                                        // stripped before parsing. For example, under program key
                                        // OEM a Version item "OEM 15.2.3" becomes " 15.2.3" and
                                        // then 15.2.3 after Trim.
                                        newestOEMInstall = new Version(currVersion.Replace("Beta", "").Replace(program.Key, "").Replace(m_additionalTvVersionName, "").Trim());
                                        Logger.WriteInfo(string.Format("{0}: Saved Installpath for OEM API: {1}", this.ToString(), newestOEMInstall));
                                    }
                                    catch(Exception e)
                                    {
                                        Logger.WriteError(string.Format("{0} : Error when trying to create version OEM object. Perhabs wrong version entry in registry! ({1})", this.ToString(), e));
                                        continue;
                                    }

                                    // The same strictly-greater rule applies as for standard
                                    // installs, starting from 0.0.0 and an empty path; CheckAPI
                                    // tests for that empty path to decide whether to query an OEM
                                    // API at all.
                                    if (m_newestOEMInstallDir.Key.CompareTo(newestOEMInstall) < 0)
                                    {
                                        Logger.WriteInfo(string.Format("{0}: Set newest OEM install directory to : {1}", this.ToString(), progInstallDir));
                                        //substitute install path, because its higher than the current one
                                        m_newestOEMInstallDir = new KeyValuePair<Version, string>(newestOEMInstall, progInstallDir);
                                    }
                                }
                            }
                        }

                        Logger.WriteInfo(string.Format("{0}: Created OEM Regfile for {1} {2}", this.ToString(), program.Key, version.Key));
                    }
                }
            }
            catch (Exception e)
            {
                // An exception outside the two parse try blocks ends the whole loop here, and reg
                // files for the entries that follow are not written.
                Logger.WriteError(string.Format("{0}: Error in creating Regfiles ({1})", this.ToString(), e));
            }
            Logger.WriteInfo(string.Format("{0}: Finished creating regfiles", this.ToString()));
        }

        /// <summary>
        /// Check whether API is available and save the correct folder name in which com api is stored
        /// </summary>
        private void CheckAPI()
        {
            try
            {
                // Queries the COM API from the newest standard install folder found by
                // CreateRegFiles, which is still the empty starting path when none was found. The
                // empty third argument differs from the OEM call below, which passes a folder
                // name.
                ComApiCollector comApi = new ComApiCollector(m_newestInstallDir.Value, InstallAPI, "", false);
                Logger.WriteInfo(string.Format("{0}: Start ComApiCollector", this.ToString()));
                comApi.StartCollecting();
                Logger.WriteInfo(string.Format("{0}: End ComApiCollector", this.ToString()));

                if (comApi.GetCollectedData() != null)
                {
                    Logger.WriteInfo(string.Format("{0}: Create ComApiCollectorModel", this.ToString()));
                    ComApiCollectorModel model = (ComApiCollectorModel)comApi.GetCollectedData();
                    if (model.m_results != null)
                    {
                        // The results replace the initial empty list only when the model returned
                        // a list at all.
                        m_apiResults = model.m_results;
                    }
                    Logger.WriteInfo(string.Format("{0}: Created ComApiCollectorModel", this.ToString()));
                }
                // The OEM query runs only when CreateRegFiles recorded an OEM install folder. Its
                // third argument is the last path segment followed by a line feed and a carriage
                // return, so a folder ending in \OEM gives OEM plus those two characters.
                if (m_newestOEMInstallDir.Value != "")
                {
                    string[] pathsToken = m_newestOEMInstallDir.Value.Split('\\', '/');
                    comApi = new ComApiCollector(m_newestOEMInstallDir.Value, InstallAPI, pathsToken[pathsToken.Length - 1] + "\n\r", false);
                    Logger.WriteInfo(string.Format("{0}: Start OEM ComApiCollector", this.ToString()));
                    comApi.StartCollecting();
                    Logger.WriteInfo(string.Format("{0}: End OEM ComApiCollector", this.ToString()));

                    if (comApi.GetCollectedData() != null)
                    {
                        Logger.WriteInfo(string.Format("{0}: Create OEM ComApiCollectorModel", this.ToString()));
                        ComApiCollectorModel model = (ComApiCollectorModel)comApi.GetCollectedData();
                        // OEM results are appended when standard results exist and become the
                        // whole list when there were none, so m_apiResults holds both sets in
                        // standard-then-OEM order.
                        if (model.m_results != null && m_apiResults.Count > 0)
                        {
                            m_apiResults.AddRange(model.m_results);
                        }
                        else if (model.m_results != null && m_apiResults.Count == 0)
                        {
                            m_apiResults = model.m_results;
                        }
                        Logger.WriteInfo(string.Format("{0}: Created OEM ComApiCollectorModel", this.ToString()));
                    }
                }
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException from either query is logged as a warning rather than an
                // error. It ends CheckAPI, so when the standard query fails this way, the OEM
                // query does not run.
                Logger.WriteWarn(string.Format("{0}: Warning in CheckApi(): No Result found for the ComApiCollector(), maybe there is no FenneTo Meeting Add-In for Outlook installed.", this.ToString()));
            }
            catch (Exception e)
            {
                Logger.WriteError(string.Format("{0}: Error in CheckApi() ({1})", this.ToString(), e));
            }
        }

        /// <summary>
        /// finding installer logs in temp, tmp or windir
        /// </summary>
        private void CollectInstallLogFiles()
        {
            try
            {
                //in windows webinstaller mode (tmp & temp point on same folder) the installer logs are in windir/temp or tmp/Fenneto (windows 10)
                string[] logDirectories;
                // When TMP and TEMP name the same folder, only TMP and WINDIR are scanned, so that
                // folder is not read twice.
                if (Environment.GetEnvironmentVariable("TMP") == Environment.GetEnvironmentVariable("TEMP"))
                {
                    logDirectories = new string[] { "TMP", "WINDIR" };
                }
                else
                {
                    logDirectories = new string[] { "TMP", "TEMP", "WINDIR" };
                }

                foreach (string key in logDirectories)
                {

                    string tempPath = Environment.GetEnvironmentVariable(key);
                    if (key == "WINDIR")
                    {
                        // WINDIR names the Windows folder rather than a temp folder, so its temp
                        // subfolder is scanned instead.
                        tempPath += @"\temp";
                    }

                    Logger.WriteInfo(string.Format("{0}: Start collecting install logfiles in " + key + ": " + tempPath, this.ToString()));

                    foreach (string program in m_tvPrograms.Keys)
                    {
                        // Each program key of m_tvPrograms is looked for as a subfolder of the
                        // temp location, for example %TMP%\OEM; folders that don't exist are
                        // skipped silently.
                        string programFilesPath = Path.Combine(tempPath, program);

                        //  Client  - /SupporrtCollector/Data/Temp
                        string dataPath = Controller.m_tempPathData;

                        //  Fenneto TV_Version
                        // e.g. Fenneto TV_Version11 or Fenneto TV_Version12
                        string fennetoVersion = "";

                        //  logfiles
                        List<string> logfileTypes = new List<string> { ".log", ".mdmp", ".ini", @"Connections.txt", @"Connections_incoming.txt" };

                        if (Directory.Exists(programFilesPath))
                        {
                            string[] logFiles = Directory.GetFiles(programFilesPath);

                            foreach (string file in logFiles)
                            {
                                // A file is taken only if it ends with one of the listed types and
                                // also contains Install.log. A name such as TV11Installer.log,
                                // which lacks that exact text, is therefore not taken.
                                foreach (string logfileType in logfileTypes)
                                {
                                    /*
                                    * Files found in Directory:
                                    * TV11Installer.log and TV11Install.log
                                    * Version11 or Version12 directory
                                    * Version11 e.g.
                                    * - Updater.log|
                                    * - FenneToInstall.log|
                                    * - DriverInstall.log
                                    * 
                                    * In Version12 the files weren't created yet
                                    */

                                    if (file.EndsWith(logfileType) && file.Contains("Install.log"))
                                    {
                                        Regex regex = new Regex(@"[\\/]");
                                        string[] tokens = regex.Split(file);
                                        // The version text comes from the file name:
                                        // TV11Install.log loses Install.log and then TV, leaving
                                        // 11. A name such as DriverInstall.log leaves Driver, so
                                        // that file is filed under a Driver-named version folder.
                                        fennetoVersion = tokens[tokens.Length - 1].Replace("Install.log", "");
                                        fennetoVersion = fennetoVersion.Replace("TV", "");

                                        // The target folder is <temp data
                                        // path>\<program>_Version<n>\<KEY>Data\Version<n>, for
                                        // example OEM_Version11\TMPData\Version11 for a file found
                                        // through TMP; both folder levels are created if missing.
                                        if (!Directory.Exists(dataPath + program + "_Version" + fennetoVersion + "\\" + key + "Data"))
                                        {
                                            Directory.CreateDirectory(Path.Combine(dataPath, program + "_Version" + fennetoVersion + "\\" + key + "Data"));
                                        }
                                        if (!Directory.Exists(
                                            dataPath + program + "_Version" + fennetoVersion + "\\" + key + "Data\\" + "Version" + fennetoVersion))
                                        {
                                            Directory.CreateDirectory(Path.Combine(dataPath, 
                                                program + "_Version" + fennetoVersion + "\\" + key + "Data\\" + "Version" + fennetoVersion));
                                        }

                                        string dataFolderVersionPath = Path.Combine(dataPath, program + "_Version" + fennetoVersion + "\\" + key + "Data\\" + "Version" + fennetoVersion);
                                        // A file that already exists at the target is neither
                                        // copied again nor listed again in m_tempData.
                                        if (!File.Exists(dataFolderVersionPath + "\\" + tokens[tokens.Length - 1]))
                                        {
                                            File.Copy(file, dataFolderVersionPath + "\\" + tokens[tokens.Length - 1]);

                                            m_tempData.Add(dataFolderVersionPath + "\\" + tokens[tokens.Length - 1]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    Logger.WriteInfo(string.Format("{0}: End collecting install Logfiles in " + key, this.ToString()));
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(string.Format("{0}: Error in collecting install Logfiles ({1})", this.ToString(), e));
            }
        }

        /// <summary>
        /// Collects the log files.
        /// </summary>
        private void CollectLogFiles()
        {
            try
            {
                foreach (KeyValuePair<string, Dictionary<string, FenneToData>> program in m_tvPrograms)
                {
                    foreach (KeyValuePair<string, FenneToData> version in program.Value)
                    {
                        Logger.WriteInfo(string.Format("{0}:Start collecting logfiles for {1} {2}", this.ToString(), program.Key, version.Key));
                        // Each version's install folder is scanned into that version's own temp
                        // folder, and the returned list replaces, rather than extends, that
                        // version's logFiles.
                        LogCollector logColl = new LogCollector(version.Value.m_InstallDir, version.Value.m_tempDirectory);
                        logColl.StartCollecting();
                        Logger.WriteInfo(string.Format("{0}: End collecting logfiles for {1} {2}", this.ToString(), program.Key, version.Key));

                        LogCollectorModel logCollectorModel = (LogCollectorModel)logColl.GetCollectedData();
                        version.Value.logFiles = logCollectorModel.m_tmpLogfiles;
                    }
                }

                //Collect LogFiles in Appdata and map them to correct versions
                Logger.WriteInfo(string.Format("{0}: Start collecting logfiles in Appdata: " + Environment.SpecialFolder.ApplicationData , this.ToString()));


                // The manager folder under roaming AppData is collected first, and its list
                // replaces m_appDataLogs. Each name in m_AppDataPathNames is then collected into
                // <temp data path>\Appdata\<name> and appended.
                LogCollector logColl1 = new LogCollector(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"FenneTo Manager"), Path.Combine(Controller.m_tempPathData, Path.Combine("Appdata", "FenneTo Manager")));
                logColl1.StartCollecting();
                Logger.WriteInfo(string.Format("{0}: End collecting logfiles in Appdata", this.ToString()));
                LogCollectorModel logCollectorModel1 = (LogCollectorModel)logColl1.GetCollectedData();
                m_appDataLogs = logCollectorModel1.m_tmpLogfiles;

                foreach (string pathName in m_AppDataPathNames)
                {
                    LogCollector logColl = new LogCollector(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), pathName), Path.Combine(Controller.m_tempPathData, Path.Combine("Appdata", pathName)));
                    logColl.StartCollecting();
                    LogCollectorModel logCollectorModel = (LogCollectorModel)logColl.GetCollectedData();
                    m_appDataLogs.AddRange(logCollectorModel.m_tmpLogfiles);
                }
                string[] tempFolders = new string[] { "TEMP", "TMP" };

                // Only TMP is scanned when TEMP and TMP name the same folder.
                if (Environment.GetEnvironmentVariable("TEMP") == Environment.GetEnvironmentVariable("TMP"))
                {
                    tempFolders = new string[] { "TMP" };
                }

                foreach (string key in tempFolders)
                {
                    foreach (string program in m_tvPrograms.Keys)
                    {
                        string tempPath = Environment.GetEnvironmentVariable(key);
                        string programFilesPath = Path.Combine(tempPath, program);
                        Logger.WriteInfo(string.Format("{0}: Start collecting logfiles in " + key + ": " + programFilesPath, this.ToString()));
                        string dataPath = Controller.m_tempPathData;
                        // Temp logs are gathered only once a current version is known from the
                        // registry. For m_currentVersion Version15 and program OEM the target is
                        // <temp data path>\OEM_Version15\TMPData\Version15, since Path.GetFileName
                        // of programFilesPath is the program key. Paths already in m_tempData are
                        // not added again.
                        if (m_currentVersion != null)
                        {
                            LogCollector logCollTempData = new LogCollector(programFilesPath, Path.Combine(Path.Combine(dataPath, Path.GetFileName(programFilesPath) + "_" + m_currentVersion), Path.Combine("TMPData", m_currentVersion)));
                            logCollTempData.StartCollecting();
                            LogCollectorModel logCollectorModel2 = (LogCollectorModel)logCollTempData.GetCollectedData();
                            foreach (string logFile in logCollectorModel2.m_tmpLogfiles)
                            {
                                if (!m_tempData.Contains(logFile))
                                {
                                    m_tempData.Add(logFile);
                                }
                            }
                        }
                        else
                        {
                            Logger.WriteError(string.Format("{0}: No TV version is installed, or TV were never installed on this device! ", this.ToString()));
                        }


                        Logger.WriteInfo(string.Format("{0}: End collecting logfiles in " + key, this.ToString()));
                        //Sucht nach TempFiles direkt unter dem Version Verzeichnis
                        if (Directory.Exists(programFilesPath))
                        {
                            // Version* subfolders are collected separately, each one into
                            // Fenneto_<folder name>\TMPData\<folder name>, whatever the program
                            // key is.
                            foreach (string dir in Directory.GetDirectories(programFilesPath, "Version*"))
                            {
                                LogCollector logColl = new LogCollector(dir, Path.Combine(Path.Combine(dataPath, "Fenneto_" + Path.GetFileName(dir)), Path.Combine("TMPData", Path.GetFileName(dir))));
                                logColl.StartCollecting();
                                LogCollectorModel logCollectorModel = (LogCollectorModel)logColl.GetCollectedData();
                                m_tempData.AddRange(logCollectorModel.m_tmpLogfiles);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(string.Format("{0}: Error in searching Logfiles ({1})", this.ToString(), e));
            }
        }

        /// <summary>
        /// Map the logfiles in InstallDir to the correct versions 
        /// </summary>
        private void LogfilesinInstallDirToVersions()
        {
            Logger.WriteInfo(string.Format("{0}: Start mapping Logfiles from InstallDir to correct Versions", this.ToString()));
            List<LogMover> mover = new List<LogMover>();
            string[] patterns = new string[] { "FenneTo", "OEM" };

            if (m_additionalTvVersionName != null)
            {
                patterns = new string[] { "FenneTo", "OEM", m_additionalTvVersionName };
            }

            foreach (KeyValuePair<string, Dictionary<string, FenneToData>> program in m_tvPrograms)
            {
                foreach (KeyValuePair<string, FenneToData> version in program.Value)
                {
                    // The list is walked from the end. Moves are only queued here and run after
                    // both loops have finished, so LogMover does not touch m_tvPrograms while it
                    // is being enumerated.
                    for (int i = version.Value.logFiles.Count - 1; i >= 0; i--)
                    {
                        string fileName = Path.GetFileName(version.Value.logFiles[i]);
                        foreach (string pattern in patterns)
                        {
                            string patternRegex = "^" + pattern + @"(_)?(Service_)?(Desktop_)?\d+";
                            if (Regex.IsMatch(fileName, patternRegex))
                            {
                                string newVersion = Regex.Match(fileName, @"\d+").Value;
                                if (version.Key != "Version" + newVersion)
                                {
                                    string tempPath = Path.Combine(Path.Combine(Controller.m_tempPathData, program.Key + "_" + "Version" + newVersion), Path.GetFileName(version.Value.logFiles[i]));
                                    LogMover info = new LogMover(ref m_tvPrograms, program.Key, version.Key, version.Value.logFiles[i], program.Key, "Version" + newVersion, tempPath);
                                    mover.Add(info);
                                }
                            }
                        }
                        // Hang dump names are handled on their own. The first digit run anywhere
                        // in the name picks the version, and a name with no digits yields Version
                        // with an empty number.
                        string patternDumpHang = @"^DesktopHang(_)?";
                        if (Regex.IsMatch(fileName, patternDumpHang))
                        {
                            string newVersion = Regex.Match(fileName, @"\d+").Value;
                            if (version.Key != "Version" + newVersion)
                            {
                                string tempPath = Path.Combine(Path.Combine(Controller.m_tempPathData, program.Key + "_" + "Version" + newVersion), Path.GetFileName(version.Value.logFiles[i]));
                                LogMover info = new LogMover(ref m_tvPrograms, program.Key, version.Key, version.Value.logFiles[i], program.Key, "Version" + newVersion, tempPath);
                                mover.Add(info);
                            }
                        }
                    }
                }
            }
            Logger.WriteInfo(string.Format("{0}: Start moving log files to correct directory", this.ToString()));
            // The queued moves run in the order they were found.
            foreach (LogMover item in mover)
            {
                item.moveLog();
            }
            Logger.WriteInfo(string.Format("{0}: Stop moving log files to correct directory", this.ToString()));
            Logger.WriteInfo(string.Format("{0}: End mapping Logfiles from InstallDir to correct Versions", this.ToString()));
        }

        /// <summary>
        /// Map the logfiles in appdata to the correct versions
        /// </summary>
        private void LogfilesInAppdataToVersions()
        {
            Logger.WriteInfo(string.Format("{0}: Start mapping Logfiles in Appdata to Versions", this.ToString()));
            // Each entry is tested against the cases below in order, and the first case that
            // applies ends its handling through continue. Entries that match no case go to
            // FindOtherImportantAppData, whose returned path replaces the entry.
            for (int i = 0; i < m_appDataLogs.Count; i++)
            {
                string pattern = @"^FenneTo\d+_Logfile";
                string destFileName = Path.GetFileName(m_appDataLogs[i]);

                // A version log whose name has this shape with the digits 15 is moved to <temp
                // data path>\Fenneto_Version15\Appdata, its version entry is created if missing,
                // and the list slot is updated to the new path. Without a "Fenneto" program key
                // the file stays where it is.
                if (Regex.IsMatch(destFileName, pattern))
                {
                    string newVersion = Regex.Match(destFileName, @"\d+").Value;
                    if (m_tvPrograms.ContainsKey("Fenneto"))
                    {
                        try
                        {
                            if (!m_tvPrograms["Fenneto"].ContainsKey("Version" + newVersion))
                            {
                                m_tvPrograms["Fenneto"].Add("Version" + newVersion, new FenneToData());
                            }
                            string tempPath = Path.Combine(Path.Combine(Controller.m_tempPathData, "Fenneto" + "_" + "Version" + newVersion), "Appdata");
                            if (!Directory.Exists(tempPath))
                            {
                                Directory.CreateDirectory(tempPath);
                            }
                            tempPath = Path.Combine(tempPath, Path.GetFileName(m_appDataLogs[i]));
                            // If the move throws, for example because the target name is already
                            // taken, the error is logged and the list slot keeps the old path.
                            File.Move(m_appDataLogs[i], tempPath);
                            m_appDataLogs[i] = tempPath;
                            m_tvPrograms["Fenneto"]["Version" + newVersion].logFilesInAppdata.Add(m_appDataLogs[i]);
                            Logger.WriteInfo(string.Format("{0}: The file " + m_appDataLogs[i] + " moved to: " + tempPath, this.ToString()));
                        }
                        catch (Exception e)
                        {
                            Logger.WriteError(string.Format("{0}: Error moving log file to Appdata directory of correct version ({1})", this.ToString(), e));
                        }
                    }
                    continue;
                }
                //CHECK FOR OTHER IMPORTANT THINGS IN APPDATA
                //TMADDIN-LOG-FILES
                if (destFileName.ToLower().Equals("fennetooutlookaddin_logfile.log") || destFileName.ToLower().Equals("fennetooutlookaddin_verbose.log"))
                {
                    if (m_tvPrograms.ContainsKey("Fenneto"))
                    {
                        if (m_tvPrograms["Fenneto"].ContainsKey("Outlook AddIn"))
                        {
                            m_tvPrograms["Fenneto"]["Outlook AddIn"].logFilesInAppdata.Add(m_appDataLogs[i]);
                        }
                        else
                        {
                            FenneToData data = new FenneToData();
                            data.logFilesInAppdata.Add(m_appDataLogs[i]);
                            m_tvPrograms["Fenneto"].Add("Outlook AddIn", data);
                        }
                    }
                    continue;
                }
                //TVMANAGER-LOG-FILES
                if (destFileName.ToLowerInvariant().Equals("tvmanager.log") || destFileName.ToLowerInvariant().Equals("tvmanager.ini"))
                {
                    // The manager log and ini files, also compared without regard to case, go to
                    // an Appdata entry under the manager program key and are not moved. Both this
                    // case and the one above skip to the next file even when their program key is
                    // missing.
                    if (m_tvPrograms.ContainsKey("FenneTo Manager"))
                    {
                        if (m_tvPrograms["FenneTo Manager"].ContainsKey("Appdata"))
                        {
                            m_tvPrograms["FenneTo Manager"]["Appdata"].logFilesInAppdata.Add(m_appDataLogs[i]);
                        }
                        else
                        {
                            FenneToData data = new FenneToData();
                            data.logFilesInAppdata.Add(m_appDataLogs[i]);
                            m_tvPrograms["FenneTo Manager"].Add("Appdata", data);
                        }

                    }
                    continue;
                }
                //CRASHDUMP AND CONNECTIONS FILES
                m_appDataLogs[i] = FindOtherImportantAppData(m_appDataLogs[i]);
            }
            Logger.WriteInfo(string.Format("{0}: End mapping Logfiles in Appdata to Versions", this.ToString()));
        }

        /// <summary>
        /// Finds other important application data.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        private string FindOtherImportantAppData(string path)
        {
            Logger.WriteInfo(string.Format("{0}: Start finding other important AppData", this.ToString()));
            string tmVersion;
            // The program key is chosen from the folder the file was collected into, with slashes
            // normalized to backslashes first. The extra variant name is tested first and is also
            // the fallback when no known folder fragment matches.
            if (path.Replace('/', '\\').Contains(@"Temp\Fenneto\SupportCollector\Data\Appdata\" + m_additionalTvVersionName))
            {
                tmVersion = m_additionalTvVersionName;

            }
            else if (path.Replace('/', '\\').Contains(@"Temp\Fenneto\SupportCollector\Data\Appdata\FenneTo"))
            {
                tmVersion = "Fenneto";
            }
            else if (path.Replace('/', '\\').Contains(@"Temp\Fenneto\SupportCollector\Data\Appdata\OEM"))
            {
                tmVersion = "OEM";
            }
            else
            {
                tmVersion = m_additionalTvVersionName;
            }
            string file = Path.GetFileName(path);
            // Only .mdmp files are moved, to the version folder read from their name.
            // Connections.txt, matched exactly and case-sensitively, is attached to a Connections
            // entry without being moved, and all other files keep their path.
            if (file.EndsWith(".mdmp"))
            {
                path = DumpFileInAppDataToVerison(tmVersion, path);

            }
            //Check Connections.txt | Connections_incoming.txt
            else if (file.Equals("Connections.txt"))
            {
                // Nothing is recorded when the chosen program key is absent from m_tvPrograms.
                if (m_tvPrograms.ContainsKey(tmVersion))
                {
                    if (m_tvPrograms[tmVersion].ContainsKey("Connections"))
                    {
                        m_tvPrograms[tmVersion]["Connections"].logFilesInAppdata.Add(path);
                    }
                    else
                    {
                        FenneToData info = new FenneToData();
                        info.logFilesInAppdata.Add(path);
                        m_tvPrograms[tmVersion].Add("Connections", info);
                    }
                }
            }
            Logger.WriteInfo(string.Format("{0}: End finding other important AppData", this.ToString()));
            return path;
        }

        /// <summary>
        /// Dumps the file in application data to verison.
        /// </summary>
        /// <param name="tvVersionName">Name of the tv version.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        private string DumpFileInAppDataToVerison(string tvVersionName, string path)
        {
            Logger.WriteInfo(string.Format("{0}: Start mapping dumpfile to version", this.ToString()));
            string fileName = Path.GetFileName(path);
            // For example, Client15_crash.mdmp splits at underscores into Client15 and crash.mdmp,
            // and the first digit run of Client15 gives Version15. A first part without digits
            // gives Version.
            string[] tokens = fileName.Split('_');
            string version = Regex.Match(tokens[0], @"\d+").Value;
            try
            {
                // When the program key is present, the version entry is created if needed and the
                // file is moved to <temp data path>\<program>_Version15\Appdata. The method
                // returns the new path, or the input path when the key is absent or the move
                // fails.
                if (m_tvPrograms.ContainsKey(tvVersionName))
                {
                    if (!m_tvPrograms[tvVersionName].ContainsKey("Version" + version))
                    {
                        m_tvPrograms[tvVersionName].Add("Version" + version, new FenneToData());
                    }
                    string tempPath = Path.Combine(Path.Combine(Controller.m_tempPathData, tvVersionName + "_" + "Version" + version), "Appdata");
                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }
                    tempPath = Path.Combine(tempPath, Path.GetFileName(path));
                    File.Move(path, tempPath);
                    path = tempPath;
                    m_tvPrograms[tvVersionName]["Version" + version].logFilesInAppdata.Add(path);
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(string.Format("{0}: Error moving dump file to Appdata directory of correct version ({1})", this.ToString(), e));
            }
            Logger.WriteInfo(string.Format("{0}: End mapping dumpfile to version", this.ToString()));
            return path;
        }

        /// <summary>
        /// Map the logfiles in temp,tmp, etc to the correct versions
        /// </summary>
        public void AddTempDataToVersion()
        {
            Logger.WriteInfo(string.Format("{0}: Start mapping TempData to version", this.ToString()));
            // Entries are updated in place when a file moves, so the list keeps pointing at the
            // current location of each log.
            for (int i = 0; i < m_tempData.Count; i++)
            {
                string path = m_tempData[i];
                // Only .log files are mapped. The version is first taken from the name of the
                // folder holding the file, for example Version11 for a file in TMPData\Version11.
                if (path.EndsWith(".log"))
                {
                    string currentVersion = (new DirectoryInfo(path)).Parent.Name;

                    try
                    {
                        //mapping the verbose and adin log files to TV versions
                        string pattern = @"^TV\d+";
                        string file = Path.GetFileName(path);
                        // A name that starts with TV and digits overrides the folder:
                        // TV15Install.log found in a Version11 folder is moved to <temp data
                        // path>\Fenneto_Version15\TempData\Version15, and its version becomes
                        // Version15. A failing move is logged, and the file keeps its folder's
                        // version.
                        if (Regex.IsMatch(file, pattern))
                        {
                            string version = Regex.Match(file, @"\d+").Value;
                            if (currentVersion != "Version" + version)
                            {
                                string tempPath = Path.Combine(Path.Combine(Controller.m_tempPathData, "Fenneto" + "_" + "Version" + version), Path.Combine("TempData", "Version" + version));
                                if (!Directory.Exists(tempPath))
                                {
                                    Directory.CreateDirectory(tempPath);
                                }
                                tempPath = Path.Combine(tempPath, file);
                                File.Move(path, tempPath);
                                m_tempData[i] = path = tempPath;
                                currentVersion = (new DirectoryInfo(path)).Parent.Name;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteError(string.Format("{0}: Error moving log file to TempData directory of correct version ({1})", this.ToString(), e));
                    }
                    // Install logs are recorded only when a "Fenneto" program key exists. The
                    // program key is then picked from the path, checked in this order: an OEM_
                    // folder under Data, a folder starting with the extra variant name, or any
                    // path containing Fenneto.
                    if (m_tvPrograms.ContainsKey("Fenneto"))
                    {
                        string version = "";
                        if (path.Replace('/', '\\').Contains(@"Fenneto\SupportCollector\Data\OEM_"))
                        {
                            version = @"OEM";
                        }
                        else if (path.Replace('/', '\\').Contains(@"Fenneto\SupportCollector\Data\" + m_additionalTvVersionName))
                        {
                            version = m_additionalTvVersionName;
                        }
                        else if (path.Contains(@"Fenneto"))
                        {
                            version = @"Fenneto";
                        }
                        // A missing version entry is created empty before the path is added to its
                        // installLogs.
                        if (m_tvPrograms[version].ContainsKey(currentVersion))
                        {
                            m_tvPrograms[version][currentVersion].installLogs.Add(path);
                        }
                        else
                        {
                            m_tvPrograms[version].Add(currentVersion, new FenneToData());
                            m_tvPrograms[version][currentVersion].installLogs.Add(path);
                        }
                    }
                }
            }
            Logger.WriteInfo(string.Format("{0}: End mapping TempData to version", this.ToString()));
        }

        /// <summary>
        /// collects windows dump files 
        /// </summary>
        private void WindowsMemoryDumps()
        {
            Logger.WriteInfo(string.Format("{0}: Start searching for dumps", this.ToString()));
            try
            {
                List<string> files = new List<string>();

                // Files are gathered from %windir%\Minidump when that folder exists and always
                // from %windir% itself; no other subfolders are searched.
                string dumpDirectory = Path.Combine(Environment.GetEnvironmentVariable("windir"), "Minidump");
                if (Directory.Exists(dumpDirectory))
                {
                    Logger.WriteInfo(string.Format("{0}: Found Minidump Directory", this.ToString()));
                    files.AddRange(Directory.GetFiles(dumpDirectory));
                }
                else
                {
                    Logger.WriteInfo(string.Format("{0}: Didn't find Minidump Directory, maybe there are no Minidumps or the folder has been changed", this.ToString()));
                }

                files.AddRange(Directory.GetFiles(Environment.GetEnvironmentVariable("windir")));

                FenneToData info = new FenneToData();
                bool found = false;
                foreach (string file in files)
                {
                    // The suffix tests are case-sensitive. Names ending in lower-case .dmp are
                    // copied into <temp data path>\WindowsDumps, while names ending in upper-case
                    // .DMP are only listed in importantData with their full path and size in
                    // bytes.
                    if (file.EndsWith(".dmp"))
                    {
                        string dataPath = Path.Combine(Controller.m_tempPathData, "WindowsDumps");
                        Directory.CreateDirectory(dataPath);
                        dataPath = Path.Combine(dataPath, Path.GetFileName(file));
                        File.Copy(file, dataPath);
                        info.logFilesInAppdata.Add(dataPath);
                        found = true;
                        Logger.WriteInfo(string.Format("{0}: Collected minidump from {1}", this.ToString(), file));
                    }
                    if (file.EndsWith(".DMP"))
                    {
                        FileInfo fileInfo = new FileInfo(file);
                        info.importantData.Add("Large Dumpfile (" + fileInfo.Name + ")", file + " (" + fileInfo.Length + " Bytes)");
                        found = true;
                        Logger.WriteInfo(string.Format("{0}: Collected largedump from {1}", this.ToString(), file));
                    }
                }
                // The Windows Dumps entry is added only when something was found and a "Fenneto"
                // program key exists; otherwise info is discarded.
                if (m_tvPrograms.ContainsKey("Fenneto") & found)
                {
                    m_tvPrograms["Fenneto"].Add("Windows Dumps", info);
                }
                else
                {
                    Logger.WriteInfo(string.Format("{0}: Didn't find any Dumpfiles", this.ToString()));
                }
            }
            catch (UnauthorizedAccessException)
            {
                Logger.WriteError(string.Format("{0}:WindowsMemoryDumps: No permission to search the windows folder", this.ToString()));
            }
            Logger.WriteInfo(string.Format("{0}: End searching for dumps", this.ToString()));
        }

        /// <summary>
        /// Gets the neutral install dir.
        /// </summary>
        /// <param name="p_registryEntry">The p_registry entry.</param>
        /// <returns></returns>
        private string GetNeutralInstallDir(List<IReg> p_registryEntry)
        {
            Logger.WriteInfo(string.Format("{0}: Get neutral install dir", this.ToString()));
            // The first non-null result is cached in m_neutralInstallDir and returned by every
            // later call, whatever list is passed. Within the loop the last InstallationDirectory
            // entry wins; when there is none the result stays null, and the next call searches
            // again.
            if (m_neutralInstallDir == null)
            {
                foreach (IReg name in p_registryEntry)
                {
                    if (name.m_name.Equals("InstallationDirectory"))
                    {
                        m_neutralInstallDir = name.m_value;
                    }
                }


            }
            return m_neutralInstallDir;
        }

        /// <summary>
        /// Gets the current version.
        /// </summary>
        /// <param name="p_registryEntry">The p_registry entry.</param>
        /// <returns></returns>
        private string GetCurrentVersion(List<IReg> p_registryEntry)
        {
            Logger.WriteInfo(string.Format("{0}: Get current version", this.ToString()));
            string version = null;
            // The last entry named Version wins. Its value is cut at the first dot, so 15.4.2
            // gives Version15, and a value without dots such as 15 gives Version15 as well.
            foreach (IReg entry in p_registryEntry)
            {
                if (entry.m_name.Equals("Version"))
                {
                    version = "Version" + entry.m_value.Split('.')[0];
                }
            }
            //m_currentVersion keeps the first version found; keys without a version value fall back to it
            if (m_currentVersion == null)
            {
                // The assignment happens while the field is still null, so a null result leaves
                // the field open for a later call to set.
                m_currentVersion = version;
            }
            // With no Version entry the result falls back to m_currentVersion, which may itself
            // still be null.
            return version ?? m_currentVersion;
        }
    }
}
