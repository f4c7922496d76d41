/*
 * Appends timestamped, level-tagged lines to a log file inside the temp folder and counts errors
 * and warnings. The static constructor runs on first use of any member: it makes sure the folder
 * exists, zeroes the counters and writes a start header. Every write opens the file in append mode
 * and closes it at once. Write failures are swallowed, so logging never throws to the caller.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using SupportCollector.Language;
using System.Reflection;

namespace SupportCollector
{
    static class Logger
    {
        static string m_tempPathCollectedData;
        /// <summary>
        /// Public, and written directly by Controller.ResetLogCount. WriteError and WriteWarn add
        /// one even when the line could not be written.
        /// </summary>
        public static int m_errorCount;
        public static int m_warningCount;

        static Logger()
        {
            try
            {
                m_tempPathCollectedData = Path.Combine(Path.GetTempPath(), Properties.Resources.TEMPPATH);
                // If a plain file occupies the folder path, it is deleted first, because a
                // directory cannot be created over it. CreateDirectory does nothing for a folder
                // that already exists.
                if (!File.Exists(m_tempPathCollectedData))
                {
                    Directory.CreateDirectory(m_tempPathCollectedData);
                }
                else
                {
                    File.Delete(m_tempPathCollectedData);
                    Directory.CreateDirectory(m_tempPathCollectedData);
                }

                m_errorCount = 0;
                m_warningCount = 0;

                WriteLogStart();
            }
            catch (Exception)
            {
                // A failure here only shows a localized message. Later writes to an unusable path
                // then fail and are silently skipped.
                SingleAssemblyComponentResourceManager resMgr = new SingleAssemblyComponentResourceManager("SupportCollector.Language.lng", Assembly.GetExecutingAssembly());
                MessageBox.Show(resMgr.GetString("logging_error_text"), resMgr.GetString("logging_error_caption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        static void WriteLog(LogLevel p_level, string p_message)
        {
            try
            {
                using (TextWriter tw = new StreamWriter(Path.Combine(m_tempPathCollectedData, Properties.Resources.LOGFILENAME), true))
                {
                    // Each line is the date, two spaces, the time with milliseconds, a dash and a
                    // tab, the level in brackets, then the message.
                    tw.WriteLine(String.Format("{0} -\t[{1}] {2}", DateTime.Now.ToString("yyyy/MM/dd  HH:mm:ss.fff"), p_level.ToString(), p_message));
                }
            }
            catch (Exception)
            {
                // no logging file, maybe we don't have the permissions to write?       
            }
        }

        public static void WriteLogStart()
        {
            try
            {
                using (TextWriter tw = new StreamWriter(Path.Combine(m_tempPathCollectedData, Properties.Resources.LOGFILENAME), true))
                {
                    // Because the file is opened for append and CleanUpData keeps it, each process
                    // start adds a new header below earlier ones.
                    tw.WriteLine("#####################  Log Start  ###################");
                    tw.WriteLine("BelmeBex Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
                }
            }
            catch (Exception)
            {
                // no logging file, maybe we don't have the permissions to write?                      
            }
        }

        public static void WriteLogSummary()
        {
            try
            {
                using (TextWriter tw = new StreamWriter(Path.Combine(m_tempPathCollectedData, Properties.Resources.LOGFILENAME), true))
                {
                    tw.WriteLine("#####################  Log Summary  ###################");
                    tw.WriteLine(String.Format("Errors: {0}", m_errorCount));
                    tw.WriteLine(String.Format("Warnings: {0}", m_warningCount));
                    // WriteLine adds its own newline after these, leaving blank lines before
                    // whatever is written next.
                    tw.WriteLine("\n\n");
                }
            }
            catch (Exception)
            {
                // no logging file, maybe we don't have the permissions to write?       
            }
        }

        public static void WriteInfo(string p_message)
        {
            WriteLog(LogLevel.Info, p_message);
        }

        public static void WriteWarn(string p_message)
        {
            WriteLog(LogLevel.Warn, p_message);
            // The count rises after the write attempt, whether or not the write succeeded.
            m_warningCount++;
        }

        public static void WriteError(string p_message)
        {
            WriteLog(LogLevel.Error, p_message);
            m_errorCount++;
        }
    }
}
