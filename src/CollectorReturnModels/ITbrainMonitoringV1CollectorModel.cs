using System.Collections.Generic;

namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The ITbrain monitoring V1 files copied into the temp folder.
    /// </summary>
    public class ITbrainMonitoringV1CollectorModel : CollectorModel
    {
        public List<string> m_tmpLogfiles;

        public ITbrainMonitoringV1CollectorModel(List<string> p_tmpLogfiles)
        {
            m_tmpLogfiles = p_tmpLogfiles;
        }
    }
}
