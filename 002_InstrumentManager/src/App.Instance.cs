using System.Threading;

namespace InstrumentManager
{
    public partial class App
    {
        /// <summary>
        /// Held while this instance runs, so a second start finds it taken.
        /// </summary>
        private Mutex instanceMutex;

        /// <summary>
        /// Names of parameters that the tabs treat apart.
        /// </summary>
        internal static class parameters
        {
            public const string PreAmpGain = "PreAmpGain";
        }

        private bool IsFirstInstance()
        {
            instanceMutex = new Mutex(true, "Global\\" + nameof(InstrumentManager), out bool createdNew);
            return createdNew;
        }
    }
}
