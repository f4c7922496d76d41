using SupportCollector.Collectors;
using SupportCollector.CollectorReturnModels;
using SupportCollector.ToHtml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace SupportCollector
{
    /// <summary>
    /// Holds the on/off state of each collector, keyed by its resource key.
    /// </summary>
    public class ActiveCollectors
    {
        private Dictionary<string, bool> activeCollectors = new Dictionary<string, bool>();

        /// <summary>
        /// Constructor
        /// </summary>
        public ActiveCollectors() { }

        /// <summary>
        /// Add a key and a value, the key is a resource key for the collectors, the value is
        /// a bool which specifies if this collector is active or not
        /// </summary>
        /// <param name="key"> String: resource key </param>
        /// <param name="value"> Bool: activated = true, not activated = false </param>
        public void Add(string key, bool value)
        {
            // The indexer overwrites an existing key, so adding the same key twice keeps the last
            // value instead of throwing.
            activeCollectors[key] = value;
        }

        /// <summary>
        /// Returns if a collector is active or not,
        /// returns true if there is no value for the key
        /// </summary>
        /// <param name="key"> String, collector resource key </param>
        /// <returns> true = the collector is active; false = the collector is not active </returns>
        internal bool Get(string key)
        {
            // A key that was never added counts as active, so a collector whose checkbox key is
            // missing or misspelled still runs.
            return activeCollectors.ContainsKey(key) ? activeCollectors[key] : true;
        }
    }

    /// <summary>
    /// Accumulates the models from each collector in run order and renders them into the HTML
    /// report.
    /// </summary>
    class CollectedData
    {
        private List<CollectorModel> m_collectedData = new List<CollectorModel>();

        /// <summary>
        /// add a CollectorModel to the list of collected models
        /// </summary>
        /// <param name="p_collModel">CollectorModel</param>
        public void AddCollectedData(CollectorModel p_collModel)
        {
            m_collectedData.Add(p_collModel);
        }

        /// <summary>
        /// Creates the SupportCollector.html file
        /// with all the collected information
        /// </summary>
        public void CreateHtmlFile()
        {
            //extract the image file from the resource
            ExtractEmbeddedResource();

            //create the raw html file
            HtmlPage htmlPage = new HtmlPage(m_collectedData);
            // The logo is saved before the page is written, so both are in the temp folder once
            // the report file exists.
            string s = htmlPage.TransformText();
            //... and write the html file
            File.WriteAllText(Path.Combine(Controller.m_tempPath, Properties.Resources.HTMLFILENAME), s);
        }

        /// <summary>
        /// writes the logo file from the resources
        /// to the system
        /// </summary>
        private static void ExtractEmbeddedResource()
        {
            // Saved through a stream, so the path is opened by the framework rather than by GDI+.
            using (System.Drawing.Bitmap bitmap = Properties.Resources.SupCol_HTML)
            using (FileStream logo = File.Create(Path.Combine(Controller.m_tempPath, "SupportCollector_Logo.png")))
            {
                bitmap.Save(logo, System.Drawing.Imaging.ImageFormat.Png);
            }
        }
    }

    /// <summary>
    /// Builds the selected collectors and runs them on the background worker, feeding each result
    /// into the shared CollectedData.
    /// </summary>
    class CollectionManager
    {
        private List<Collectors.Collector> m_collectors = new List<Collectors.Collector>();
        private CollectedData m_collData;
        private const string autoRunS = "autoruns.exe";
        private const string winMTR = "WinMTR.exe";
        private const string sysInternalsZIP = "SysInternalsSuite.zip";
        private string m_additionalTvVersionName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_collData"> CollectedData </param>
        public CollectionManager(ref CollectedData p_collData, string additionalTvVersionName)
        {
            m_additionalTvVersionName = additionalTvVersionName;
            // Only the reference is kept, so collected models land in the caller's CollectedData
            // object.
            m_collData = p_collData;
        }

        /// <summary>
        /// Fills the list with the usable collector-classes
        /// </summary>
        private void CreateCollectors(ActiveCollectors activeCollectors)
        {
            //collectors that are selected in the UI
            if (activeCollectors.Get("chk_fenneto"))
            {
                // IsWinMTRAvailable is checked again for each collector that takes it, so all of
                // them see the file state at creation time.
                m_collectors.Add(new FenneToCollector(IsWinMTRAvailable(), m_additionalTvVersionName, Controller.m_tempPathData));
            }
            if (activeCollectors.Get("chk_blizz"))
            {
                // Unlike FenneToCollector, this one gets null instead of the additional version
                // name.
                m_collectors.Add(new BlizzCollector(IsWinMTRAvailable(), null, Controller.m_tempPathData));
            }
            if (activeCollectors.Get("chk_itMonitoring"))
            {
                // One checkbox enables both the V1 and the V2 monitoring collectors.
                m_collectors.Add(new ITbrainMonitoringV1Collector());
                m_collectors.Add(new ITbrainMonitoringV2Collector());
            }
            if (activeCollectors.Get("chk_itBackup"))
            {
                m_collectors.Add(new ITbrainBackupCollector());
            }
            if (activeCollectors.Get("chk_itAntiMalware"))
            {
                m_collectors.Add(new ITbrainAntiMalwareCollector());
            }
            if (activeCollectors.Get("chk_msInfo"))
            {
                m_collectors.Add(new MsInfo32Collector(Controller.m_tempPathData));
            }
            if (activeCollectors.Get("chk_sys"))
            {
                m_collectors.Add(new SystemInformationCollector(Controller.m_tempPathData));
            }
            if (activeCollectors.Get("chk_net"))
            {
                m_collectors.Add(new NetworkCollector(IsWinMTRAvailable(), Controller.m_tempPathData));
            }
            if (activeCollectors.Get("chk_proxy"))
            {
                m_collectors.Add(new ProxyInformationCollector(Controller.m_tempPathData));
            }
            if (activeCollectors.Get("chk_software"))
            {
                m_collectors.Add(new SoftwareCollector(Controller.m_tempPathData));
            }
            // Even when selected, this collector is skipped silently unless autoruns.exe or
            // SysInternalsSuite.zip sits in the application base directory.
            if (activeCollectors.Get("chk_sysInternal") && IsAutorunsAvailable())
            {
                m_collectors.Add(new SysInternalsAutoRunCollector(Controller.m_tempPathData));
            }
        }

        /// <summary>
        /// Creates the list of collectors,
        /// executes all collectors StartCollecting() method
        /// and collects all data
        /// </summary>
        /// <param name="sender"> BackgroundWorker </param>
        public void Collect(Object sender, ActiveCollectors activeCollectors)
        {
            // Report the name of each collector to the BackgroundWorker.
            BackgroundWorker worker = (BackgroundWorker)sender;

            // Collectors are appended to m_collectors, so calling Collect twice on one manager
            // would run the first set again; use one manager per run.
            CreateCollectors(activeCollectors);

            foreach (Collector item in m_collectors)
            {
                // The percentage is always 0; the UI gets only the resource string name as
                // UserState. The worker must have WorkerReportsProgress set, or ReportProgress
                // throws.
                worker.ReportProgress(0, item.getResourceStringName());

                // Collectors run one after another in the order CreateCollectors added them. An
                // exception here stops the remaining collectors and adds nothing for this one.
                item.StartCollecting();

                m_collData.AddCollectedData(item.GetCollectedData());
            }
        }

        /// <summary>
        /// check if the autoruns are accessible,
        /// or the SysInternals zip file is accessible
        /// </summary>
        /// <returns>True if autoruns.exe or SysInternalsSuite.zip found </returns>
        private bool IsAutorunsAvailable()
        {
            return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, autoRunS)) || File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sysInternalsZIP));
        }

        /// <summary>
        /// check if the WinMTR.exe is accessible
        /// </summary>
        /// <returns> True if WinMTR.exe found  </returns>
        private bool IsWinMTRAvailable()
        {
            return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, winMTR));
        }
    }
}
