using System.Collections.Generic;
using SupportCollector.DataHelper;

namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The proxy settings per source, the WPAD file (null when none was fetched) and the two
    /// connection-test files.
    /// </summary>
    public class ProxyInformationCollectorModel : CollectorModel
    {
        public Dictionary<string, ProxyInformationData> m_proxyDataHelper;
        public string m_wpadPath;
        public string m_proxyErrorDetectionIPv4Path;
        public string m_proxyErrorDetectionIPv6Path;

        public ProxyInformationCollectorModel(Dictionary<string, ProxyInformationData> p_proxyDataHelper, string p_wpadPath,
            string p_proxyErrorDetectionIPv4Path, string p_proxyErrorDetectionIPv6Path)
        {
            m_proxyDataHelper = p_proxyDataHelper;
            m_wpadPath = p_wpadPath;
            m_proxyErrorDetectionIPv4Path = p_proxyErrorDetectionIPv4Path;
            m_proxyErrorDetectionIPv6Path = p_proxyErrorDetectionIPv6Path;
        }
    }
}
