using System.Collections.Generic;
using SupportCollector.DataHelper;

namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The OS values by name, the services with their warning flags and the hotfix file path.
    /// </summary>
    public class SystemInformationCollectorModel : CollectorModel
    {
        public Dictionary<string, string> m_OSInformations;
        public Services m_services;
        public string m_hotfixDumpPath;

        public SystemInformationCollectorModel(Dictionary<string, string> p_OSInformations, Services p_services, string p_hotfixDumpPath)
        {
            m_OSInformations = p_OSInformations;
            m_services = p_services;
            m_hotfixDumpPath = p_hotfixDumpPath;
        }
    }
}
