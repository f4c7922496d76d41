/*
 * Collects add-in registration entries from the registry and turns them into a name-keyed map of
 * AddIn records holding load status, description and friendly name. CollectRegistryData picks the
 * search roots by OS bitness and runs a RegistryCollector over them. generateAddInList then feeds
 * each found key's subkeys to addEntry, which merges entries of the same name and tallies the two
 * marker names. The result is an OutlookAddInCollectorModel whose two flags are set from those
 * tallies; one of them also sets InstallAPI on the collector passed to the constructor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using SupportCollector.CollectorReturnModels;
using SupportCollector.DataHelper;
using Language = SupportCollector.Language;

namespace SupportCollector.Collectors
{
    /// <summary>
    /// Reads Outlook add-in registry keys and builds one AddIn entry per key name, counting those
    /// whose friendly name contains FenneTo or Blizz.
    /// </summary>
    class OutlookAddInCollector : Collector
    {
        /// <summary>
        /// On 64-bit systems the 32-bit registry view under Wow6432Node is searched too, so the
        /// same add-in can be found twice.
        /// </summary>
        private static string[] m_RegistrySearchPathsLocalMachine_x64 = new[]
        {
            @"SOFTWARE",
            @"SOFTWARE\Wow6432Node",
        };

        private static string[] m_RegistrySearchPathsLocalMachine_x86 = new[]
        {
            @"SOFTWARE",
        };

        private static string[] m_RegistrySearchPathsCurrentUser = new[]
        {
            @"SOFTWARE",
        };

        /// <summary>
        /// Subpath searched under each root; the subkeys of each match are the individual add-in
        /// keys.
        /// </summary>
        private static string[] m_searchOutlook = new[]
        {
            @"Microsoft\Office\Outlook\Addins",
        };

        private OutlookAddInCollectorModel m_outlookCollectorModel;

        private Dictionary<string, AddIn> m_addIns;

        private RegistryCollector m_reg;

        /// <summary>
        /// Counted once per FriendlyName value read, not per distinct add-in, so a name found under
        /// two roots counts twice.
        /// </summary>
        private int m_numbFenneToAddIns = 0;

        private int m_numbBlizzAddIns = 0;
        private FenneToCollector m_tvColl;

        /// <summary>
        /// The other collector is kept only so CollectRegistryData can set its InstallAPI flag.
        /// </summary>
        public OutlookAddInCollector(FenneToCollector p_tvColl)
        {
            Logger.WriteInfo(string.Format("########## {0} ##########", ToString()));
            m_tvColl = p_tvColl;

        }

        public override string ToString()
        {
            return "OutlookAddInCollector";
        }

        public override Type GetType()
        {
            return typeof(OutlookAddInCollector);
        }

        public override void StartCollecting()
        {
            Logger.WriteInfo(string.Format("{0}: Start collecting", ToString()));

            CollectRegistryData();

            Logger.WriteInfo(string.Format("{0}: End collecting", ToString()));
        }

        /// <summary>
        /// Null until StartCollecting gets as far as building the model; an exception before that,
        /// such as one in the registry search, leaves it null.
        /// </summary>
        public override CollectorModel GetCollectedData()
        {
            return m_outlookCollectorModel;
        }

        private void CollectRegistryData()
        {
            try
            {
                if (DataHelper.Helper.is64BitOS())
                {
                    Logger.WriteInfo(string.Format("{0}: Search in RegistryPaths for x64 and x86 Architecture", ToString()));
                    m_reg = new RegistryCollector(m_RegistrySearchPathsLocalMachine_x64, m_RegistrySearchPathsCurrentUser, m_searchOutlook);
                }
                else
                {
                    Logger.WriteInfo(string.Format("{0}: Search in RegistryPaths for x86 Architecture", ToString()));
                    m_reg = new RegistryCollector(m_RegistrySearchPathsLocalMachine_x86, m_RegistrySearchPathsCurrentUser, m_searchOutlook);
                }

                m_reg.StartCollecting();
                generateAddInList();

                m_outlookCollectorModel = new OutlookAddInCollectorModel(m_addIns);

                // Both flags require a count above one. With only one matching FriendlyName read,
                // the model stays unmarked and InstallAPI is left untouched.
                if (m_numbFenneToAddIns > 1)
                {
                    m_outlookCollectorModel.m_markFenneTo = true;
                    m_tvColl.InstallAPI = true;
                }

                if (m_numbBlizzAddIns > 1)
                {
                    m_outlookCollectorModel.m_markBlizz = true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(string.Format("{0}: Error in Collecting Outlookdata ({1})",ToString(), ex.ToString()));
            }
        }

        /// <summary>
        /// Walks every key the registry collector returned and hands each key's subkeys to
        /// addEntry. addEntry skips values and keeps only named keys that have children.
        /// </summary>
        private void generateAddInList()
        {
            m_addIns = new Dictionary<string, AddIn>();
            List<IReg> registryData = ((RegistryCollectorModel)m_reg.GetCollectedData()).m_AllTVRegistryData;
            foreach (IReg data in registryData)
            {
                foreach (IReg addInKey in data.m_subKeys)
                {
                    addEntry(addInKey);
                }
            }
        }

        /// <summary>
        /// Entries with the same name from different roots share one AddIn. Values read later
        /// overwrite earlier ones, so a Description from one registry view can replace the other
        /// depending on traversal order.
        /// </summary>
        private void addEntry(IReg entry)
        {
            if (entry == null)
                return;
            if (entry.m_subKeys == null)
                return;
            if (entry.m_name == null)
                return;
            if (!entry.IsRegKey())
                return;


            AddIn addIn;
            if (!m_addIns.TryGetValue(entry.m_name, out addIn))
            {
                addIn = new AddIn();
                addIn.Name = entry.m_name;
                addIn.FriendlyName = "";
                addIn.Description = "";
                addIn.Status = "";
                addIn.IsFenneTo = false;
                addIn.IsBlizz = false;
                m_addIns.Add(addIn.Name, addIn);
            }
            // For every subkey
            foreach (IReg subKey in entry.m_subKeys)
            {

                // Only values (non-key children) are read; nested keys are ignored. Names are
                // compared case-sensitively, so "loadbehavior" would not match.
                if (!subKey.IsRegKey())
                {
                    if (subKey.m_name.Equals("LoadBehavior"))
                    {
                        // Values are compared as strings. 0/1, 2/3 and 8/9 each share one status
                        // text, and any other string becomes "Unknown".
                        switch (subKey.m_value)
                        {
                            case "0":
                                {
                                    addIn.Status = "Do not load automatically";
                                    break;
                                }
                            case "1":
                                {
                                    addIn.Status = "Do not load automatically";
                                    break;
                                }
                            case "2":
                                {
                                    addIn.Status = "Load at startup";
                                    break;
                                }
                            case "3":
                                {
                                    addIn.Status = "Load at startup";
                                    break;
                                }
                            case "8":
                                {
                                    addIn.Status = "Load on demand";
                                    break;
                                }
                            case "9":
                                {
                                    addIn.Status = "Load on demand";
                                    break;
                                }
                            case "10": // 16; the registry collector gives DWORD values in hex
                                {
                                    addIn.Status = "Load first time, then load on demand";
                                    break;
                                }
                            default:
                                {
                                    addIn.Status = "Unknown";
                                    break;
                                }
                        }
                    }
                    else if (subKey.m_name.Equals("Description"))
                    {
                        addIn.Description = subKey.m_value;
                    }
                    else if (subKey.m_name.Equals("FriendlyName"))
                    {
                        addIn.FriendlyName = subKey.m_value;
                        // The two checks are independent and case-sensitive, so one friendly name
                        // can set both flags and raise both counters.
                        if (addIn.FriendlyName.Contains("FenneTo"))
                        {
                            addIn.IsFenneTo = true;
                            m_numbFenneToAddIns++;
                        }
                            
                        if (addIn.FriendlyName.Contains("Blizz"))
                        {
                            addIn.IsBlizz = true;
                            m_numbBlizzAddIns++;
                        }
                    }
                }
            }
        }
    }
}
