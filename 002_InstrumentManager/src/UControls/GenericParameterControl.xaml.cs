/*
 * Builds a WPF editor for one Parameter, choosing the kind of control from its TypeNumber and
 * adding it to the panel defined in the XAML. The constructor stores the parameter and loads the
 * XAML. It then calls GetControl, which creates a TextBox, CheckBox or ComboBox bound one way to
 * the parameter's CurrentValue. The control serves as its own DataContext, and ShowName raises
 * PropertyChanged so markup bound to it updates.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml;
using InstrumentManager.Models;
using InstrumentManager.Properties;

namespace InstrumentManager.UControls
{
    /// <summary>
    /// Interaction logic for GenericParameterControl.xaml
    /// </summary>
    public partial class GenericParameterControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set once in the constructor; stays null when the type number maps to no control.
        /// </summary>
        private Control control;

        public Parameter Parameter { get; }

        #region Display or hide parameter name

        private bool showName = true;

        public bool ShowName
        {
            get => showName;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                showName = value;
                OnPropertyChanged();
            }
        }

        #endregion

        public Control Control
        {
            get => control;
            private set => control = value;
        }

        #region Constructor

        public GenericParameterControl(Parameter parameter)
        {
            // With the control itself as DataContext, bindings in the XAML resolve against
            // ShowName, Parameter and Control.
            DataContext = this;
            Parameter = parameter;
            // Must run before panel is touched, since InitializeComponent creates the named
            // elements from the XAML.
            InitializeComponent();
            // Parameter is already set, which GetControl needs. The field is written directly, so
            // no change notification is raised, and a null result leaves the panel empty.
            control = GetControl();
            if (control != null)
                panel.Children.Add(control);
        }

        #endregion

        #region GetControl

        // Returns control
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Control GetControl()
        {
            DataTemplate dataTemplate;
            var typeNumber = Parameter.TypeNumber;

            // Type numbers are tested in ascending order: 100 or below gives a text box, exactly
            // 101 a check box and 105 a combo box. Anything else, such as 103 or 200, yields null.
            if (typeNumber <= 100)
            {
                TextBox tbx = new TextBox();
                {
                    tbx.HorizontalAlignment = HorizontalAlignment.Left;
                    tbx.VerticalContentAlignment = VerticalAlignment.Center;
                    tbx.MinWidth = 100;
                    // This limits only what the user types. A longer CurrentValue from the binding
                    // is still shown in full.
                    tbx.MaxLength = 15;
                    // Because the binding is OneWay, changes to CurrentValue reach the box, but
                    // text typed by the user is never written back to the parameter.
                    Binding b = new Binding
                    {
                        Source = Parameter,
                        Path = new PropertyPath("CurrentValue"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    tbx.SetBinding(TextBox.TextProperty, b);
                }

                return tbx;
            }

            // Reached only when the number is above 100, so this branch covers exactly 101.
            if (typeNumber <= 101) // boolean
            {
                CheckBox chk = new CheckBox();
                {
                    chk.HorizontalAlignment = HorizontalAlignment.Left;
                    chk.HorizontalContentAlignment = HorizontalAlignment.Left;
                    chk.VerticalAlignment = VerticalAlignment.Center;
                    chk.VerticalContentAlignment = VerticalAlignment.Center;

                    Binding b = new Binding
                    {
                        Source = Parameter,
                        Path = new PropertyPath("CurrentValue"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    // As with the text box, clicking the check box changes only what is displayed,
                    // since the binding does not write back to CurrentValue.
                    chk.SetBinding(CheckBox.IsCheckedProperty, b);
                }

                return chk;
            }

            if (typeNumber == 105) // combobox
            {
                // The item template is parsed from a XAML string at runtime, with the WPF
                // presentation namespace as default. Each item is shown as a TextBlock bound to
                // that item's own DisplayValue property.
                var stringBuilder = new StringBuilder();
                stringBuilder.Append("<DataTemplate ");
                stringBuilder.Append("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" ");
                stringBuilder.Append("xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">");
                stringBuilder.Append(@"<TextBlock Text=""{Binding DisplayValue}"" />");
                stringBuilder.Append("</DataTemplate>");
                dataTemplate = XamlReader.Load(XmlReader.Create(new System.IO.StringReader(stringBuilder.ToString()))) as DataTemplate;

                ComboBox cbx = new ComboBox();
                {
                    cbx.HorizontalAlignment = HorizontalAlignment.Left;
                    cbx.MinWidth = 100;
                    cbx.Height = 26;
                    // The selection is the item whose property named by this resource equals
                    // Parameter.CurrentValue. If no item matches, nothing is selected.
                    cbx.SelectedValuePath = Properties.Resources.String1;
                    cbx.ItemTemplate = dataTemplate;
                    // Items come from the parameter's ComboValues. The template shows each item's
                    // DisplayValue, while the selection is matched on the property named in the
                    // resource above.
                    cbx.ItemsSource = Parameter.ComboValues;
                    Binding b = new Binding
                    {
                        Source = Parameter,
                        Path = new PropertyPath("CurrentValue"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };
                    cbx.SetBinding(Selector.SelectedValueProperty, b);
                }

                return cbx;
            }

            // Type numbers 102 to 104 and any above 105 fall through to here.
            return null;
        }

        #endregion

        #region Property changed notification

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name, so the ShowName setter reports
        /// "ShowName" without passing it.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
