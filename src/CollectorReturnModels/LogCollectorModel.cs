using System.Collections.Generic;

namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The files a LogCollector copied into its temp folder.
    /// </summary>
    public class LogCollectorModel : CollectorModel
    {
        public List<string> m_tmpLogfiles;

        public LogCollectorModel(List<string> p_tmpLogfiles)
        {
            m_tmpLogfiles = p_tmpLogfiles;
        }
    }
}
