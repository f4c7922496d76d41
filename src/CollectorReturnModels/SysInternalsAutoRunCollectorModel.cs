namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The path of the .arn file autoruns wrote.
    /// </summary>
    public class SysInternalsAutoRunCollectorModel : CollectorModel
    {
        public string m_autorunsPath;

        public SysInternalsAutoRunCollectorModel(string p_autorunsPath)
        {
            m_autorunsPath = p_autorunsPath;
        }
    }
}
