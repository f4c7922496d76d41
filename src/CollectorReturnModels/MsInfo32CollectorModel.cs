namespace SupportCollector.CollectorReturnModels
{
    /// <summary>
    /// The path of the .nfo file msinfo32 wrote.
    /// </summary>
    public class MsInfo32CollectorModel : CollectorModel
    {
        public string m_tmpFilePathNFO;

        public MsInfo32CollectorModel(string p_tmpFilePathNFO)
        {
            m_tmpFilePathNFO = p_tmpFilePathNFO;
        }
    }
}
