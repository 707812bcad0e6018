/*
 * Event arguments holding an RS232 string and a status that defaults to NONE, the enum's zero
 * value, until set otherwise.
 */
using System;

namespace InstrumentManager.Models
{
    public class BootRequestEventArgs : EventArgs
    {

        #region Public Enums

        public enum RequestStatus
        {
            NONE,
            ACCEPTED,
            REFUSED
        }
        #endregion
        #region Public Fields

        public string RS232;
        public RequestStatus status;

        #endregion
    }
}
