using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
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
            Assert.False(NextButton(host).Enabled);
            Assert.Same(summary, host.WizardPages.MovePageNext());
            Assert.Same(end, host.WizardPages.MovePageNext());
            Assert.Equal(WizardPageLocation.End, host.WizardPages.PageLocation);
            Assert.False(host.WizardPages.CanMoveNext);
            Assert.Equal("Finish", NextButton(host).Text);
            Assert.Null(host.WizardPages.MovePageNext());

            Assert.Same(summary, host.WizardPages.MovePagePrevious());
            Assert.Same(collecting, host.WizardPages.MovePagePrevious());
            Assert.Same(welcome, host.WizardPages.MovePagePrevious());
            Assert.Equal(WizardPageLocation.Start, host.WizardPages.PageLocation);
            Assert.Null(host.WizardPages.MovePagePrevious());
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
                File.Delete(controller.m_zipfilePath);
            }
        }
    }
}
