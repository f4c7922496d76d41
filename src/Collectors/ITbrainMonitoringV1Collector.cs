using System;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;


namespace SupportCollector.Collectors
{
    /// <summary>
    /// Collector for ITbrain Logfiles
    /// </summary>
    class ITbrainMonitoringV1Collector : Collector
    {
        #region private 
        /// <summary>
        /// Resolved once in the constructor from the 32-bit Program Files folder.
        /// </summary>
        string m_searchpath;
        string m_tempFilePath;
        /// <summary>
        /// Matched as substrings anywhere in the full path, case-insensitively, not only as file
        /// endings.
        /// </summary>
        string[] m_searchContent = new string[]
            { 
                ".log",
                "settings.ini",
                "config.xml",
                "upload.xml",
                "assetscan.xml"
            };
        List<string> m_tmpLogfiles = new List<string>();
        #endregion

        /// <summary>
        /// Collector for ITbrain Logfiles
        /// </summary>
        public ITbrainMonitoringV1Collector()
        {
            Logger.WriteInfo(String.Format("########## {0} ##########", this.ToString()));
            this.m_tempFilePath = Path.Combine(Controller.m_tempPathData, @"ITbrain\MonitoringV1");
            this.m_searchpath = Path.Combine(ProgramFilesx86(), @"ITbrain Agent");
        }

        public override string ToString()
        {
            return "ITbrainCollector";
        }
        public override System.Type GetType()
        {
            return typeof(ITbrainMonitoringV1Collector);
        }
        /// <summary>
        /// Errors are logged inside searchLogfiles; this method does not throw for file problems.
        /// </summary>
        public override void StartCollecting()

        //start collecting the log files
        {
            Logger.WriteInfo(String.Format("{0}: Start collecting", this.ToString()));
            searchLogfiles();
            Logger.WriteInfo(String.Format("{0}: End collecting", this.ToString()));
        }

        public override SupportCollector.CollectorReturnModels.CollectorModel GetCollectedData()
        {
            return new SupportCollector.CollectorReturnModels.ITbrainMonitoringV1CollectorModel(m_tmpLogfiles);
        }

        //gets program file path. 32 and 64 bit do not have seperate folder
        private static String ProgramFilesx86()
        {
            // On a 64-bit process, or a 32-bit process on 64-bit Windows (PROCESSOR_ARCHITEW6432
            // set), the x86 folder is used; otherwise plain ProgramFiles.
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        private void searchLogfiles()
        {
            try
            {
                //test if directory exists
                if (Directory.Exists(m_searchpath))
                {
                    //get paths of all files in directory
                    string[] allFiles = Directory.GetFiles(m_searchpath);
                    // loop through all found files
                    foreach (string filePath in allFiles)
                    {
                        //loop through all search algorithms
                        foreach (string endings in m_searchContent)
                        {
                            //if file contains search pattern copy to temp directory
                            if (filePath.ToUpperInvariant().Contains(endings.ToUpperInvariant()))
                            {
                                // A file matching several patterns is copied and listed once per
                                // match, so m_tmpLogfiles can hold duplicates.
                                string[] parts = filePath.Split('\\', '/');
                                // the path, where the files are copied to
                                string tmpPath = Path.Combine(m_tempFilePath, parts[parts.Length - 1]);

                                //test if temp directory exists
                                if (!Directory.Exists(m_tempFilePath))
                                {
                                    Directory.CreateDirectory(m_tempFilePath);
                                }
                                
                                //copy file to tempdirectory
                                try
                                {
                                    File.Copy(filePath, tmpPath, true);
                                }
                                catch (Exception e)
                                {
                                    // A file that cannot be copied, such as a log held open, is skipped; the scan goes on.
                                    Logger.WriteError(String.Format("{0}: Error in Collecting Logfile {1} ({2})", this.ToString(), filePath, e.ToString()));
                                    continue;
                                }
                                
                                //add file to temp logfile list
                                m_tmpLogfiles.Add(tmpPath);
                                Logger.WriteInfo(String.Format("{0}: Collected log file from {1}", this.ToString(), filePath));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(String.Format("{0}: Error in Collecting Logfiles ({1})", this.ToString(), e.ToString()));
            }
        }
    }
}
