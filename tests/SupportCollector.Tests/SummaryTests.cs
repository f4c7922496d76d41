/*
 * Checks the HTML summary built from collector models. One test feeds a CollectedData with
 * FenneTo, ITbrain Backup, network and software models, lets CreateHtmlFile write the page and
 * logo into Controller.m_tempPath, and reads them back. The other tests render HtmlPage over a
 * list of models and search the text. IndexIn supplies positions, so the tests can assert the
 * order of sections and rows.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SupportCollector;
using SupportCollector.CollectorReturnModels;
using SupportCollector.DataHelper;
using SupportCollector.ToHtml;
using Xunit;

namespace SupportCollector.Tests
{
    /// <summary>
    /// Each test calls Controller.GetInstance before using the controller's temp paths.
    /// </summary>
    public class SummaryTests
    {
        /// <summary>
        /// Position of p_text in p_html. It fails with a missing: message instead of returning -1,
        /// so an order comparison never passes on absent text.
        /// </summary>
        private static int IndexIn(string p_html, string p_text)
        {
            int index = p_html.IndexOf(p_text);
            Assert.True(index >= 0, "missing: " + p_text);
            return index;
        }

        [Fact]
        public void CreateHtmlFileWritesThePageAndLogoWithEachCollectorsData()
        {
            Controller.GetInstance();
            // A data file whose name has a space, used to check how links are encoded.
            string log = Path.Combine(Controller.m_tempPathData, "Fenne To.log");
            // The page and logo are written next to the data folder and deleted in finally.
            string page = Path.Combine(Controller.m_tempPath, "SupportCollector.html");
            string logo = Path.Combine(Controller.m_tempPath, "SupportCollector_Logo.png");
            File.WriteAllText(log, "log");
            try
            {
                FenneToData version = new FenneToData();
                version.importantData.Add("ClientID", "12345");
                // Holds &, < and >, which are expected escaped as &amp;, &lt; and &gt; in the
                // cell.
                version.importantData.Add("InstallationDirectory", @"C:\Program Files\Fenne & <To>");
                version.importantData.Add("Large Dumpfile (MEMORY.DMP)", @"C:\Windows\MEMORY.DMP (42 Bytes)");
                version.logFiles.Add(log);
                // One FenneTo add-in and one other. Only the first row is marked, an empty
                // description shows as -, and with a single FenneTo add-in no warning appears.
                Dictionary<string, AddIn> addIns = new Dictionary<string, AddIn>
                {
                    { "FenneTo.Addin", new AddIn { Name = "FenneTo.Addin", FriendlyName = "FenneTo Meeting", Description = "", Status = "Load at startup", IsFenneTo = true } },
                    { "Other.Addin", new AddIn { Name = "Other.Addin", FriendlyName = "Other", Description = "", Status = "Unknown" } },
                };
                CollectedData data = new CollectedData();
                // One program, Fenneto, with a version keyed 15, which the page heads as Fenneto
                // 15.
                data.AddCollectedData(new FenneToCollectorModel(
                    new Dictionary<string, Dictionary<string, FenneToData>> { { "Fenneto", new Dictionary<string, FenneToData> { { "15", version } } } },
                    null, new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("API", "OK") },
                    new OutlookAddInCollectorModel(addIns)));
                // A backup model with null data renders as not installed.
                data.AddCollectedData(new ITbrainBackupCollectorModel(null));
                // One adapter whose IPv4 and IPv6 addresses share one list; the page splits them
                // into separate columns. ECN is left null and shows as unknown.
                data.AddCollectedData(new NetworkCollectorModel(null, null, null,
                    new List<NetworkAdapterData> { new NetworkAdapterData("eth0", "00-11-22-33-44-55", new[] { "192.168.1.2", "fe80::1" }, new[] { "255.255.255.0" }, new[] { "192.168.1.1" }) },
                    null, null, null, null));
                data.AddCollectedData(new SoftwareCollectorModel(new List<SoftwareData> { new SoftwareData { m_programname = "Editor", m_version = "1.0" } }, new List<SoftwareData>()));

                data.CreateHtmlFile();

                // The logo's first four bytes are the PNG signature.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(logo).Take(4));
                string html = File.ReadAllText(page);
                // The logo comes first, then the sections in the order the models were added.
                Assert.True(IndexIn(html, "<img src=\"SupportCollector_Logo.png\"") < IndexIn(html, "<h2>FenneTo</h2>"));
                Assert.True(IndexIn(html, "<h2>FenneTo</h2>") < IndexIn(html, "<h2>ITbrain Backup</h2>\n<p>not installed</p>"));
                Assert.True(IndexIn(html, "<h2>ITbrain Backup</h2>") < IndexIn(html, "<h2>Network</h2>"));
                Assert.True(IndexIn(html, "<h2>Network</h2>") < IndexIn(html, "<h2>Installed software</h2>"));
                Assert.Contains("<h3>Fenneto 15</h3>", html);
                // Each entry of the important data, in its order, and no other.
                Assert.True(IndexIn(html, "<tr><th>ClientID</th><td>12345</td></tr>")
                    < IndexIn(html, "<tr><th>InstallationDirectory</th><td>C:\\Program Files\\Fenne &amp; &lt;To&gt;</td></tr>"));
                Assert.True(IndexIn(html, "<tr><th>InstallationDirectory</th>") < IndexIn(html, "<tr><th>Large Dumpfile (MEMORY.DMP)</th><td>C:\\Windows\\MEMORY.DMP (42 Bytes)</td></tr>"));
                // There is no Version row, since the important data holds no Version key.
                Assert.DoesNotContain("<tr><th>Version</th>", html);
                // The link is relative to the page, with the space percent-encoded, while the link
                // text keeps the space.
                Assert.Contains("<tr><th>Log files</th><td><a href=\"Data/Fenne%20To.log\">Data/Fenne To.log</a></td></tr>", html);
                // An empty list prints as -.
                Assert.Contains("<tr><th>AppData logs (all)</th><td>-</td></tr>", html);
                Assert.Contains("<tr><th>API</th><td>OK</td></tr>", html);
                Assert.Contains("<tr class=\"mark\"><td>FenneTo.Addin</td><td>FenneTo Meeting</td><td>-</td><td>Load at startup</td></tr>", html);
                Assert.Contains("<tr><td>Other.Addin</td>", html);
                Assert.DoesNotContain("Warning: more than one", html);
                Assert.Contains("<tr><td>eth0</td><td>00-11-22-33-44-55</td><td>192.168.1.2</td><td>fe80::1</td><td>255.255.255.0</td><td>192.168.1.1</td></tr>", html);
                Assert.Contains("<tr><th>ECN state</th><td>unknown</td></tr>", html);
                Assert.Contains("<tr><td>Editor</td><td>1.0</td></tr>", html);
            }
            finally
            {
                File.Delete(log);
                File.Delete(page);
                File.Delete(logo);
            }
        }

        [Fact]
        public void WarningsMarksAndStatesFollowTheModels()
        {
            Controller.GetInstance();
            Services services = new Services();
            // The flag passed with each service decides its row: true marks it and fills the last
            // cell with Warning.
            services.service.Add(new ServiceObj { name = "Dhcp", caption = "DHCP", startUpMode = "Auto", isStarted = "True" }, false);
            services.service.Add(new ServiceObj { name = "Fenneto", caption = "FenneTo", startUpMode = "Disabled", isStarted = "False" }, true);
            // warn is the count printed. Here 1 yields a marked paragraph, while the second
            // Services, left at 0, yields a plain one.
            services.warn = 1;
            OutlookAddInCollectorModel addIns = new OutlookAddInCollectorModel(new Dictionary<string, AddIn>());
            // The more-than-one warning follows m_markFenneTo, even though the add-in dictionary
            // is empty.
            addIns.m_markFenneTo = true;
            List<CollectorModel> models = new List<CollectorModel>
            {
                new BlizzCollectorModel(null, null, null),
                new FenneToCollectorModel(null, null, null, addIns),
                new SystemInformationCollectorModel(new Dictionary<string, string>(), services, null),
                new SystemInformationCollectorModel(new Dictionary<string, string>(), new Services(), null),
                new NetworkCollectorModel(null, null, null, null, null, null, null, true),
                new NetworkCollectorModel(null, null, null, null, null, null, null, false),
            };

            string html = new HtmlPage(models).TransformText();

            // A Blizz model is a FenneTo model too, yet gets its own section and no add-in table.
            Assert.True(IndexIn(html, "<h2>Blizz</h2>") < IndexIn(html, "<h2>FenneTo</h2>"));
            Assert.True(IndexIn(html, "<h2>FenneTo</h2>") < IndexIn(html, "<h3>Outlook add-ins</h3>"));
            Assert.Contains("<p class=\"mark\">Warning: more than one FenneTo Outlook add-in was found.</p>", html);
            Assert.DoesNotContain("more than one Blizz", html);
            Assert.Contains("<p class=\"mark\">Services with warning: 1</p>", html);
            Assert.Contains("<tr><td>Dhcp</td><td>DHCP</td><td>Auto</td><td>True</td><td></td></tr>", html);
            Assert.Contains("<tr class=\"mark\"><td>Fenneto</td><td>FenneTo</td><td>Disabled</td><td>False</td><td>Warning</td></tr>", html);
            Assert.Contains("<p>Services with warning: 0</p>", html);
            // The ECN rows keep the model order: true prints on and false prints off.
            Assert.True(IndexIn(html, "<tr><th>ECN state</th><td>on</td></tr>") < IndexIn(html, "<tr><th>ECN state</th><td>off</td></tr>"));
        }

        [Fact]
        public void AFileTheCollectorDidNotWriteIsShownAsTextNotLinked()
        {
            Controller.GetInstance();
            string missing = Path.Combine(Controller.m_tempPathData, "Missing & Co.nfo");

            // The path never exists, so the page prints it escaped instead of linking it.
            string html = new HtmlPage(new List<CollectorModel> { new MsInfo32CollectorModel(missing) }).TransformText();

            Assert.Contains("<tr><th>MsInfo32 file</th><td>" + missing.Replace("&", "&amp;") + "</td></tr>", html);
            Assert.DoesNotContain("<a href", html);
        }
    }
}
