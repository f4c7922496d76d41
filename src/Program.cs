/*
 * Parses command-line switches, makes sure only one copy runs, then builds and shows the wizard
 * that drives the collection. Switches set an extra version name, which is passed to the
 * collecting page, and decide whether a page for choosing collectors is inserted. One
 * ActiveCollectors object is created and handed to both the selection page and the collecting
 * page. Main returns 0 on every path, including bad arguments and a second running copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using SupportCollector.Wizzard;
using SupportCollector.Wizzard.Pages;
using System.Resources;
using System.Reflection;
using SupportCollector.Language;

namespace SupportCollector
{
    static class Program
    {
        public static Mutex programMutex;
        // parameter
        private static string additionalTvVersionName = "null";
        private static bool selectCollectors = false;

        [STAThread]
        static int Main(string[] args)
        {


            // save cmd parameter and check them
            ActiveCollectors activeCollectors = new ActiveCollectors();
            Dictionary<string, string> command = new Dictionary<string, string>();
            if (args.Length > 0)
            {
                string lastKey = null;
                for (int i = 0; i < args.Length; i++)
                {
                    // An argument containing "--" becomes an upper-cased key. A following plain
                    // argument becomes its value, and a later value or a repeated key replaces an
                    // earlier one.
                    if (args[i].Contains("--"))
                    {
                        command[args[i].ToUpper()] = "";
                        lastKey = args[i].ToUpper();
                    }
                    else
                    {
                        if (lastKey != null)
                            command[lastKey] = args[i];
                        else
                        {
                            // A plain argument before any switch only shows the error message;
                            // parsing continues and the program still runs.
                            wrongCommand();
                        }
                    }
                }

                foreach (KeyValuePair<string, string> entry in command)
                {
                    // Keys were upper-cased, so switch case does not matter. Any other key, such
                    // as an argument like a--b, shows the error and ends Main before the mutex is
                    // taken.
                    switch (entry.Key)
                    {
                        case ("--FENNETOOEM"):
                            // "--FENNETOOEM" is 12 characters long.
                            if (entry.Key.Length == 12)
                            {
                                // The value is the last plain argument that followed the switch,
                                // or an empty string if none did.
                                additionalTvVersionName = entry.Value;
                                Console.WriteLine("Checking for Additional TV-OEM Version named: " + additionalTvVersionName);
                            }
                            else
                            {
                                additionalTvVersionName = "";
                                wrongCommand();
                                return 0;
                            }
                            break;
                        case ("--SELECTCOLLECTORS"):
                                selectCollectors = true;
                            break;
                        default:
                            wrongCommand();
                            additionalTvVersionName = "";
                            return 0;
                    }

                }
            }

            bool createdNew;
            // The static field keeps the mutex referenced for the whole run. If another process
            // already owns "BelmeBex", this instance exits.
            programMutex = new Mutex(true, "BelmeBex", out createdNew);
            if (!createdNew)
            {
                SingleAssemblyComponentResourceManager resMgr = new SingleAssemblyComponentResourceManager("SupportCollector.Language.lng", Assembly.GetExecutingAssembly());
                MessageBox.Show(resMgr.GetString("already_running_error"));

                return 0;
            }
            try
            {
                // Page keys run from 1 with no gaps. With the selection page the order is 1
                // welcome, 2 select, 3 collecting, 4 summary, 5 end; without it, the end page is
                // 4. The last Add skips the increment because no page follows.
                int pageCounter = 1;

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                WizardHost wizard = new WizardHost();
                wizard.Text = "SupportCollector";

                wizard.WizardPages.Add(pageCounter++, new WelcomePage());
                if (selectCollectors)
                {
                    wizard.WizardPages.Add(pageCounter++, new SelectCollectorsPage(activeCollectors));
                }
                wizard.WizardPages.Add(pageCounter++, new CollectingPage(additionalTvVersionName, activeCollectors));
                wizard.WizardPages.Add(pageCounter++, new ShowSummeryPage());
                wizard.WizardPages.Add(pageCounter, new EndPage());

                // The completion handler ends the application when the wizard finishes. ShowDialog
                // blocks until the form closes.
                wizard.WizardCompleted += new WizardHost.WizardCompletedEventHandler(wizardFinishedCallBack);
                wizard.LoadWizard();
                wizard.ShowDialog();
            }
            catch (Exception ex)
            {
                // If not last resort .NET error message would be shown to user
                Logger.WriteError(String.Format("{0}: Unhandled exception thrown ({1})", "Main", ex.ToString()));
                // Setup or wizard failures are logged, then an exit is requested and Main still
                // returns 0.
                Application.Exit();
            }

            return 0;
        }

        static void wizardFinishedCallBack()
        {
            // just close the program
            Application.Exit();
        }


        /// <summary>
        /// Only shows the localized usage error; each caller decides whether Main stops.
        /// </summary>
        private static void wrongCommand()
        {
            SingleAssemblyComponentResourceManager resMgr = new SingleAssemblyComponentResourceManager("SupportCollector.Language.lng", Assembly.GetExecutingAssembly());
            MessageBox.Show(resMgr.GetString("wrong_command_error"));
        }
    }
}
