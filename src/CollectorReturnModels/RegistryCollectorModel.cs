using System.Collections.Generic;
using SupportCollector.DataHelper;

namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The registry keys and values a RegistryCollector found.
    /// </summary>
    public class RegistryCollectorModel : CollectorModel
    {
        public List<IReg> m_AllTVRegistryData;

        public RegistryCollectorModel(List<IReg> p_AllTVRegistryData)
        {
            m_AllTVRegistryData = p_AllTVRegistryData;
        }
    }
}
