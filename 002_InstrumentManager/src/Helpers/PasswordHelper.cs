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
        public bool CanOverwriteIdentity => IsManager;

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

        /// <summary>
        /// Sets the software session's authentication; only the flag is kept.
        /// </summary>
        public void QualifyOnSw(int level, int seed, int password, bool authenticated)
        {
            IsSwAuthenticated = authenticated;
        }

        /// <summary>
        /// Signs the software session in when the password is a stored one or one read from a
        /// configuration file.
        /// </summary>
        public bool QualifyWithPassword(string password)
        {
            if (possiblePasswords.Contains(password) || (Properties.Settings.Default.Pwds?.Contains(password) ?? false))
                IsSwAuthenticated = true;
            return IsSwAuthenticated;
        }

        /// <summary>
        /// Unlocks the instrument for the session; true when it accepted the password.
        /// </summary>
        public async Task<bool> QualifyOnDevice(Instrument instrument)
        {
            return await IsAuthenticated(instrument);
        }

        public int GetMetricPassword(int level, ushort seed)
        {
            return (ushort)(seed ^ MetricKey) + level - 1;
        }
    }
}
