/*
 * Holds the installed programs as two lists, one for 32-bit and one for 64-bit. HtmlPage shows
 * each list as its own table, and a null list yields a table with only its header.
 */
using System.Collections.Generic;
using SupportCollector.DataHelper;

namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The installed 32-bit and 64-bit programs.
    /// </summary>
    public class SoftwareCollectorModel : CollectorModel
    {
        public List<SoftwareData> m_installedPrograms32;
        public List<SoftwareData> m_installedPrograms64;

        public SoftwareCollectorModel(List<SoftwareData> p_installedPrograms32, List<SoftwareData> p_installedPrograms64)
        {
            m_installedPrograms32 = p_installedPrograms32;
            m_installedPrograms64 = p_installedPrograms64;
        }
    }
}
