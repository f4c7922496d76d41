/*
 * Prepares a temporary folder for one run, collects data into it, writes an HTML summary and packs
 * the folder into a zip next to the executable. A single instance is reached through GetInstance.
 * Its constructor removes any existing temp folder and exits the process if the folder cannot be
 * removed or created. DoCollect must run before CreateZip, which archives whatever files sit in
 * the temp folder at that moment. CreateZip must run before OpenExplorerAtZipfile, which selects
 * the zip path that CreateZip recorded. Logger's static error and warning counters are shared
 * state: DoCollect zeroes them, and the zip step writes them into the log just before the log is
 * archived.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SupportCollector.Language;
using System.Reflection;
using System.IO;
using SupportCollector.Collectors;
using System.IO.Compression;
using System.Threading;

namespace SupportCollector
{
     class Controller
    {
        /// <summary>
        /// Replaced by a fresh object on each DoCollect call and passed by ref to the
        /// CollectionManager that fills it. CreateHtmlFile is then called on it.
        /// </summary>
        private CollectedData m_collData;
        private CollectionManager m_collManager;
        /// <summary>
        /// Static but assigned in the private constructor, so it stays null until GetInstance has
        /// run once. The log file lives in this folder too, because Logger combines the same
        /// TEMPPATH resource with the system temp path.
        /// </summary>
        public static string m_tempPath { get; private set; }
        public static string m_tempPathData { get; private set; }
        /// <summary>
        /// Set by createZip_ZipStorer, so it holds a path only after CreateZip has reached the
        /// archive step.
        /// </summary>
        public string m_zipfilePath { get; private set; }
        public string m_detailsPath { get; private set; }

        static Controller instance;

        private Controller( )
        {
            try {
                m_tempPath = Path.Combine(Path.GetTempPath(), Properties.Resources.TEMPPATH);
                m_tempPathData = Path.Combine(Path.GetTempPath(),Properties.Resources.TEMPPATH_DATA);
                this.m_detailsPath = Path.Combine(m_tempPath, "details.html");

                // An existing folder is removed completely, log file included. Either failure
                // shows a localized message with the path and ends the process with exit code 1.
                if (Directory.Exists(m_tempPath))
                {
                    try
                    {
                        Directory.Delete(m_tempPath, true);
                        Logger.WriteInfo("TempPath for SupportCollector already exists.");
                        Logger.WriteInfo("TempPath for SupportCollector deleted.");
                    }
                    catch (UnauthorizedAccessException ex_un)
                    {
                        SingleAssemblyComponentResourceManager resMgr = new SingleAssemblyComponentResourceManager("SupportCollector.Language.lng", Assembly.GetExecutingAssembly());
                        MessageBox.Show(String.Format(resMgr.GetString("temp_data_delete_error_security") + " ({0})", m_tempPath));
                        Logger.WriteError(String.Format(resMgr.GetString("temp_data_delete_error_security") + " ({0})", ex_un.ToString()));

                        Environment.Exit(1);
                    }
                    catch (Exception ex)
                    {
                        SingleAssemblyComponentResourceManager resMgr = new SingleAssemblyComponentResourceManager("SupportCollector.Language.lng", Assembly.GetExecutingAssembly());
                        MessageBox.Show(String.Format(resMgr.GetString("temp_data_delete_error") + " ({0})", m_tempPath));
                        Logger.WriteError(String.Format(resMgr.GetString("temp_data_delete_error") + " ({0})", ex.ToString()));

                        Environment.Exit(1);
                    }
                }
                // CreateDirectory also creates any missing parent folders and does nothing if the
                // folder already exists.
                Directory.CreateDirectory(m_tempPathData);
                Logger.WriteInfo("TempPath for SupportCollector was created");
            }
            catch (UnauthorizedAccessException e)
            {
                SingleAssemblyComponentResourceManager resMgr = new SingleAssemblyComponentResourceManager("SupportCollector.Language.lng", Assembly.GetExecutingAssembly());
                MessageBox.Show(String.Format(resMgr.GetString("temp_directory_create_error_security") + " ({0})",m_tempPath));
                Logger.WriteError(String.Format("{0} : Error creating Controller ({1})", this.ToString(), e.ToString()));

                Environment.Exit(1);
            }
            catch (Exception e)
            {
                SingleAssemblyComponentResourceManager resMgr = new SingleAssemblyComponentResourceManager("SupportCollector.Language.lng", Assembly.GetExecutingAssembly());
                MessageBox.Show(String.Format(resMgr.GetString("temp_directory_create_error") + " ({0})", m_tempPath));
                Logger.WriteError(String.Format("{0} : Error creating Controller ({1})", this.ToString(), e.ToString()));

                Environment.Exit(1);
            }        
		}

        /// <summary>
        /// Creates the instance on the first call only; every later call returns the same object.
        /// As a result the temp folder is wiped once per process, not once per collection.
        /// </summary>
        public static Controller GetInstance( )
        {
            if ( instance == null )
            {
                instance = new Controller();
            }

            return instance;
        }

        public void DoCollect(object sender, String additionalTvVersionName, ActiveCollectors activeCollectors)
        {
            // Clears the files and subfolders left by an earlier collection but keeps the log
            // file. The counters are then zeroed so the summary written into the zip counts only
            // this run.
            CleanUpData(m_tempPath);
            ResetLogCount();
            m_collData = new CollectedData();
            m_collManager = new CollectionManager(ref m_collData, additionalTvVersionName);

            // Collection and summary are guarded separately. A failed collection is only logged,
            // and the HTML summary is still built from whatever m_collData holds.
            try
            {
                m_collManager.Collect(sender, activeCollectors);
                Logger.WriteInfo(String.Format("{0}: Data was collected successfully", this.ToString()));
            }
            catch (Exception ex)
            {
                Logger.WriteError(String.Format("{0}: Exception while collecting ({1})", this.ToString(), ex.ToString()));
            }

            try
            {
                m_collData.CreateHtmlFile();
                Logger.WriteInfo(String.Format("{0}: HTML summary was successfully created", this.ToString()));
            }
            catch (Exception ex)
            {
                Logger.WriteError(String.Format("{0}: Exception while creating summary ({1})", this.ToString(), ex.ToString()));
            }
        }

        public void CreateZip(  string p_ticketNr = "")
        {
            try
            {
                Microsoft.Win32.RegistryKey key;
                int cid;
                string idPrefix;
                string zipFilename;
                // The archive is named from the ClientID registry value; for example, ClientID
                // 4711 gives TV_SC_4711_WIN.zip. p_ticketNr only shapes the fallback name, which
                // is used when neither key yields a value.
                try
                {
                    // The 32-bit view under Wow6432Node is tried first. A missing key or ClientID
                    // value throws a NullReferenceException and sends control to the native path.
                    try
                    {
                        key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\FenneTo");
                        cid = (int)key.GetValue("ClientID");
                        key.Close();
                    }
                    catch
                    {
                        key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\FenneTo");
                        cid = (int)key.GetValue("ClientID");
                        key.Close();
                    }

                    idPrefix = "TV_SC_" + cid.ToString() + "_WIN";
                    zipFilename = string.Format("{0}.zip", idPrefix);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                    // The fallback uses the ZIPFILENAME resource. When p_ticketNr is not empty,
                    // _TicketID and that value are appended.
                    if (p_ticketNr == "")
                    {
                        zipFilename = string.Format("{0}.zip", Properties.Resources.ZIPFILENAME);
                    }
                    else
                    {
                        zipFilename = string.Format("{0}_TicketID{1}.zip", Properties.Resources.ZIPFILENAME, p_ticketNr);
                    }
                }
                // The zip is written to the executable's folder, outside the temp folder, so
                // deleteTempFiles does not remove it when the wizard closes.
                createZip_ZipStorer(Application.StartupPath, zipFilename);
            }
            catch (Exception ex)
            {
                // Any failure while naming or writing the archive shows a localized error, logs
                // the exception and asks the application to exit.
                SingleAssemblyComponentResourceManager resMgr = new SingleAssemblyComponentResourceManager("SupportCollector.Language.lng", Assembly.GetExecutingAssembly());
                MessageBox.Show(String.Format(resMgr.GetString("zip_create_error") + " ({0})", m_tempPath));
                Logger.WriteError(String.Format("{0}: Exception while creating zip file ({1})", this.ToString(), ex.ToString()));

                Application.Exit();
            }
        }

        private int createZip_ZipStorer(string p_savePath, string p_fileName)
        {
            Logger.WriteInfo(String.Format("create Zip-File: {0}", Path.Combine(p_savePath, p_fileName)));

            // Files are listed before the archive is created. The name check below still skips any
            // listed path that contains the zip name, compared case-insensitively.
            string[] allFiles = Directory.GetFiles(m_tempPath, "*", SearchOption.AllDirectories);
            m_zipfilePath = Path.Combine(p_savePath, p_fileName);

            // Create Zip archive
            ZipStorer zip = ZipStorer.Create(Path.Combine(p_savePath, p_fileName), "");

            // The summary is appended before files are added, so the archived log ends with this
            // run's error and warning counts.
            Logger.WriteLogSummary();

            try
            {
                // Add all collected files to the archive
                foreach (string file in allFiles)
                {
                    if (!file.ToLower().Contains(p_fileName.ToLower()))
                    {
                        // Entry names are the paths with the temp folder prefix cut out. For
                        // example, temp folder C:\T\SC and file C:\T\SC\sub\a.txt give the entry
                        // \sub\a.txt.
                        zip.AddFile(ZipStorer.Compression.Deflate, file, file.Replace(m_tempPath, ""), "");
                        Thread.Sleep(10); // Without this line there are random issues with corrupt zip-archives!
                    }
                }
            }
            finally
            {
                // Closing in finally releases the archive file even when adding an entry throws.
                // That exception then reaches CreateZip's handler.
                zip.Close();
            }

            return 1;
        }

        public void OpenHtmlSummary()
        {
            try
            {
                // Starting a document path opens it in the program associated with its type. A
                // Win32Exception, such as when no handler can open the file, also gets a message
                // for the user; other failures are only logged.
                System.Diagnostics.Process.Start(System.IO.Path.Combine(m_tempPath, Properties.Resources.HTMLFILENAME));
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Logger.WriteError(String.Format("{0} : Error opening summary HTML ({1})", this.ToString(), ex.ToString()));
                MessageBox.Show("Error displaying HTML file. Please make sure you have the neccessary permissions to display HTML files.");
            }
            catch (Exception ex)
            {
                Logger.WriteError(String.Format("{0} : Error opening summary HTML ({1})", this.ToString(), ex.ToString()));
            }
        }

        public void OpenExplorerAtZipfile()
        {
            try
            {
                // The /e,/select, arguments open an Explorer window with the zip highlighted. This
                // depends on m_zipfilePath having been set by CreateZip.
                System.Diagnostics.Process.Start("explorer.exe", "/e,/select," + m_zipfilePath);
            }
            catch (Exception ex)
            {
                Logger.WriteError(String.Format("{0} : Error opening explorer ({1})", this.ToString(), ex.ToString()));
            }      
        }


        public void showDetailsHtml()
        {
            try
            {
                // Opens details.html from the temp folder with its associated program. Any
                // failure, including a missing file, is only logged.
                System.Diagnostics.Process.Start(this.m_detailsPath);
            }
            catch (Exception ex)
            {
                Logger.WriteError(String.Format("{0} : Error opening details HTML ({1})", this.ToString(), ex.ToString()));
            }
        }

        public void deleteTempFiles()
        {
            try
            {
                Logger.WriteInfo(String.Format("{0}: trying to delete tempdata", this.ToString()));
                // Removes the whole temp folder, log file included. WizardHost calls this on every
                // close, and any failure is ignored.
                Directory.Delete(m_tempPath, true);
            }
            catch (Exception)
            {
                // not critical, so just continue
            }
        }

        /// <summary>
        /// Empties the folder recursively but keeps any file named BelmeBex.log, at every level. A
        /// subfolder that still holds that file makes dir.Delete throw, because only empty folders
        /// can be deleted.
        /// </summary>
        private void CleanUpData(string p_cleanupPath)
        {
            // The path must exist: GetFiles on a missing folder throws, and DoCollect does not
            // catch that exception.
            DirectoryInfo di = new DirectoryInfo(p_cleanupPath);

            foreach (FileInfo file in di.GetFiles())
            {
                if ( ! file.Name.Equals(Properties.Resources.LOGFILENAME) )
                {
                    if ( file.Name.Equals("Autoruns.arn") ) // kill any opened autoruns process before deleting the temporary arn file
                    {
                        // Every process named Autoruns is killed and waited for before the delete,
                        // so the process has ended by the time file.Delete runs.
                        var runningProcesses = System.Diagnostics.Process.GetProcessesByName("Autoruns");
                        foreach (var process in runningProcesses)
                        {
                            process.Kill();
                            process.WaitForExit();
                        }
                    }
                    file.Delete();
                }
            }
            foreach (DirectoryInfo dir in di.GetDirectories())
            {
                CleanUpData(dir.FullName);
                dir.Delete();
            }
        }

        private void ResetLogCount()
        {
            // Writes Logger's public counters directly. Anything logged before this call is
            // therefore left out of the summary counts.
            Logger.m_errorCount = 0;
            Logger.m_warningCount = 0;
        }
   }
}
