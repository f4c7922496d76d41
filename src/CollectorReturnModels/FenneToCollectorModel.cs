using System.Collections.Generic;
using SupportCollector.DataHelper;

namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The programs and versions found (program name, then version key), the AppData logs, the
    /// API test results and the Outlook add-ins, which may be null.
    /// </summary>
    public class FenneToCollectorModel : CollectorModel
    {
        public Dictionary<string, Dictionary<string, FenneToData>> m_tvPrograms;
        public List<string> m_appDataLogs;
        public List<KeyValuePair<string, string>> m_apiResults;
        public OutlookAddInCollectorModel m_outlookAddInCollectorModel;

        public FenneToCollectorModel(Dictionary<string, Dictionary<string, FenneToData>> p_tvPrograms, List<string> p_appDataLogs,
            List<KeyValuePair<string, string>> p_apiResults, OutlookAddInCollectorModel p_outlookAddInCollectorModel)
        {
            m_tvPrograms = p_tvPrograms;
            m_appDataLogs = p_appDataLogs;
            m_apiResults = p_apiResults;
            m_outlookAddInCollectorModel = p_outlookAddInCollectorModel;
        }
    }
}
