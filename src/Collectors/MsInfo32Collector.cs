/*
 * Writes a system information report to MSInfo32.nfo in a given folder by starting msinfo32 with
 * /nfo and the target path, and hands that path to MsInfo32CollectorModel. On the older Windows
 * versions listed below, GetMsinfo32Path locates the executable through registry values; on all
 * others the tool is started by name. The process gets a fixed time to finish before it is killed,
 * and success is judged only by whether the file exists afterwards.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using SupportCollector.DataHelper;


namespace SupportCollector.Collectors
{
    class MsInfo32Collector : Collector
    {
        /// <summary>
        /// Shared by both launch paths; a process still running after this wait is killed instead
        /// of being awaited further.
        /// </summary>
        private static int PROCESS_EXIT_TIMEOUT = 3 * 60 * 1000; // 3 minutes in ms
        private string m_tmpFilePathNFO;

        /// <summary>
        /// Creates the target folder up front, so construction can throw on an invalid or
        /// inaccessible path; no report is written until StartCollecting runs.
        /// </summary>
        public MsInfo32Collector(string p_tmpFilePath)
        {
            this.m_tmpFilePathNFO = Path.Combine(p_tmpFilePath, "MSInfo32.nfo");
            //test if directory exists
            if (!Directory.Exists(p_tmpFilePath))
            {
                Directory.CreateDirectory(p_tmpFilePath);
            }
        }

        public override string ToString()
        {
            return "MsInfo32Collector";
        }

        public override void StartCollecting()
        {
            Logger.WriteInfo(String.Format("{0}: Start collecting", this.ToString()));
            CollectMSInfo32ToFile(this.m_tmpFilePathNFO, "nfo");
            Logger.WriteInfo(String.Format("{0}: End collecting", this.ToString()));
        }

        public override SupportCollector.CollectorReturnModels.CollectorModel GetCollectedData()
        {
            // Returns the intended file path whether or not the report was actually written.
            return new SupportCollector.CollectorReturnModels.MsInfo32CollectorModel(m_tmpFilePathNFO);
        }

        public override System.Type GetType()
        {
            return typeof(SupportCollector.CollectorReturnModels.MsInfo32CollectorModel);
        }

        private void CollectMSInfo32ToFile(string savepath, string parameter)
        {
            try
            {
                // get the windows version, because MSInfo-Service is not included in Win98/2k/2k3/2k8
                Helper.WinVersion version = Helper.GetWinVersion();
                // Only these four versions go through the registry lookup; if the lookup fails,
                // nothing is started and only the final existence check logs an error.
                if (version == Helper.WinVersion.Win98
                    || version == Helper.WinVersion.Win2k
                    || version == Helper.WinVersion.Win2k3
                    || version == Helper.WinVersion.Win2k8)
                {
                    string strMsInfo = string.Empty;
                    if (GetMsinfo32Path(ref strMsInfo))
                    {
                        Logger.WriteInfo(String.Format("\"{0}\"", strMsInfo) + " /" + parameter + " " + String.Format("\"{0}\"", savepath));
                        using (Process process = new Process())
                        {
                            // The looked-up path is wrapped in quotes so that a path with spaces
                            // stays one file name.
                            process.StartInfo.FileName = String.Format("\"{0}\"", strMsInfo);
                            // For parameter nfo and path C:\tmp\MSInfo32.nfo, the arguments become
                            // /nfo "C:\tmp\MSInfo32.nfo".
                            process.StartInfo.Arguments = "/" + parameter + " " + String.Format("\"{0}\"", savepath);
                            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            process.Start();
                            process.WaitForExit(PROCESS_EXIT_TIMEOUT);
                            if (!process.HasExited)
                            {
                                Logger.WriteError(String.Format("{0}: MSInfo32Collector:: Process did not exit on time, was killed forcefully", this.ToString()));
                                // Ends a process still running after the timeout; the exit code is
                                // logged in both cases.
                                process.Kill();
                            }
                            Logger.WriteInfo(String.Format("{0}: Collected MSInfo32 to {1}. Process exit code {2}", this.ToString(), savepath, process.ExitCode));
                        }
                    }
                }
                else
                {
                    Logger.WriteInfo(String.Format("{0}: collect msinfo32.exe information", this.ToString()));
                    using (Process collectMsinfo32 = new Process())
                    {
                        // Started by bare name, so the system's normal executable search locates
                        // msinfo32.exe.
                        collectMsinfo32.StartInfo.FileName = "msinfo32.exe";
                        collectMsinfo32.StartInfo.Arguments = "/" + parameter + " " + String.Format("\"{0}\"", savepath);
                        collectMsinfo32.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        collectMsinfo32.Start();
                        collectMsinfo32.WaitForExit(PROCESS_EXIT_TIMEOUT);
                        if (!collectMsinfo32.HasExited)
                        {
                            Logger.WriteError(String.Format("{0}: MSInfo32Collector:: Process did not exit on time, was killed forcefully", this.ToString()));
                            collectMsinfo32.Kill();
                        }
                        Logger.WriteInfo(String.Format("{0}: Collected MSInfo32 to {1}. Process exit code {2}", this.ToString(), savepath, collectMsinfo32.ExitCode));
                    }
                }
                // Existence of the file is the only success test; the exit code is only logged.
                if (!File.Exists(savepath))
                {
                    Logger.WriteError(String.Format("{0}: MSInfo32.nfo could not be created", this.ToString()));
                }
            }
            catch (Exception e)
            {
                // Any failure, including a failed Process.Start, is logged and swallowed.
                Logger.WriteError(String.Format("{0}: Error in collecting MsInfo32 information ({1})", this.ToString(), e.ToString()));
            }
        }

        /// <summary>
        /// Retrieves the path to the Msinfo32.exe on this system
        /// WIN98, WIN2000, WINXP
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static bool GetMsinfo32Path(ref string strPath)
        {
            // Cleared first so callers never see a leftover value when the lookup fails.
            strPath = string.Empty;
            object objValue = null;

            //Modern Windows versions (WIN2001 &above?)
            RegistryKey registryKey = Registry.LocalMachine;
            if (registryKey != null)
            {
                // First source: the Path value, used as the full path of the executable.
                registryKey = registryKey.OpenSubKey(@"Software\Microsoft\Shared Tools\MSInfo");
                if (registryKey != null)
                {
                    objValue = registryKey.GetValue("Path");
                    registryKey.Close();
                }

                //Older Windows versions? (WIN95, WIN98, WINNT)
                if (objValue == null)
                {
                    // Fallback source: the MSInfo value is treated as a folder, and MSInfo32.exe
                    // is appended to it.
                    registryKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Shared Tools Location");
                    if (registryKey != null)
                    {
                        objValue = registryKey.GetValue("MSInfo");
                        registryKey.Close();
                        if (objValue != null)
                        {
                            strPath = Path.Combine(objValue.ToString(), @"MSInfo32.exe");
                        }
                    }
                }
                else
                {
                    strPath = objValue.ToString();
                }
                try
                {
                    // With no value found, strPath is empty and FileInfo throws ArgumentException,
                    // so the method clears the path, logs and returns false; a found path to a
                    // file that does not exist returns false without logging.
                    FileInfo mszInfo32 = new FileInfo(strPath);
                    return mszInfo32.Exists;
                }
                catch (ArgumentException)
                {
                    strPath = string.Empty;
                }
            }
            Logger.WriteError("GetMsinfo32Path: Error getting  MsInfo 32 path");
            return false;
        }

    }
}
