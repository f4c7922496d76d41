/*
 * Plain data holder for one block of autorun text.
 */
using System;

namespace SupportCollector.DataHelper
{
    public class SysInternalsAutoRunData
    {
        public String m_autoruns { get; set; }
    }
}
