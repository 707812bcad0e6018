/*
 * Shows a group heading whose text is resolved from a raw group name through resources, with a
 * special case that depends on the opened instrument's hardware code. The control is its own
 * DataContext, and its visibility follows whether any element in Grid is visible. No property
 * raises change notifications, so callers use ForceRefresh to make StackPanel re-read its
 * Visibility binding.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using InstrumentManager.Helpers;
using InstrumentManager.Models;
using InstrumentManager.Properties;

namespace InstrumentManager.UControls
{
    /// <summary>
    /// Interaction logic for GroupBannerControl.xaml
    /// </summary>
    public partial class GroupBannerControl : UserControl
    {
        private string groupName;

        #region Member variables

        private readonly ApplicationModel model = ApplicationModel.Instance;

        #endregion

        #region Constructor

        public GroupBannerControl()
        {
            InitializeComponent();
            DataContext = this;
        }

        #endregion

        #region Properties

        public bool ShowLine { get; set; }

        public Visibility GetVisibility
        {
            get
            {
                // Also returns Collapsed when Grid has no children.
                var visible = Grid.Children.Cast<UIElement>().Any(element => element.Visibility == Visibility.Visible);
                return visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string GroupName
        {
            get => groupName;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Null or empty input is ignored, so the previously set name is kept.
                if (string.IsNullOrEmpty(value))
                    return;

                string text = IMUtilities.ResxOrValue(value, string.Empty, typeof(Groups));

                if (value == Properties.Resources.Local1)
                {
                    var code = model.OpenedInstrument.SelectedHwCode.Code;
                    // For this one group name, selected hardware codes 660 and 661 get an
                    // alternative resource text.
                    if (code == 660 || code == 661)
                        text = Properties.Resources.Local2;
                }

                // If the lookup yields an empty string, the raw name is placed between two
                // resource strings instead.
                groupName = string.IsNullOrEmpty(text)
                    ? Properties.Resources.Local660 + value + Properties.Resources.Local880
                    : text;
            }
        }

        #endregion

        #region Refresh

        public void ForceRefresh()
        {
            // Requires that StackPanel's Visibility is set by a binding, because
            // GetBindingExpression returns null otherwise.
            StackPanel.GetBindingExpression(UIElement.VisibilityProperty).UpdateTarget();
        }

        #endregion
    }
}
