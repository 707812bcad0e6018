/*
 * Asks for confirmation, but keeps the proceed button disabled for five seconds. A DispatcherTimer
 * re-enables the button and restores its text once that time has passed. Meanwhile a background
 * task rewrites the button text with the remaining seconds. Enter acts like the button but only
 * while it is enabled, and proceeding closes the dialog with DialogResult true.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using InstrumentManager.Models;
using static InstrumentManager.Models.Constants;
using InstrumentManager.Properties;

namespace InstrumentManager.Windows
{
	/// <summary>
	/// Логика взаимодействия для RebootConfirmWindow.xaml
	/// </summary>
	public partial class RebootConfirmWindow : Window
	{
		private static readonly ApplicationModel model = ApplicationModel.Instance;
		private string ProceedButtonText { get; set; }

		public RebootConfirmWindow()
		{
			InitializeComponent();
			DataContext = model;

			// Закрытие Enter'ом
			RoutedCommand routedCommand = new RoutedCommand();
			routedCommand.InputGestures.Add(new KeyGesture(Key.Enter));
			// Enter does nothing during the countdown because CanExecute follows the button's
			// IsEnabled.
			CommandBindings.Add(new CommandBinding(routedCommand, ProceedButton_Click, (s, e) => e.CanExecute = ProceedButton.IsEnabled));
		}



		private void ProceedButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Refresh();

			InitTimer();
		}

		private void Refresh()
		{
			ProceedButton.IsEnabled = false;
		}

		private void InitTimer()
		{
			ProceedButton.IsEnabled = false;
			// Saved before the countdown overwrites the text, so timer_Tick can put it back.
			ProceedButtonText = ProceedButton.Text;

			DispatcherTimer timer = new DispatcherTimer();
			timer.Interval = TimeSpan.FromSeconds(5);
			timer.Tick += timer_Tick;
			timer.Start();

			DateTime startTime = DateTime.Now;

			Task.Run(delegate
			{
				UpdateTimeout(timer, startTime);
			});
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			((DispatcherTimer)sender).Stop();
			ProceedButton.IsEnabled = true;
			ProceedButton.Text = ProceedButtonText;
		}

		private void UpdateTimeout(DispatcherTimer timer, DateTime startTime)
		{
			// Interval.Seconds is 5 for the interval set in InitTimer.
			int seconds = timer.Interval.Seconds;
			while (seconds > 0)
			{
				TimeSpan timeSpan = timer.Interval - (DateTime.Now - startTime);
				// For example, after 1.3 s the remaining time is 3.7 s, Seconds gives 3, and the
				// label shows 4, so the count is rounded up. The loop ends once Seconds reaches 0.
				int seconds_new = timeSpan.Seconds;
				if (seconds == seconds_new)
				{
					// Checks again at once until the whole-second value changes.
					continue;
				}

				seconds = seconds_new;
				// The button belongs to the UI thread, so the update is marshalled there from the
				// background task.
				Application.Current.Dispatcher.Invoke(delegate
				{
					ProceedButton.Text = string.Format(Messages.Msg0083_OutTimeoutTo_d_SecondsMenu, seconds + 1);
				});
			}
		}
	}
}
