using System;
using System.Threading;
using System.Threading.Tasks;

namespace InstrumentManager.Ext
{
    /// <summary>
    /// Runs TickTask every interval, each tick after the previous one has finished.
    /// </summary>
    public class AsyncTimer
    {
        private readonly TimeSpan interval;
        private CancellationTokenSource cts;
        private Task loop;
        private static readonly AsyncLocal<AsyncTimer> ticking = new AsyncLocal<AsyncTimer>();

        public AsyncTimer(TimeSpan interval, bool start)
        {
            this.interval = interval;
            if (start)
                Start();
        }

        public Func<Task> TickTask { get; set; }

        public bool IsEnabled => loop != null && !loop.IsCompleted && !cts.IsCancellationRequested;

        public void Start()
        {
            // A timer stopped from its own tick starts a new loop; the old one ends after that tick.
            if (IsEnabled)
                return;
            cts = new CancellationTokenSource();
            loop = Run(cts.Token);
        }

        public async Task StopAsync()
        {
            if (loop == null)
                return;
            cts.Cancel();
            // A tick that stops its own timer does not wait for itself.
            if (ticking.Value != this)
                await loop;
        }

        private async Task Run(CancellationToken token)
        {
            ticking.Value = this;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(interval, token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }

                if (TickTask != null)
                    await TickTask();
            }
        }
    }
}
