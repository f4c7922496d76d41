namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// Base of every model a collector returns from GetCollectedData.
    /// </summary>
    public abstract class CollectorModel
    {
    }
}
