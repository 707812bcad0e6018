using InstrumentManager.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using static InstrumentManager.Models.Constants.Collections;

namespace InstrumentManager.Helpers
{
    /// <summary>
    /// Who may see and edit what: the software session (manager or not, authenticated or not) and
    /// the metrological unlock of a legal instrument.
    /// </summary>
    public class PasswordHelper
    {
        public static PasswordHelper Instance { get; } = new PasswordHelper();

        /// <summary>
        /// Mixed with the instrument's seed to give the unlock password.
        /// </summary>
        private const ushort MetricKey = 0x5A5A;

        private readonly List<string> possiblePasswords = new List<string>();

        private PasswordHelper()
        {
        }

        public bool IsSwAuthenticated { get; private set; }
        public bool IsNotSwAuthenticated => !IsSwAuthenticated;
        public bool IsManager { get; private set; }
        public bool CanSeeEverything => IsManager;
        public bool CanEditEverything => IsManager;

        public void AddPossiblePassword(string password)
        {
            if (!string.IsNullOrEmpty(password) && !possiblePasswords.Contains(password))
                possiblePasswords.Add(password);
        }

        /// <summary>
        /// Unlocks the instrument's metrological parameters; true when it accepted the password.
        /// </summary>
        public async Task<bool> IsAuthenticated(Instrument instrument)
        {
            return await new ModbusHelper().AuthenticateAsync(instrument) == ModbusError.Ok;
        }

        public int GetMetricPassword(int level, ushort seed)
        {
            return (ushort)(seed ^ MetricKey) + level - 1;
        }
    }
}
