/*
 * Tests the support collector's wizard and its controller with xUnit: page navigation, starting
 * and stopping a collecting run, closing the window, the end page's link, a command-line switch,
 * collector selection and zip packing. Private buttons are reached through reflection by two small
 * helpers. The tests share process-wide state: the controller singleton, its temp folder, PATH and
 * a registry key holding ClientID. For that reason the assembly turns off parallel test runs. One
 * test closes the wizard, which deletes the temp folder, and then rebuilds it so that later tests
 * can still collect and log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SupportCollector;
using SupportCollector.Wizzard;
using SupportCollector.Wizzard.Pages;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SupportCollector.Tests
{
    public class WizardTests
    {
        /// <summary>
        /// Reads the private btn_next field by reflection. If that field is renamed, GetField
        /// returns null and the following GetValue call throws.
        /// </summary>
        private static Button NextButton(WizardHost p_host)
        {
            return (Button)typeof(WizardHost).GetField("btn_next", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p_host);
        }

        [Fact]
        public void NextAndBackWalkThePagesAndNextWaitsForTheCollectingRun()
        {
            WizardHost host = new WizardHost();
            WelcomePage welcome = new WelcomePage();
            CollectingPage collecting = new CollectingPage("null", new ActiveCollectors());
            ShowSummeryPage summary = new ShowSummeryPage();
            EndPage end = new EndPage();
            host.WizardPages.Add(1, welcome);
            host.WizardPages.Add(2, collecting);
            host.WizardPages.Add(3, summary);
            host.WizardPages.Add(4, end);
            host.LoadWizard();

            Assert.Same(welcome, host.WizardPages.CurrentPage);
            Assert.False(host.WizardPages.CanMovePrevious);
            Assert.True(NextButton(host).Enabled);

            Assert.Same(collecting, host.WizardPages.MovePageNext());
            // Entering the collecting page without starting a run leaves Next disabled.
            Assert.False(NextButton(host).Enabled);
            Assert.Same(summary, host.WizardPages.MovePageNext());
            Assert.Same(end, host.WizardPages.MovePageNext());
            Assert.Equal(WizardPageLocation.End, host.WizardPages.PageLocation);
            Assert.False(host.WizardPages.CanMoveNext);
            Assert.Equal("Finish", NextButton(host).Text);
            // At the End location, MovePageNext returns null and the current page stays the end
            // page.
            Assert.Null(host.WizardPages.MovePageNext());

            Assert.Same(summary, host.WizardPages.MovePagePrevious());
            Assert.Same(collecting, host.WizardPages.MovePagePrevious());
            Assert.Same(welcome, host.WizardPages.MovePagePrevious());
            Assert.Equal(WizardPageLocation.Start, host.WizardPages.PageLocation);
            Assert.Null(host.WizardPages.MovePagePrevious());
        }

        /// <summary>
        /// Like NextButton, this looks up a private button on the collecting page by its field
        /// name, for example "btn_start" or "btn_stop".
        /// </summary>
        private static Button PageButton(CollectingPage p_page, string p_name)
        {
            return (Button)typeof(CollectingPage).GetField(p_name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p_page);
        }

        // Pumps the window's messages until p_state holds; fails after a minute.
        private static void WaitUntil(Func<bool> p_state)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!p_state())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromMinutes(1), "the page did not reach the state");
                // DoEvents lets queued window messages, such as the page's updates, run on this
                // thread while it waits. The Sleep keeps the loop from spinning at full speed
                // between checks.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void StopCancelsTheRunWithNextDisabledAndNoZipAndStartCollectsAgain()
        {
            // The only collector is msinfo32.exe, one that tells it has started and then waits for the go file.
            string msinfo = Path.Combine(HostEnvironment.Prepare(), "bin", "msinfo32.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(msinfo));
            // The script writes a ".started" marker beside itself and then polls for a ".go" file.
            // This lets the test press Stop at a moment when the collector is surely still
            // running.
            File.WriteAllText(msinfo, "#!/bin/bash\ntouch \"$0.started\"\nwhile [ ! -f \"$0.go\" ]; do sleep 0.1; done\n");
            Process.Start("chmod", "+x " + msinfo).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Putting the script's folder first on PATH makes it the program found under that
            // name.
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(msinfo) + Path.PathSeparator + path);
            ActiveCollectors active = new ActiveCollectors();
            // Each listed key is set to false so that none of these collectors joins the run.
            foreach (string key in "fenneto blizz itMonitoring itBackup itAntiMalware sys net proxy software".Split(' '))
            {
                active.Add("chk_" + key, false);
            }
            Controller controller = Controller.GetInstance();
            string zip = Path.Combine(Application.StartupPath, "TV_SC_12345_WIN.zip");
            // Any zip left from an earlier run is removed, so the later File.Exists checks only
            // see a zip made by this test.
            File.Delete(zip);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\FenneTo"))
            {
                // ClientID 12345 yields the name TV_SC_12345_WIN.zip built above.
                key.SetValue("ClientID", 12345, RegistryValueKind.DWord);
            }
            WizardHost host = new WizardHost();
            CollectingPage page = new CollectingPage("null", active);
            host.WizardPages.Add(1, page);
            host.WizardPages.Add(2, new EndPage());
            host.LoadWizard();
            host.Show();
            try
            {
                PageButton(page, "btn_start").PerformClick();
                WaitUntil(() => File.Exists(msinfo + ".started"));
                // Stop is pressed before the go file exists, so the run is cancelled while the
                // collector still waits. Writing the go file afterwards lets the collector exit
                // and the run end.
                PageButton(page, "btn_stop").PerformClick();
                File.WriteAllText(msinfo + ".go", "");
                WaitUntil(() => !page.isBusy);

                // listBox1 is static, so it is read through the type. Its last item is the run's
                // final message.
                Assert.Equal("Collecting was cancelled.", CollectingPage.listBox1.Items[CollectingPage.listBox1.Items.Count - 1]);
                Assert.False(NextButton(host).Enabled);
                Assert.False(File.Exists(zip));

                // The go file is still in place, so the script exits at once and this run can
                // finish.
                PageButton(page, "btn_start").PerformClick();
                WaitUntil(() => !page.isBusy);

                Assert.Equal("Collecting finished.", CollectingPage.listBox1.Items[CollectingPage.listBox1.Items.Count - 1]);
                Assert.True(NextButton(host).Enabled);
                Assert.Equal(zip, controller.m_zipfilePath);
                Assert.True(File.Exists(zip));
            }
            finally
            {
                // Cleanup runs even when an assertion fails. It restores PATH, removes the
                // registry key and deletes the zip.
                host.Hide();
                Environment.SetEnvironmentVariable("PATH", path);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\FenneTo");
                File.Delete(zip);
            }
        }

        [Fact]
        public void ClosingTheWindowDeletesTheTempFolder()
        {
            Controller.GetInstance();
            WizardHost host = new WizardHost();
            host.WizardPages.Add(1, new WelcomePage());
            host.LoadWizard();
            host.Show();
            Assert.True(Directory.Exists(Controller.m_tempPath));

            host.Close();

            try
            {
                Assert.False(Directory.Exists(Controller.m_tempPath));
            }
            finally
            {
                // The other tests collect into the temp folder and read its log.
                Directory.CreateDirectory(Controller.m_tempPathData);
                Logger.WriteLogStart();
            }
        }

        [Fact]
        public void EndPageLinksTheSupportAddress()
        {
            EndPage end = new EndPage();
            LinkLabel label = end.Controls.OfType<LinkLabel>().Single();

            Assert.Equal("https://vendor.example/support/", label.Links[0].LinkData);
            Assert.Equal(label.Text.IndexOf("https"), label.Links[0].Start);
        }

        [Fact]
        public void TheOemSwitchIsTakenAfterAnotherSwitch()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "SupportCollector.exe --selectCollectors --fenneToOEM ACME")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Its own temp folder, since the program deletes the one of the other tests.
            start.EnvironmentVariables["TMPDIR"] = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SupportCollectorOemSwitch")).FullName;
            using (Process program = Process.Start(start))
            {
                string line = null;
                // ReadLine runs on its own thread so that Join can limit the wait to 30 seconds. A
                // direct ReadLine would block for as long as the program printed nothing.
                Thread reader = new Thread(() => line = program.StandardOutput.ReadLine());
                reader.Start();
                bool printed = reader.Join(TimeSpan.FromSeconds(30));
                // The program is killed whether or not it printed, so it is never left running.
                program.Kill();

                Assert.True(printed, "the wrong-command message showed instead");
                Assert.Equal("Checking for Additional TV-OEM Version named: ACME", line);
            }
        }

        [Fact]
        public void ACollectorClearedOnTheSelectionPageStaysOutOfTheRun()
        {
            Controller.GetInstance();
            ActiveCollectors active = new ActiveCollectors();
            SelectCollectorsPage page = new SelectCollectorsPage(active);
            List<CheckBox> boxes = page.Controls.OfType<CheckBox>().ToList();
            Assert.Equal(11, boxes.Count);
            Assert.All(boxes, box => Assert.True(box.Checked));
            foreach (CheckBox box in boxes)
            {
                box.Checked = box.Name == "chk_software";
            }
            page.Save();

            List<string> started = new List<string>();
            // WorkerReportsProgress must be true, or ReportProgress throws
            // InvalidOperationException and no names would be recorded.
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.ProgressChanged += (sender, e) => started.Add((string)e.UserState);
            CollectedData data = new CollectedData();
            new CollectionManager(ref data, "null").Collect(worker, active);

            Assert.Equal(new[] { "SoftwareCollector_Info" }, started);
        }

        [Fact]
        public void CreateZipNamesTheZipAfterTheClientIdAndPacksTheTempFolder()
        {
            Controller controller = Controller.GetInstance();
            File.WriteAllText(Path.Combine(Controller.m_tempPathData, "collected.txt"), "data");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\FenneTo"))
            {
                key.SetValue("ClientID", 12345, RegistryValueKind.DWord);
            }
            try
            {
                controller.CreateZip();

                Assert.Equal("TV_SC_12345_WIN.zip", Path.GetFileName(controller.m_zipfilePath));
                using (ZipArchive zip = ZipFile.OpenRead(controller.m_zipfilePath))
                {
                    Assert.Contains("Data/collected.txt", zip.Entries.Select(entry => entry.FullName));
                    using (StreamReader log = new StreamReader(zip.GetEntry("BelmeBex.log").Open()))
                    {
                        Assert.Contains("Log Summary", log.ReadToEnd());
                    }
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\FenneTo");
                // The zip path comes from CreateZip, so it is deleted only after the try block has
                // run.
                File.Delete(controller.m_zipfilePath);
            }
        }
    }
}
