/*
 * User control whose check boxes all funnel into one argument-less ToggleRequest event, so a
 * listener learns only that some selection changed and must re-read ItemsSource itself. It exposes
 * a bindable IList ItemsSource and a read-only count derived from that list.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace InstrumentManager.UControls
{
    public partial class MultiSelectionComboBox : UserControl
    {
        public MultiSelectionComboBox() => InitializeComponent();

        /// <summary>
        /// Every toggle handled here raises ToggleRequest with EventArgs.Empty, carrying no item or
        /// checked state.
        /// </summary>
        private void CheckBox_Toggled(object sender, RoutedEventArgs e) => OnToggleRequest();

        public event EventHandler ToggleRequest;
        protected void OnToggleRequest() => ToggleRequest?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// ItemsSource
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(Module.ri<string>(39070725), typeof(IList), typeof(MultiSelectionComboBox), new PropertyMetadata());

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// ItemsCount
        /// </summary>
        public static readonly DependencyProperty ItemsCountProperty =
            DependencyProperty.Register(Module.rj<string>(678478179), typeof(int), typeof(MultiSelectionComboBox), new PropertyMetadata());

        public int ItemsCount
        {
            get
            {
                // Reads the list once; null gives 0, otherwise Count, so three items give 3.
                IList itemsSource = ItemsSource;
                return (itemsSource == null) ? 0 : itemsSource.Count;
            }
        }
    }
}
