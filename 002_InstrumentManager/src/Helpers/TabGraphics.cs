/*
 * Static factory methods build the WPF pieces that present one instrument parameter in a tab: a
 * colored frame, a tooltip, a group banner, a lock icon, the name text, a value control and a unit
 * label. Each method creates fresh elements on every call and keeps no state, apart from reading
 * the shared application model when it resolves a group banner. Most elements get a name of the
 * form "parameter" + parameter.Name + a suffix. Live values reach them through one-way bindings to
 * the Parameter, so the parameter's change notifications refresh the UI, while edits in the
 * controls are not written back through these bindings. The value control is chosen by read-only
 * state, then by the IP placeholder state, then by TypeNumber.
 */
using System;
using System.Linq;
using System.Text;
using InstrumentManager.Ext;
using InstrumentManager.Models;
using InstrumentManager.UControls;
using InstrumentManager.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.IO;
using System.ComponentModel;
using MoreLinq;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using InstrumentManager.Helpers;
using System.Xml;

namespace InstrumentManager.Helpers
{
    public class TabGraphics
    {
        /// <summary>
        /// Shared application model, resolved once when the class is first used. Only GroupBanner
        /// reads it, to look at the opened instrument's selected hardware code.
        /// </summary>
        static readonly ApplicationModel model = ApplicationModel.Instance;

        /// <summary>Crea il bordo di colore definito dalla logica del parametro in base al suo stato attuale.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Border ParameterBorder(Parameter parameter)
        {
            Border parameterBorder = new Border();

            parameterBorder.Margin = new Thickness(10, 5, 10, 5);
            parameterBorder.BorderBrush = (SolidColorBrush)Application.Current.FindResource(
                "BrushBlack");
            parameterBorder.BorderThickness = new Thickness(1);
            parameterBorder.CornerRadius = new CornerRadius(2);
            // WPF rejects a Name that is not a valid identifier, so a parameter name that contains
            // spaces or symbols makes this assignment throw.
            parameterBorder.Name = "parameter" + parameter.Name + "Border";

            // Both bindings watch EffectiveCorrectValue through the same converter type. Only
            // ConverterParameter differs ("Background" against "Foreground"), so fill and outline
            // change color together whenever that property raises a change.
            Binding bindingBackground = new Binding();
            {
                bindingBackground.Source = parameter;
                bindingBackground.Path = new PropertyPath(
                    nameof(Parameter.EffectiveCorrectValue));
                bindingBackground.Mode = BindingMode.OneWay;
                bindingBackground.Converter = new CorrectValueColorConverter();
                bindingBackground.ConverterParameter = "Background";
                bindingBackground.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            }
            Binding bindingBorderBrush = new Binding();
            {
                bindingBorderBrush.Source = parameter;
                bindingBorderBrush.Path = new PropertyPath(
                    nameof(Parameter.EffectiveCorrectValue));
                bindingBorderBrush.Mode = BindingMode.OneWay;
                bindingBorderBrush.Converter = new CorrectValueColorConverter();
                bindingBorderBrush.ConverterParameter = "Foreground";
                bindingBorderBrush.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            }
            parameterBorder.SetBinding(Border.BackgroundProperty, bindingBackground);
            // Setting this binding replaces the black brush assigned above as the border's local
            // value.
            parameterBorder.SetBinding(Border.BorderBrushProperty, bindingBorderBrush);

            return parameterBorder;
        }

        /// <summary>Crea un ToolTip con i dati contenuti nei parametri della strumentazione.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ToolTip ParameterTooltip(Parameter parameter)
        {
            StackPanel tooltipPanel = new StackPanel();
            tooltipPanel.Orientation = Orientation.Vertical;

            // The font is loaded from the application's embedded resources through a pack URI, and
            // is looked up by its family name after the '#'.
            FontFamily seg7FontFamily = new FontFamily(
                new Uri(@"pack://application:,,,/InstrumentManager;component/Resources/#LCD Solid"),
                "pack://application:,,,/InstrumentManager;component/Resources/#LCD Solid");

            Label calculated7SegmentsDisplay = new Label();
            calculated7SegmentsDisplay.FontFamily = seg7FontFamily;
            calculated7SegmentsDisplay.FontSize = 16;
            calculated7SegmentsDisplay.Foreground =
                (SolidColorBrush)Application.Current.FindResource("BrushBlack");
            // Content is copied once, not bound, so a later change to SevenSegment does not
            // refresh this label.
            calculated7SegmentsDisplay.Content = parameter.SevenSegment;
            calculated7SegmentsDisplay.SnapsToDevicePixels = false;

            // With no seven-segment text, the LCD label is thrown away and replaced by a plain
            // blue label in the default font that shows the parameter's verbose name.
            if (string.IsNullOrEmpty(parameter.SevenSegment))
            {
                calculated7SegmentsDisplay = new Label();
                calculated7SegmentsDisplay.FontSize = 16;
                calculated7SegmentsDisplay.Foreground =
                    (SolidColorBrush)Application.Current.FindResource("BrushBlue");
                calculated7SegmentsDisplay.Content = IMUtilities.GetParameterVerbose(parameter);
                calculated7SegmentsDisplay.SnapsToDevicePixels = false;
            }

            Label normalMultilineDisplay = new Label();
            normalMultilineDisplay.FontSize = 16;
            normalMultilineDisplay.Foreground = (SolidColorBrush)Application.Current.FindResource(
                "BrushBlue");
            normalMultilineDisplay.SnapsToDevicePixels = false;

            // Unlike the first label, this one stays live: its text follows LabelValue as the
            // parameter raises change notifications.
            Binding bindingTotalText = new Binding();
            {
                bindingTotalText.Source = parameter;
                bindingTotalText.Path = new PropertyPath(nameof(Parameter.LabelValue));
                bindingTotalText.Mode = BindingMode.OneWay;
                bindingTotalText.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            }
            BindingExpressionBase bindingExp = normalMultilineDisplay.SetBinding(
                ContentControl.ContentProperty, bindingTotalText);

            // Visibility follows SevenSegment through NullToVisibilityConverter, so this label can
            // show or hide as that property changes after the tooltip is built.
            Binding bindingVisibility = new Binding();
            {
                bindingVisibility.Source = parameter;
                bindingVisibility.Path = new PropertyPath(nameof(Parameter.SevenSegment));
                bindingVisibility.Mode = BindingMode.OneWay;
                bindingVisibility.Converter = new NullToVisibilityConverter();
                bindingVisibility.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            }
            BindingExpressionBase bindingExpVisibility = normalMultilineDisplay.SetBinding(
                UIElement.VisibilityProperty, bindingVisibility);

            tooltipPanel.Children.Add(calculated7SegmentsDisplay);
            tooltipPanel.Children.Add(normalMultilineDisplay);
            // The panel is wrapped in a light-blue bordered box, which is all that appears on
            // screen because of the template set below.
            Border border = new Border();
            border.Name = "parameter" + parameter.Name + "Border";
            border.Child = tooltipPanel;
            border.BorderBrush = (SolidColorBrush)Application.Current.FindResource("BrushBlack");
            border.BorderThickness = new Thickness(1);
            border.Background = (SolidColorBrush)Application.Current.FindResource("BrushBlueLight");

            ToolTip parameterTooltip = new ToolTip();
            parameterTooltip.Content = border;
            parameterTooltip.OverridesDefaultStyle = false;

            // The template holds only a ContentPresenter, so the default tooltip chrome is not
            // drawn and only the border above is displayed.
            ControlTemplate ct = new ControlTemplate(typeof(ToolTip));
            FrameworkElementFactory fef = new FrameworkElementFactory(typeof(ContentPresenter));
            ct.VisualTree = fef;

            parameterTooltip.Template = ct;

            return parameterTooltip;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("Il disegno del border del gruppo dei parametri non viene più disegnato da codice" +
            " ma tramite lo xaml di GroupBannerControl")]
        public static bool GroupBanner(string currentGroup, out Border banner)
        {
            // The out parameter is assigned an empty Border before any early return, so callers
            // always get a non-null element even when the result is false.
            string field = default;
            banner = new Border();
            // A null or empty group name yields false with the empty border.
            if (string.IsNullOrEmpty(currentGroup))
            {
                return false;
            }

            // The group key is resolved through the Groups resources, with string.Empty passed as
            // the second argument.
            field = IMUtilities.ResxOrValue(currentGroup, string.Empty, typeof(Properties.Groups));
            // For the "User" group, the two listed hardware codes replace the label text. This
            // branch needs model.OpenedInstrument and its SelectedHwCode to be non-null, or it
            // throws.
            if (currentGroup == "User")
            {
                if (model.OpenedInstrument.SelectedHwCode.Code == 660
                    || model.OpenedInstrument.SelectedHwCode.Code == 661)
                    field = "Show/Hide HMI";
            }
            
            // An empty resolved text also returns false, leaving the out value as the empty border
            // created at the top.
            if (string.IsNullOrEmpty(field))  
                return false;
            

            Label bannerText = new Label();
            bannerText.Content = field;
            bannerText.HorizontalAlignment = HorizontalAlignment.Left;
            // The large right padding widens the banner past the text, so the gradient mask below
            // has room to fade out after the label.
            bannerText.Padding = new Thickness(15, 3, 60, 3);
            bannerText.Margin = new Thickness(0, 0, 0, 0);

            Border bannerBorder = new Border();
            bannerBorder.Margin = new Thickness(0, 0, 0, 0);
            bannerBorder.Background = (SolidColorBrush)Application.Current.FindResource(
                "BrushBlue");



            // The horizontal opacity mask makes the blue band fade from left to right. Alpha goes
            // from 255 at 0.0 to 96 at 0.4 and reaches 0 at 0.65. It stays transparent up to the
            // right edge. For example, a point at 0.2 lies halfway between the first two stops and
            // gets alpha of about 176.
            LinearGradientBrush bannerBrush2 = new LinearGradientBrush();
            bannerBrush2.StartPoint = new Point(0.0, 0);
            bannerBrush2.EndPoint = new Point(1, 0);

            GradientStopCollection collection = new GradientStopCollection();

            collection.Add(new GradientStop(Color.FromArgb(255, 255, 255, 255), 0.0));
            collection.Add(new GradientStop(Color.FromArgb(96, 255, 255, 255), 0.4));
            collection.Add(new GradientStop(Color.FromArgb(0, 255, 255, 255), 0.65));
            collection.Add(new GradientStop(Color.FromArgb(0, 255, 255, 255), 1));

            bannerBrush2.GradientStops = collection;
            bannerBorder.OpacityMask = bannerBrush2;

            bannerBorder.Child = bannerText;
            banner = bannerBorder;

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static VectorIcon LockIcon(Parameter parameter)
        {
            // The icon starts Hidden rather than Collapsed, so it still takes its 14x14 size plus
            // margins in layout, and showing it later does not shift nearby elements.
            VectorIcon visualLock = new VectorIcon();
            visualLock.Name = "parameter" + parameter.Name + "Lock";
            visualLock.Width = 14;
            visualLock.Height = 14;
            visualLock.Margin = new Thickness(5, 0, 5, 0);
            visualLock.Visibility = Visibility.Hidden;
            visualLock.VerticalAlignment = VerticalAlignment.Top;

            return visualLock;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TextBlock ParameterNameTextBox(Parameter parameter, ToolTip tooltip)
        {
            TextBlock parameterName = new TextBlock();
            parameterName.Foreground = (SolidColorBrush)Application.Current.FindResource("BrushBlue");
            // For a parameter that is not visible, a second line with the literal "ClosestChange:"
            // is appended, and the text is set in italic light. The text is set once and is not
            // bound.
            parameterName.Text = IMUtilities.GetParameterVerbose(parameter)
                + (parameter.IsVisible ? "" :
                "\n" +
                "ClosestChange"
                + ":");
            parameterName.FontStyle = parameter.IsVisible ? FontStyles.Normal : FontStyles.Italic;
            parameterName.FontWeight = parameter.IsVisible ? FontWeights.Normal : FontWeights.Light;
            parameterName.HorizontalAlignment = HorizontalAlignment.Left;
            // The tooltip passed in is attached as is, so callers normally pass the result of
            // ParameterTooltip for the same parameter.
            parameterName.ToolTip = tooltip;
            parameterName.Margin = new Thickness(0, 0, 0, 2);
            parameterName.Name = "parameter" + parameter.Name + "Label";

            return parameterName;
        }





        /// <summary>Fornisce il control adatto a visualizzare il parametro passato come argomento in
        /// base al suo stato e al suo tipo.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Control ParameterValueControl(Parameter parameter, int tabIndex)
        {
            // Read-only state is checked first, so a read-only parameter always gets a label
            // whatever its type or IP state.
            if (parameter.IsCurrentlyReadOnly)
            {
                Label valueLabel = new Label()
                {
                    Content = parameter.LabelValue,
                    Height = 26,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Name = "parameter" + parameter.Name + "Value",
                };
                // The LabelValue binding keeps the content set just above up to date.
                valueLabel.SetBinding(ContentControl.ContentProperty, new Binding()
                {
                    Source = parameter,
                    Path = new PropertyPath(nameof(Parameter.LabelValue)),
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
                return valueLabel;
            }
            else
            {
                // The IP placeholder check comes before the TypeNumber switch, so it takes
                // precedence over any type number.
                if (parameter.IsIp == IpState.Placeholder)
                {
                    TextBox ipTextBox = new TextBox()
                    {
                        HorizontalAlignment = HorizontalAlignment.Left,
                        MinWidth = 100,
                        MaxLength = 15,
                        Name = "parameter" + parameter.Name + "IPTextBox",
                        TabIndex = tabIndex + 1,
                    };
                    // DoubleToIpConverter turns the CurrentValue held by the parameter into the
                    // text shown in the box.
                    ipTextBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Parameter.CurrentValue))
                    {
                        Source = parameter,
                        Mode = BindingMode.OneWay,
                        Converter = new DoubleToIpConverter(),
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    });
                    return ipTextBox;
                }

                // The type numbers 101, 105 and 106 get dedicated controls. Any other number up to
                // 100 gets a numeric text box. Anything above 100 that is not listed, such as 102,
                // falls through to an empty Control.
                switch (parameter.TypeNumber)
                {
                    case 105:
                        StringBuilder combo_dataTemplate_XAML = new StringBuilder();
                        // The template is parsed from XAML on every call and shows each item's
                        // DisplayValue and Value side by side.
                        combo_dataTemplate_XAML.Append(@"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">");
                        combo_dataTemplate_XAML.Append("<StackPanel Orientation=\"Horizontal\"><Label Content=\"{Binding DisplayValue}\" MinWidth=\"50\" MaxWidth=\"140\" /><Label Content=\"{Binding Value}\" MinWidth=\"50\"/></StackPanel>");
                        combo_dataTemplate_XAML.Append("</DataTemplate>");
                        // The XAML string declares the WPF presentation namespace so XamlReader
                        // can resolve its elements. The 'as' cast gives null if the parsed root is
                        // not a DataTemplate.
                        DataTemplate template = XamlReader.Load(XmlReader.Create(new StringReader(combo_dataTemplate_XAML.ToString()))) as DataTemplate;
                        ComboBox combo = new ComboBox()
                        {
                            HorizontalAlignment = HorizontalAlignment.Left,
                            MinWidth = 100,
                            Height = 26,
                            Name = "parameter" + parameter.Name +
                            "ComboBox",
                            SelectedValuePath = "Value",
                            TabIndex = tabIndex + 1,
                            ItemTemplate = template,
                            ItemsSource = parameter.ComboValues,
                        };
                        // SelectedValuePath makes CurrentValue match against each item's Value. If
                        // no item has that value, the combo shows no selection.
                        combo.SetBinding(ComboBox.SelectedValueProperty, new Binding(nameof(Parameter.CurrentValue))
                        {
                            Source = parameter,
                            Mode = BindingMode.OneWay,
                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        });
                        return combo;

                    case 106:
                        // This control keeps the "TextNumericBox" name suffix, which is the same
                        // suffix the numeric text box below uses.
                        MultiSelectionComboBox list = new MultiSelectionComboBox()
                        {
                            Name = "parameter" + parameter.Name + "TextNumericBox",
                            TabIndex = tabIndex + 1,
                        };
                        // Only the item list is bound here. CurrentValue has no binding on this control.
                        list.SetBinding(MultiSelectionComboBox.ItemsSourceProperty, new Binding(nameof(Parameter.ComboValues))
                        {
                            Source = parameter,
                            Mode = BindingMode.OneWay,
                        });
                        return list;

                    case 101:
                        CheckBox check = new CheckBox()
                        {
                            HorizontalAlignment = HorizontalAlignment.Left,
                            HorizontalContentAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Center,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            Name = "parameter" + parameter.Name + "Check",
                            TabIndex = tabIndex + 1,
                        };
                        // The checked state shows CurrentValue one way, so clicking the box does
                        // not update the parameter through this binding.
                        check.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(Parameter.CurrentValue))
                        {
                            Source = parameter,
                            Mode = BindingMode.OneWay,
                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                        });
                        return check;

                    default:
                        // Only type numbers of 100 or less reach this text box, because 101, 105
                        // and 106 were handled by their own cases.
                        if (parameter.TypeNumber <= 100)
                        {
                            TextBox numericBox = new TextBox()
                            {
                                HorizontalAlignment = HorizontalAlignment.Left,
                                VerticalContentAlignment = VerticalAlignment.Center,
                                MinWidth = 100,
                                MaxLength = 15,
                                Name = "parameter" + parameter.Name +
                                "TextNumericBox",
                                TabIndex = tabIndex + 1,
                            };
                            // The text shows CurrentValue converted to a string by WPF's default
                            // conversion, with no converter.
                            numericBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Parameter.CurrentValue))
                            {
                                Source = parameter,
                                Mode = BindingMode.OneWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            });
                            return numericBox;
                        }
                        // Any other type number gets an empty, bare Control, so the caller always
                        // receives a non-null element.
                        return new Control();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Label UnitOfMeasurement(Parameter parameter)
        {
            var unitOfMeasurement = parameter.UnitOfMeasurement;
            Label staticUnit = new Label { Name = "parameter" + parameter.Name + "UnitOfMeasurement",
                VerticalAlignment = VerticalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };
            // Only the literal "MENU" unit is bound live to UnitOfMeasurement. Any other unit is
            // copied once. For example, "mm" stays "mm" even if the property changes later, while
            // "MENU" shows whatever value the property is later changed to.
            if (unitOfMeasurement == "MENU")
            {
                staticUnit.SetBinding(ContentControl.ContentProperty, new Binding(nameof(Parameter.UnitOfMeasurement))
                {
                    Source = parameter,
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
            }
            else
            {
                staticUnit.Content = unitOfMeasurement;
            }
            return staticUnit;
        }
    }
}
