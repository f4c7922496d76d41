/*
 * Produces an Autoruns snapshot file for the support bundle by running autoruns.exe from the
 * application's base directory. The constructor creates an "autoruns" subfolder of the temporary
 * path. StartCollecting fixes the output path, extracts autoruns.exe from SysInternalsSuite.zip
 * when the executable is not already next to the application, and then runs it under a time limit.
 * GetCollectedData only reports the output path, so it must follow StartCollecting; before that
 * call the path is null.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SupportCollector.DataHelper;
using SupportCollector.CollectorReturnModels;
using System.Reflection;
using SupportCollector.Language;
using System.IO.Compression;
using System.Diagnostics;

namespace SupportCollector.Collectors
{
    class SysInternalsAutoRunCollector : Collector
    {
        private string m_autorunsName = "Autoruns.arn";
        private string m_autorunsPath;
        SingleAssemblyComponentResourceManager m_resManager;
        private Dictionary<char, List<SysInternalsAutoRunData>> m_autorunData = new Dictionary<char, List<SysInternalsAutoRunData>>();
        private Dictionary<char, string> m_paramToNameMap = new Dictionary<char, string>();

        private const string autoRunS = "autoruns.exe";
        private const string sysInternalsZIP = "SysInternalsSuite.zip";
        /// <summary>
        /// 180000 ms; once this runs out, the process is killed.
        /// </summary>
        private const int PROCESS_EXIT_TIMEOUT = 3 * 60 * 1000; // 3 minutes in ms
        /// <summary>
        /// The zip archive and the extracted executable both live here, so an extracted copy is
        /// reused by later runs for as long as the file stays.
        /// </summary>
        private readonly string internalsDropPath = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string autoRunDumpLocation;

        public SysInternalsAutoRunCollector(string p_tmpFilePath)
        {
            Logger.WriteInfo("########## " + this.ToString() + " ##########");
            m_resManager = new SingleAssemblyComponentResourceManager("SupportCollector.Language.lng", Assembly.GetExecutingAssembly());

            // All dump output goes into this subfolder of the temporary path.
            autoRunDumpLocation = Path.Combine(p_tmpFilePath, "autoruns");
            if (!Directory.Exists(autoRunDumpLocation))
            {
                Directory.CreateDirectory(autoRunDumpLocation);
            }
        }

        public override void StartCollecting()
        {
            // This path must match the one passed to autoruns.exe in EvaluateAutoruns, which
            // builds it from the same two parts.
            m_autorunsPath = Path.Combine(autoRunDumpLocation, m_autorunsName);
            // Extraction happens only when the executable is missing; an existing copy is used as
            // is.
            if (!File.Exists(Path.Combine(internalsDropPath, autoRunS)))
            {
                UnzipSysInternalsSuite();
            }
            EvaluateAutoruns();
        }

        public override CollectorModel GetCollectedData()
        {
            return new SysInternalsAutoRunCollectorModel(m_autorunsPath);
        }

        public override Type GetType()
        {
            return typeof(SysInternalsAutoRunCollectorModel);
        }

        public override string ToString()
        {
            return "SysInternalsAutoRunCollector";
        }

        /// <summary>
        /// Scans the archive's central directory and extracts the first entry whose file name
        /// equals autoruns.exe exactly, case-sensitively, ignoring its folder inside the archive.
        /// If no entry matches, nothing is extracted, the later process start fails, and
        /// EvaluateAutoruns logs that failure.
        /// </summary>
        private void UnzipSysInternalsSuite()
        {
            ZipStorer zip = ZipStorer.Open(Path.Combine(internalsDropPath, sysInternalsZIP), FileAccess.Read);
            List<ZipStorer.ZipFileEntry> dir = zip.ReadCentralDir();
            foreach (ZipStorer.ZipFileEntry e in dir)
            {
                if (Path.GetFileName(e.FilenameInZip).Equals(autoRunS))
                {
                    zip.ExtractFile(e, Path.Combine(internalsDropPath, autoRunS));
                    break;
                }
            }
            zip.Close();
        }

        private void EvaluateAutoruns()
        {
            Logger.WriteInfo(this.ToString() + ": Running autoruns.exe with parameter: ");
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = Path.Combine(internalsDropPath, autoRunS);
                // The output path is quoted so that a folder name containing spaces still forms a
                // single argument.
                p.StartInfo.Arguments = "-accepteula  -a \"" + autoRunDumpLocation + "\\" + m_autorunsName + "\"";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                // Standard output is redirected and drained in the background, so a process
                // writing a lot of output cannot fill the pipe and stall.
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.Start();
                // Starts the asynchronous read that drains the redirected output. No handler is
                // attached, so the lines are discarded.
                p.BeginOutputReadLine();
                p.WaitForExit(PROCESS_EXIT_TIMEOUT);

                // WaitForExit returns after the timeout even if the process is still running, so
                // HasExited decides whether it must be killed.
                if (!p.HasExited)
                {
                    Logger.WriteError(String.Format("{0}: Autouns :: Process did not exit on time, was killed forcefully", this.ToString()));
                    p.Kill();
                }
                Logger.WriteInfo(this.ToString() + ": Autoruns.arn file has been created");
                p.Dispose();
            }
            catch (Exception ex)
            {
                Logger.WriteError(String.Format("{0}: Error while creating Autoruns.exe Arn File: ({1})", this.ToString(), ex.ToString()));
            }
        }

    }
}
