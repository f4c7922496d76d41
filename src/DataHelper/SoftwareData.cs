/*
 * Plain data holder pairing a program name with its version text.
 */
using System;
using System.Management;
using System.Management.Automation;

namespace SupportCollector.DataHelper
{
    public class SoftwareData
    {
        public String m_programname { get; set; }
        public String m_version { get; set; }       
    }
}
