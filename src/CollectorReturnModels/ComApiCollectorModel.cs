using System.Collections.Generic;

namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The API test results of a ComApiCollector as pairs of test name and outcome.
    /// </summary>
    public class ComApiCollectorModel : CollectorModel
    {
        public List<KeyValuePair<string, string>> m_results;

        public ComApiCollectorModel(List<KeyValuePair<string, string>> p_results)
        {
            m_results = p_results;
        }
    }
}
