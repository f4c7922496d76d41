using System.Collections.Generic;
using SupportCollector.DataHelper;

namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The Outlook add-ins keyed by registry key name. The marks are set by the collector when
    /// more than one FenneTo or Blizz add-in was counted.
    /// </summary>
    public class OutlookAddInCollectorModel : CollectorModel
    {
        public Dictionary<string, AddIn> m_addIns;
        public bool m_markFenneTo = false;
        public bool m_markBlizz = false;

        public OutlookAddInCollectorModel(Dictionary<string, AddIn> p_addIns)
        {
            m_addIns = p_addIns;
        }
    }
}
