/*
 * Plain data holders for service details; Services maps each service record to a flag and carries
 * a warning counter.
 */
using System;
using System.Collections.Generic;

namespace SupportCollector.DataHelper
{
    public class ServiceObj
    {
        public String name;
        public String caption;
        public String startUpMode;
        public String isStarted;
    }

    public class Services
    {
        public Dictionary<ServiceObj, Boolean> service = new Dictionary<ServiceObj, Boolean>();
        public int warn = 0;
    } 
}
