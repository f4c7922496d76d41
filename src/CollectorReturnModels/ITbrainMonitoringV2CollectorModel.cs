using System.Collections.Generic;
using SupportCollector.DataHelper;

namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The ITbrain monitoring V2 programs with their log, install log and reg files.
    /// </summary>
    public class ITbrainMonitoringV2CollectorModel : CollectorModel
    {
        public Dictionary<string, FenneToData> m_itBrainPrograms;

        public ITbrainMonitoringV2CollectorModel(Dictionary<string, FenneToData> p_itBrainPrograms)
        {
            m_itBrainPrograms = p_itBrainPrograms;
        }
    }
}
