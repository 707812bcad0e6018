/*
 * Holds the live state of a firmware flash for display: the step, progress values, rate, flags and
 * status texts. Most setters store their value and then call OnProgressChangedRequest. That method
 * raises the handler given to the constructor with event args built from this object, and
 * afterwards empties the status text. Elapsed time, time remaining and percentage are not stored;
 * they are computed from the other fields each time they are read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using InstrumentManager.Helpers;
using InstrumentManager.Properties;

namespace InstrumentManager.Models
{
    public class FlashProgress
    {
        public enum FlashProcessSteps
        {
            Idle,
            Update,
            Flashing,
            Wait,
            Read,
            Reset,
            Read2,
            Write,
            Complete,
            Error
        }

        /// <summary>
        /// Maps each step to one of five positions, 0 to 4. Paired steps share a position, so
        /// Update and Flashing both give 1, and Complete and Error both give 4.
        /// </summary>
        public static Dictionary<FlashProcessSteps, int> FwUpdateStepsIndex =
            new Dictionary<FlashProcessSteps, int>
            {
                { FlashProcessSteps.Idle, 0 },
                { FlashProcessSteps.Update, 1 },
                { FlashProcessSteps.Flashing, 1 },
                { FlashProcessSteps.Read, 2 },
                { FlashProcessSteps.Wait, 2 },
                { FlashProcessSteps.Reset, 3 },
                { FlashProcessSteps.Read2, 3 },
                { FlashProcessSteps.Write, 4 },
                { FlashProcessSteps.Complete, 4 },
                { FlashProcessSteps.Error, 4 }
            };

        /// <summary>
        /// May be null. Setters then still store their values, but nothing is raised.
        /// </summary>
        private readonly EventHandler publishProgress;

        private FlashProcessSteps fwUpdateStep;
        private double progressBps;
        private bool progressError;
        private double fwProgressValue;
        private bool progressIndeterminate;
        private long progressMin;
        private bool preventClosing;
        private bool isRunning;
        private double fwMinorProgressValue;
        /// <summary>
        /// Starts at 100, so a progress value that is not rescaled reads directly as a percent.
        /// </summary>
        private long progressMax = 100;
        private string userAlertMessage;
        private string statusText = string.Empty;
        private string infoStatusText = string.Empty;

        public FlashProgress(EventHandler publishProgress)
        {
            this.publishProgress = publishProgress;
        }

        public Stopwatch WatchTimer { get; set; }

        public FlashProcessSteps FwUpdateStep
        {
            get => fwUpdateStep;
            set
            {
                fwUpdateStep = value;
                // Publishes on every assignment, even when the step does not change.
                OnProgressChangedRequest();
            }
        }

        public string ProgressMinutes => progressMinutes;

        string progressMinutes
        {
            get
            {
                // Shows the initial placeholder text until a stopwatch is assigned.
                if (WatchTimer != null) return IMUtilities.GetMinutes(WatchTimer.Elapsed);
                return Resources.InitialFormat;
            }
        }

        public string ProgressRemaining => progressRemaining;

        string progressRemaining
        {
            get
            {
                // Seconds left are the unfinished amount divided by the rate: max 100, value 40
                // and rate 2 give 30 s. The zero check avoids dividing by zero, and
                // Convert.ToInt32 rounds to the nearest whole second.
                if (ProgressBps != 0)
                    return IMUtilities.GetMinutes(
                        new TimeSpan(0, 0, Convert.ToInt32((ProgressMax - FwProgressValue) / ProgressBps)));
                return Resources.InitialFormat;
            }
        }

        public double ProgressBps
        {
            get => progressBps;
            set
            {
                progressBps = value;
                OnProgressChangedRequest();
            }
        }

        public bool ProgressError
        {
            get => progressError;
            set
            {
                progressError = value;
                OnProgressChangedRequest();
            }
        }
        public double FwProgressValue
        {
            get => fwProgressValue;
            set
            {
                fwProgressValue = value;
                OnProgressChangedRequest();
            }
        }

        public bool ProgressIndeterminate
        {
            get => progressIndeterminate;
            set
            {
                progressIndeterminate = value;
                OnProgressChangedRequest();
            }
        }
        public long ProgressMax
        {
            get => progressMax;
            set
            {
                progressMax = value;
                OnProgressChangedRequest();
            }
        }

        public int ProgressPercentage => progressPercentage;

        /// <summary>
        /// The percentage is truncated toward zero: value 37.5 with max 200 gives 18.75, shown as
        /// 18.
        /// </summary>
        int progressPercentage => (int)(FwProgressValue * 100 / ProgressMax);

        public long ProgressMin
        {
            get => progressMin;
            set
            {
                progressMin = value;
                OnProgressChangedRequest();
            }
        }

        public bool PreventClosing
        {
            get => preventClosing;
            set
            {
                preventClosing = value;
                OnProgressChangedRequest();
            }
        }

        public bool IsRunning
        {
            get => isRunning;
            set
            {
                isRunning = value;
                OnProgressChangedRequest();
            }
        }

        public string StatusText
        {
            get => statusText;
            set
            {
                statusText = value;
                OnProgressChangedRequest();
            }
        }

        public string InfoStatusText
        {
            get => infoStatusText;
            set
            {
                infoStatusText = value;
                OnProgressChangedRequest();
            }
        }
        public double FwMinorProgressValue
        {
            get => fwMinorProgressValue;
            set
            {
                fwMinorProgressValue = value;
                OnProgressChangedRequest();
            }
        }

        public string UserAlertMessage
        {
            get => userAlertMessage;
            // Unlike the other setters, this one does not publish. A new alert is only seen when
            // another setter triggers a publication or the property is read directly.
            set => userAlertMessage = value;
        }

        /// <summary>
        /// The handler runs before statusText is cleared, so a status line is visible only during
        /// this one publication. StatusText reads empty afterwards, and any later setter call
        /// leaves it empty too.
        /// </summary>
        private void OnProgressChangedRequest()
        {
            if (publishProgress != null)
                publishProgress(this, new FlashUpdateProgressEventArgs(this));
            statusText = string.Empty;
        }
    }
}
