/*
 * Copies files from one folder, without its subfolders, into a target folder when their names end
 * with one of a few suffixes, and keeps the list of copied paths for LogCollectorModel. Install
 * logs named with a TV prefix get an extra check that skips them unless the target folder path
 * contains the matching version text. The count field tracks how many files were copied, so
 * StartCollecting can report the total.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Text.RegularExpressions;



namespace SupportCollector.Collectors
{
    //Generic Logcollector for an program in an arbitrary directory that has to end with certain endings
    class LogCollector : Collector
    {
        #region private 
        private string m_searchDirectory;
        private string m_tmpFilePath;
        /// <summary>
        /// Compared with String.EndsWith, which is case-sensitive here, so APP.LOG does not match
        /// ".log".
        /// </summary>
        List<string> m_endings = new List<string>(new string[] { ".log", ".ini", ".mdmp", "Connections.txt", "Connections_incoming.txt"});
        List<string> m_tmpLogfiles = new List<string>();
        /// <summary>
        /// Counts only files actually copied; skipped install logs do not add to it.
        /// </summary>
        private int count;
        #endregion

        public LogCollector(string p_searchDirectory, string p_tmpFilePath)
        {
            Logger.WriteInfo(String.Format("########## {0} ##########", this.ToString()));
            Logger.WriteInfo(String.Format("{0}: Search Directory: {1}", this.ToString(), p_searchDirectory));
            Logger.WriteInfo(String.Format("{0}: Tempfile Path: {1}", this.ToString(), p_tmpFilePath));
            this.m_searchDirectory = p_searchDirectory;
            this.m_tmpFilePath = p_tmpFilePath;
            count = 0;
        }

        public override string ToString()
        {
            return "LogCollector";
        }
        public override System.Type GetType()
        {
            return typeof(SupportCollector.CollectorReturnModels.LogCollectorModel);
        }
        public override void StartCollecting()

        {
            Logger.WriteInfo(String.Format("{0}: Start collecting", this.ToString()));
            searchLogfiles();
            // Zero also results when the folder is missing or when the first copy throws before
            // anything was collected.
            if (count == 0)
            {
                Logger.WriteInfo(String.Format("{0}: No files have been found in this Directory.", this.ToString()));
            }
            else
            {
                Logger.WriteInfo(String.Format("{0}: " + count + " Files has been collected.", this.ToString()));
            }
            Logger.WriteInfo(String.Format("{0}: End collecting", this.ToString()));
        }

        public override SupportCollector.CollectorReturnModels.CollectorModel GetCollectedData()
        {
            // Wraps the shared list, which keeps growing if StartCollecting runs again on the same
            // instance.
            return new SupportCollector.CollectorReturnModels.LogCollectorModel(m_tmpLogfiles);
        }

        private void searchLogfiles()
        {
            try
            {
                //test if directory exists
                if (Directory.Exists(m_searchDirectory))
                {
                    //get paths of all files in directory
                    string[] allFiles = Directory.GetFiles(m_searchDirectory);
                    // loop through all found files
                    foreach (string fileWithPath in allFiles)
                    {
                        //loop through all search algorithms
                        foreach (string endings in m_endings)
                        {
                            //if file ends with search algorithm copy to temp directory
                            if (fileWithPath.EndsWith(endings))
                            {
                                // Only the final path segment is kept, so every file lands
                                // directly in m_tmpFilePath under its own name.
                                string[] parts = fileWithPath.Split('\\', '/');
                                // the path, where the files are copied to
                                string tmpPath = Path.Combine(m_tmpFilePath, parts[parts.Length - 1]);

                                //test if temp directory exists
                                if (!Directory.Exists(m_tmpFilePath))
                                {
                                    Directory.CreateDirectory(m_tmpFilePath);
                                }

                                bool inspect = true;
                                //inspect install.log
                                string fileName = Path.GetFileName(fileWithPath);
                                // For a file like "TV15Install.log" the prefix "15" gives
                                // "FenneTo_Version15", and the file is copied only when the target
                                // folder path contains that text.
                                if (fileName.Contains("TV") && fileName.Contains("Install.log"))
                                {
                                    // The unescaped dot in the pattern matches any character; the
                                    // text before the first match is taken as the version part.
                                    Regex rx = new Regex("Install.log");
                                    string[] filteredFileName = rx.Split(fileName);
                                    // Removes every TV in that part, not only a leading one.
                                    filteredFileName[0] = filteredFileName[0].Replace("TV", "");
                                    string toCompareString = "FenneTo_Version" + filteredFileName[0];
                                    
                                    // A plain case-sensitive substring test on the full target
                                    // path.
                                    if (!tmpPath.Contains(toCompareString))
                                    {
                                        inspect = false;
                                    } 
                                }

                                //copy file to tempdirectory
                                if (inspect)
                                {
                                    // This copy has no local catch, so one failure ends the whole
                                    // scan through the outer catch; files copied before it stay in
                                    // the list and in count.
                                    File.Copy(fileWithPath, tmpPath, true);
                                    //add file to temp logfile list
                                    m_tmpLogfiles.Add(tmpPath);
                                    Logger.WriteInfo(String.Format("{0}: Collected log file from {1}", this.ToString(), fileWithPath));
                                    count++;
                                }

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
