namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The ITbrain backup files and reg file; null when the product is not installed.
    /// </summary>
    public class ITbrainBackupCollectorModel : CollectorModel
    {
        public DataHelper.TypeHelper.CollectedData m_collectedData;

        public ITbrainBackupCollectorModel(DataHelper.TypeHelper.CollectedData p_collectedData)
        {
            m_collectedData = p_collectedData;
        }
    }
}
