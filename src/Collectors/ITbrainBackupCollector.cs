/*
 * Gathers support data for a backup program by describing what to collect and handing that
 * description to FileCollectorHelper and RegistryCollectorHelper. The description covers a fixed
 * set of folders, file-name patterns, one file and one registry key. StartCollecting first looks
 * up the first job folder under the common application data path and adds its Logs folder and
 * Config.xml to the lists; if that lookup fails, the run stops and nothing is collected. The file
 * and registry results are then merged into one CollectedData, which GetCollectedData wraps in an
 * ITbrainBackupCollectorModel.
 */
using Microsoft.Win32;
using SupportCollector.DataHelper;
using System;
using System.Collections.Generic;
using System.IO;

namespace SupportCollector.Collectors
{
    /// <summary>
    /// FileCollector for the ITbrain Backup directories
    /// </summary>
    class ITbrainBackupCollector : Collector
    {
        #region private
        DataHelper.TypeHelper.CollectedData m_collectedData;
        /// <summary>
        /// Computed from Controller.m_tempPathData when the collector is constructed, so that value
        /// must be set before construction.
        /// </summary>
        string m_outputDirectory = Path.Combine(Controller.m_tempPathData, @"ITbrain\Backup");
        /// <summary>
        /// The different directories we want to search.
        /// </summary>
        List<DataHelper.TypeHelper.CollectableDirectory> m_directories = new List<DataHelper.TypeHelper.CollectableDirectory>()
            {
                new DataHelper.TypeHelper.CollectableDirectory(){
                    // The Program Files entries skip subfolders, while the temp and job entries
                    // include them; the first entry's empty outputDirectory gives it no name of
                    // its own under the output folder.
                    collectSubdirectories = false,
                    outputDirectory = "",
                    path = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), @"ITbrain\Backup")},
                new DataHelper.TypeHelper.CollectableDirectory(){
                    collectSubdirectories = false,
                    outputDirectory = "InternalLogs",
                    path = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), @"ITbrain\Backup\Internal\Logs")},
                new DataHelper.TypeHelper.CollectableDirectory(){
                    collectSubdirectories = true,
                    outputDirectory = "Temp",
                    path = Path.Combine(Path.GetTempPath(),  @"ITbrain\Backup")},
                new DataHelper.TypeHelper.CollectableDirectory(){
                    collectSubdirectories = true,
                    outputDirectory = @"Jobs",
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ITbrain\Backup\Jobs\{6E820F39-1F0F-4C22-A9F6-5E7CAE6F6FA7}")}
        };

        //The extensions to search for.
        List<string> m_extensions = new List<string>()
        {
            ".log",
            "settings.ini",
            ".xml",
            ".txt",
            ".mdmp",
            ".db"
        };

        //The different files we want to search. 
        List<DataHelper.TypeHelper.CollectableFile> m_files = new List<DataHelper.TypeHelper.CollectableFile>()
            {
                new DataHelper.TypeHelper.CollectableFile(){
                    outputDirectory = "",
                    path = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), @"ITbrain\Backup\itbrain_backup_db.json")}
        };

        //The different registry keys we want to search.
        List<IReg> m_registry = new List<IReg>()
        {
            new RegKey("Backup", @"SOFTWARE\ITbrain")
            { m_baseHive = Registry.LocalMachine}
        };
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public ITbrainBackupCollector()
        {
            
        }

        public override string ToString()
        {
            return "ITbrainBackupCollector";
        }

        public override SupportCollector.CollectorReturnModels.CollectorModel GetCollectedData()
        {
            // Builds a new model on each call; after a failed StartCollecting it wraps a null
            // m_collectedData.
            return new SupportCollector.CollectorReturnModels.ITbrainBackupCollectorModel(m_collectedData);
        }

        public override System.Type GetType()
        {
            return typeof(ITbrainBackupCollector);
        }
        public override void StartCollecting()
        {
            try
            {
                // Both helpers throw when the Jobs folder is missing (Directory.GetDirectories
                // raises for a missing path) or has no subfolders, and the catch treats either
                // case as the program not being installed.
                AddSpecialDirectories();
                AddSpecialFiles();
            }
            catch
            {
                Logger.WriteInfo("ITbrain Backup not installed");
                // Leaves nothing collected, so GetCollectedData wraps null; no file or registry
                // collection runs on this path.
                m_collectedData = null;
                return;
            }
            DataHelper.TypeHelper.DataToCollect data = new SupportCollector.DataHelper.TypeHelper.DataToCollect()
            {
                program = "Backup",
                directories = m_directories,
                files = m_files,
                extensions = m_extensions,
                outputDirectory = m_outputDirectory,
                registry = this.m_registry
            };

            DataHelper.FileCollectorHelper fCollHelper = new DataHelper.FileCollectorHelper(data);
            fCollHelper.CollectFiles();

            DataHelper.RegistryCollectorHelper regCollHelper = new DataHelper.RegistryCollectorHelper(data);
            regCollHelper.CollectRegistry();

            // The file helper's result becomes the returned object, and only its two registry
            // fields are overwritten with the registry helper's, so both helpers must have run
            // before these lines.
            this.m_collectedData = fCollHelper.GetCollectedData();
            this.m_collectedData.registry = regCollHelper.GetCollectedData().registry;
            this.m_collectedData.registryFile = regCollHelper.GetCollectedData().registryFile;
        }
        private void AddSpecialDirectories()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ITbrain\Backup\Jobs");
            // Directory.GetDirectories returns full paths in whatever order it yields them, and
            // only the first job folder is used.
            string[] directories = Directory.GetDirectories(path);
            if (directories.Length < 1)
            {
                throw new Exception("ITbrain Backup not installed");
            }
            // Because directories[0] is already rooted, Path.Combine returns it with \Logs
            // appended: for a job folder C:\ProgramData\X\Jobs\A the result is
            // C:\ProgramData\X\Jobs\A\Logs.
            path = Path.Combine(path, directories[0] + @"\Logs");
            DataHelper.TypeHelper.CollectableDirectory specDir = new SupportCollector.DataHelper.TypeHelper.CollectableDirectory()
            {
                collectSubdirectories = false,
                outputDirectory = @"ProgramData",
                path = path
            };
            // Appends to the shared list, so every StartCollecting call adds another copy of this
            // entry.
            m_directories.Add(specDir);
        }
        private void AddSpecialFiles()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"ITbrain\Backup\Jobs");
            string[] directories = Directory.GetDirectories(path);
            if (directories.Length < 1)
            {
                throw new Exception("ITbrain Backup not installed");
            }
            // Same rooted-path combination as in AddSpecialDirectories, giving the Config.xml
            // inside the first job folder; each call again appends to m_files.
            path = Path.Combine(path, directories[0] + @"\Config.xml");
            DataHelper.TypeHelper.CollectableFile specFile = new SupportCollector.DataHelper.TypeHelper.CollectableFile()
            {
                path = path,
                outputDirectory = @"ProgramData"
            };
            m_files.Add(specFile);
        }
    }
}
