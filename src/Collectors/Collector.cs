/*
 * Base contract for collectors: StartCollecting gathers data, GetCollectedData returns it, and
 * getResourceStringName builds on ToString.
 */
using System;
using SupportCollector.Collectors;

namespace SupportCollector.Collectors
{
    abstract class Collector
    {
        public abstract void StartCollecting();
        public abstract CollectorReturnModels.CollectorModel GetCollectedData();
        public abstract Type GetType();
        public virtual String getResourceStringName(){
            return ToString() + "_Info";
        }
    }
}
