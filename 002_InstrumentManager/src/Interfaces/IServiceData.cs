namespace InstrumentManager.Interfaces
{
    /// <summary>
    /// The data of a custom tab service, saved with a configuration.
    /// </summary>
    public interface IServiceData
    {
    }
}
