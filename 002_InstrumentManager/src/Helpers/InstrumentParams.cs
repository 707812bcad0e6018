namespace InstrumentManager.Helpers
{
    /// <summary>
    /// Parts of parameter names the helpers put together.
    /// </summary>
    public enum InstrumentParams
    {
        I,
        DecimalsPositions,
        DivIs
    }
}
