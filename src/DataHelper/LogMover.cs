using System;
using System.Collections.Generic;
using System.IO;

namespace SupportCollector.DataHelper
{
    /// <summary>
    /// Moves one collected log file from the record of one version to the record of another, on
    /// disk and in the program dictionary. The move is prepared first and done by moveLog, so the
    /// dictionary is not changed while the callers loop over it.
    /// </summary>
    class LogMover
    {
        private Dictionary<string, Dictionary<string, FenneToData>> m_programs;
        private string m_fromProgram;
        private string m_fromVersion;
        private string m_logFile;
        private string m_toProgram;
        private string m_toVersion;
        private string m_destPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogMover" /> class.
        /// </summary>
        /// <param name="programs">The programs with their versions.</param>
        /// <param name="fromProgram">The program whose version holds the log file now.</param>
        /// <param name="fromVersion">The version that holds the log file now.</param>
        /// <param name="logFile">The path of the log file.</param>
        /// <param name="toProgram">The program the log file belongs to.</param>
        /// <param name="toVersion">The version the log file belongs to.</param>
        /// <param name="destPath">The path the log file is moved to.</param>
        public LogMover(ref Dictionary<string, Dictionary<string, FenneToData>> programs, string fromProgram, string fromVersion, string logFile, string toProgram, string toVersion, string destPath)
        {
            this.m_programs = programs;
            this.m_fromProgram = fromProgram;
            this.m_fromVersion = fromVersion;
            this.m_logFile = logFile;
            this.m_toProgram = toProgram;
            this.m_toVersion = toVersion;
            this.m_destPath = destPath;
        }

        public override string ToString()
        {
            return "LogMover";
        }

        /// <summary>
        /// Moves the log file to the destination path and its entry to the logFiles of the target
        /// version, which is created when it is missing. A failure is logged.
        /// </summary>
        public void moveLog()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(m_destPath));
                File.Move(m_logFile, m_destPath);

                m_programs[m_fromProgram][m_fromVersion].logFiles.Remove(m_logFile);

                if (!m_programs[m_toProgram].ContainsKey(m_toVersion))
                {
                    FenneToData data = new FenneToData();
                    data.m_version = m_toVersion;
                    data.m_tempDirectory = Path.Combine(Controller.m_tempPathData, string.Format("{0}_{1}", m_toProgram, m_toVersion));
                    m_programs[m_toProgram].Add(m_toVersion, data);
                }
                m_programs[m_toProgram][m_toVersion].logFiles.Add(m_destPath);

                Logger.WriteInfo(String.Format("{0}: Moved {1} from {2} {3} to {4}", this.ToString(), m_logFile, m_fromProgram, m_fromVersion, m_destPath));
            }
            catch (Exception e)
            {
                Logger.WriteError(String.Format("{0}: Error moving log file {1} to {2} ({3})", this.ToString(), m_logFile, m_destPath, e.ToString()));
            }
        }
    }
}
