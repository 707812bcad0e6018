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

        /// <summary>
        /// A restart starts the new instance before the old one has shut down, so the mutex is waited
        /// for up to 10 s; the old instance ends without releasing it, which hands it over as abandoned.
        /// </summary>
        private bool IsFirstInstance()
        {
            instanceMutex = new Mutex(true, "Global\\" + nameof(InstrumentManager), out bool createdNew);
            try { return createdNew || instanceMutex.WaitOne(10000); }
            catch (AbandonedMutexException) { return true; }
        }
    }
}
