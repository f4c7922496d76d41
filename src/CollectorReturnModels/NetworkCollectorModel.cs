/*
 * Holds a network collector's results: paths to the saved outputs of the network tools, the list
 * of adapters and the ECN state. The constructor only stores the given values. HtmlPage shows each
 * adapter as a table row and turns each path into a link or "-".
 */
using System.Collections.Generic;
using SupportCollector.DataHelper;

namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The paths of the network tool outputs, the adapters and the ECN state (null: unknown).
    /// </summary>
    public class NetworkCollectorModel : CollectorModel
    {
        public string m_ipConfigPath;
        public string m_tracertPathV4;
        public string m_tracertPathV6;
        public List<NetworkAdapterData> m_adapterData;
        public string m_hostsFilePath;
        public string m_routeTablePath;
        public string m_nslookupPath;
        /// <summary>
        /// Three states: true shows as "on", false as "off", and null as "unknown".
        /// </summary>
        public bool? m_ecnState;

        public NetworkCollectorModel(string p_ipConfigPath, string p_tracertPathV4, string p_tracertPathV6, List<NetworkAdapterData> p_adapterData,
            string p_hostsFilePath, string p_routeTablePath, string p_nslookupPath, bool? p_ecnState)
        {
            m_ipConfigPath = p_ipConfigPath;
            m_tracertPathV4 = p_tracertPathV4;
            m_tracertPathV6 = p_tracertPathV6;
            m_adapterData = p_adapterData;
            m_hostsFilePath = p_hostsFilePath;
            m_routeTablePath = p_routeTablePath;
            m_nslookupPath = p_nslookupPath;
            m_ecnState = p_ecnState;
        }
    }
}
