/*
 * Manages one shared set of four polling timers, created on first access to Instance. Every start
 * request goes through Start, which first stops whichever timers are running, optionally replaces
 * the tick callback, then starts the chosen timer, so through this class only one runs at a time.
 * StopTimers returns which timer it stopped, so a caller can later pass that value to StartTimer
 * to resume the same timer with its existing callback.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace InstrumentManager.Ext
{
    public class ConnectionTimers
    {
        /// <summary>
        /// Lazy with a factory delegate builds the single instance once, on first read of Instance,
        /// even under concurrent first access.
        /// </summary>
        private static readonly Lazy<ConnectionTimers> lazy = new Lazy<ConnectionTimers>(() => new ConnectionTimers());
        public static ConnectionTimers Instance => lazy.Value;

        private readonly AsyncTimer connectionAsyncTimer;
        private readonly AsyncTimer dashboardAsyncTimer;
        private readonly AsyncTimer multichannelAsyncTimer;
        private readonly AsyncTimer realCalibrAsyncTimer;

        public enum Timers
        {
            /// <summary>
            /// Returned by StopTimers when no timer was enabled; StartTimer has no case for it and
            /// does nothing.
            /// </summary>
            Null,
            Connection,
            Dashboard,
            Multichannel,
            RealCalib,
        }

        /// <summary>
        /// Intervals are in milliseconds.
        /// </summary>
        public const int ConnectionInterval = 1000;
        public const int RealCalibInterval = 200;
        public const int MultichannelInterval = 300;
        public const int DashboardInterval = 300;

        private ConnectionTimers()
        {
            connectionAsyncTimer   = new AsyncTimer(TimeSpan.FromMilliseconds(ConnectionInterval), false);
            realCalibrAsyncTimer   = new AsyncTimer(TimeSpan.FromMilliseconds(RealCalibInterval), false);
            multichannelAsyncTimer = new AsyncTimer(TimeSpan.FromMilliseconds(MultichannelInterval), false);
            dashboardAsyncTimer    = new AsyncTimer(TimeSpan.FromMilliseconds(DashboardInterval), false);
        }

        public async Task StartConnectionTimer(Func<Task> tick = null)
        {
            await Start(connectionAsyncTimer, tick);
        }

        public async Task StartDashboardTimer(Func<Task> tick = null)
        {
            await Start(dashboardAsyncTimer, tick);
        }

        public async Task StartMultichannelTimer(Func<Task> tick = null)
        {
            await Start(multichannelAsyncTimer, tick);
        }

        public async Task StartRealCalibTimer(Func<Task> tick = null)
        {
            await Start(realCalibrAsyncTimer, tick);
        }

        /// <summary>
        /// No tick is passed, so the selected timer keeps whatever TickTask it already had.
        /// </summary>
        public async Task StartTimer(Timers t)
        {
            switch (t) {
            case Timers.Connection:
                await Start(connectionAsyncTimer);
                break;
            case Timers.Dashboard:
                await Start(dashboardAsyncTimer);
                break;
            case Timers.Multichannel:
                await Start(multichannelAsyncTimer);
                break;
            case Timers.RealCalib:
                await Start(realCalibrAsyncTimer);
                break;
            }
        }


        /// <summary>
        /// When several timers are enabled, each is stopped in turn and the last match wins:
        /// Connection and RealCalib both running returns RealCalib.
        /// </summary>
        public async Task<Timers> StopTimers()
        {
            var tm = Timers.Null;

            if (connectionAsyncTimer.IsEnabled) {
                await connectionAsyncTimer.StopAsync();
                tm = Timers.Connection;
            }

            if (dashboardAsyncTimer.IsEnabled) {
                await dashboardAsyncTimer.StopAsync();
                tm = Timers.Dashboard;
            }

            if (multichannelAsyncTimer.IsEnabled) {
                await multichannelAsyncTimer.StopAsync();
                tm = Timers.Multichannel;
            }

            if (realCalibrAsyncTimer.IsEnabled) {
                await realCalibrAsyncTimer.StopAsync();
                tm = Timers.RealCalib;
            }

            return tm;
        }

        private async Task Start(AsyncTimer timer, Func<Task> tick = null)
        {
            // Stops the target timer as well if it is running, so its TickTask is not replaced
            // mid-run before restarting.
            await StopTimers();

            // A null tick leaves the previous callback in place.
            if (tick != null)
                timer.TickTask = tick;
            timer.Start();
        }
    }
}
