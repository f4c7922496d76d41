/*
 * Stores the same three values as a FenneTo model and passes null for the add-ins, so HtmlPage
 * writes no add-in section for it, and HtmlPage tests for this type before its base type.
 */
using System.Collections.Generic;
using SupportCollector.DataHelper;

namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The same data as FenneToCollectorModel, without Outlook add-ins.
    /// </summary>
    public class BlizzCollectorModel : FenneToCollectorModel
    {
        public BlizzCollectorModel(Dictionary<string, Dictionary<string, FenneToData>> p_tvPrograms, List<string> p_appDataLogs,
            List<KeyValuePair<string, string>> p_apiResults)
            : base(p_tvPrograms, p_appDataLogs, p_apiResults, null)
        {
        }
    }
}
