namespace SupportCollector.Wizzard.Pages
{
    /// <summary>
    /// The state of a collecting run: OK once it finished, NOK before, CANCELD when stopped.
    /// </summary>
    enum pageState
    {
        OK,
        NOK,
        CANCELD
    }
}
