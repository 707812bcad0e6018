/*
 * Toast window sized to its owner that closes after five seconds or when its close icon is
 * pressed. Window_Closing cancels each close and starts an opacity fade instead; when the fade
 * completes it sets fadeOutCompleted and calls Close again, which then goes through.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace InstrumentManager.UControls
{
    public partial class ToastWindow : Window
    {
        /// <summary>
        /// manuallyClosed picks the short fade; fadeOutCompleted lets the final Close pass.
        /// </summary>
        bool fadeOutCompleted, manuallyClosed;
        readonly DispatcherTimer timebomb;

        public string Message { get; set; }

        public ToastWindow(Window owner, string message)
        {
            Owner = owner;
            // Size is copied once and does not follow later owner resizes.
            Width = owner.ActualWidth;
            Height = owner.ActualHeight;
            InitializeComponent();
            this.DataContext = this;

            Message = message;

            timebomb = new DispatcherTimer();
            timebomb.Interval = TimeSpan.FromSeconds(5);
            timebomb.Tick += Timebomb_Tick;
            timebomb.Start();
        }

        void FadeOut_Completed(object sender, EventArgs e)
        {
            fadeOutCompleted = true;
            Close();
        }

        void Timebomb_Tick(object sender, EventArgs e)
        {
            // Stopping makes the timer fire only once.
            timebomb.Stop();
            Close();
        }

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!fadeOutCompleted)
            {
                // Icon close fades in 0.25 s, timer close in 2 s, so an untouched toast lasts
                // about 7 s.
                var animation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(manuallyClosed ? 0.25 : 2)));
                animation.Completed += new EventHandler(FadeOut_Completed);
                BeginAnimation(UIElement.OpacityProperty, animation);
                // Without cancelling, the window would vanish before the fade.
                e.Cancel = true;
            }
        }

        void CloseIcon_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            manuallyClosed = true;
            // Stopping the timer keeps its tick from requesting another close during the fade.
            timebomb.Stop();
            Close();
        }
    }
}
