// Stand-in for WPF's PresentationFramework assembly, for the net10 tests only: WPF does not run on Linux.
// It declares the types and members the program names, with their real signatures and no UI: nothing is
// drawn or shown, the dispatcher does not run UI work, and methods return default values. Properties keep
// what is set, and dependency properties keep their values per object. FindName finds what RegisterName registered.
#pragma warning disable
namespace Microsoft.Win32
{
    public class CommonDialog
    {
        public virtual global::System.Nullable<bool> ShowDialog() { return default; }
        public CommonDialog() { }
    }
    public class FileDialog : global::Microsoft.Win32.CommonDialog
    {
        public string DefaultExt { get; set; }
        public string FileName { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public bool RestoreDirectory { get; set; }
        public string Title { get; set; }
        public FileDialog() { }
    }
    public class OpenFileDialog : global::Microsoft.Win32.FileDialog
    {
        public OpenFileDialog() { }
        public bool Multiselect { get; set; }
    }
    public class SaveFileDialog : global::Microsoft.Win32.FileDialog
    {
        public SaveFileDialog() { }
    }
}
namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool GetIsInDesignMode(global::System.Windows.DependencyObject element) { return default; }
    }
}
namespace System.Windows
{
    public class Application : global::System.Windows.Threading.DispatcherObject
    {
        /// <summary>
        /// WPF makes Current get-only and leaves it null until an Application is built; this stub
        /// lets it be set and fills it with a new instance before any code runs.
        /// </summary>
        public static global::System.Windows.Application Current { get; set; } = new global::System.Windows.Application();
        public event global::System.Windows.Threading.DispatcherUnhandledExceptionEventHandler DispatcherUnhandledException;
        /// <summary>
        /// WPF searches Resources and throws when the key is missing; this stub returns null every
        /// time, even for a key stored in Resources. TryFindResource below behaves the same way.
        /// </summary>
        public object FindResource(object resourceKey) { return default; }
        public static void LoadComponent(object component, global::System.Uri resourceLocator) { }
        public global::System.Windows.Window MainWindow { get; set; }
        public static global::System.Reflection.Assembly ResourceAssembly { get; set; }
        private global::System.Windows.ResourceDictionary _Resources;
        public global::System.Windows.ResourceDictionary Resources { get => _Resources ?? (_Resources = new global::System.Windows.ResourceDictionary()); set => _Resources = value; }
        /// <summary>
        /// WPF's Run blocks in the message loop until shutdown. This stub returns 0 at once and
        /// raises no Startup event.
        /// </summary>
        public int Run() { return default; }
        /// <summary>
        /// WPF's Shutdown ends the loop, closes the windows and sets the exit code; here neither
        /// overload does anything.
        /// </summary>
        public void Shutdown(int exitCode) { }
        public void Shutdown() { }
        public global::System.Windows.ShutdownMode ShutdownMode { get; set; }
        public event global::System.Windows.StartupEventHandler Startup;
        public object TryFindResource(object resourceKey) { return default; }
        private global::System.Windows.WindowCollection _Windows;
        public global::System.Windows.WindowCollection Windows { get => _Windows ?? (_Windows = new global::System.Windows.WindowCollection()); set => _Windows = value; }
        public Application() { }
    }
    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) { }
    }
    public class DataTemplate : global::System.Windows.FrameworkTemplate
    {
        public DataTemplate() { }
    }
    public class FrameworkContentElement : global::System.Windows.ContentElement
    {
        public global::System.Windows.Style Style { get; set; }
        public FrameworkContentElement() { }
    }
    public class FrameworkElement : global::System.Windows.UIElement
    {
        public FrameworkElement() { }
        /// <summary>
        /// WPF makes ActualHeight and ActualWidth read-only and computes them in layout; here they
        /// stay 0 unless code sets them.
        /// </summary>
        public double ActualHeight { get; set; }
        public double ActualWidth { get; set; }
        public object DataContext { get; set; }
        // The element is its own name scope: RegisterName keeps the name (a second one throws, as in WPF) and FindName finds it.
        private global::System.Collections.Generic.Dictionary<string, object> _Names;
        public object FindName(string name) { return _Names != null && _Names.TryGetValue(name, out var found) ? found : null; }
        public object FindResource(object resourceKey) { return default; }
        public global::System.Windows.Data.BindingExpression GetBindingExpression(global::System.Windows.DependencyProperty dp) { return default; }
        /// <summary>
        /// WPF starts Height and Width at NaN and MaxWidth at positive infinity; here all three
        /// start at 0.
        /// </summary>
        public double Height { get; set; }
        public global::System.Windows.HorizontalAlignment HorizontalAlignment { get; set; }
        public static readonly global::System.Windows.DependencyProperty LanguageProperty = new global::System.Windows.DependencyProperty();
        public event global::System.Windows.RoutedEventHandler Loaded;
        public global::System.Windows.Thickness Margin { get; set; }
        public double MaxWidth { get; set; }
        public double MinWidth { get; set; }
        public string Name { get; set; }
        public bool OverridesDefaultStyle { get; set; }
        /// <summary>
        /// WPF's Parent is read-only and follows the logical tree; adding an element to a Children
        /// or Content here does not set it.
        /// </summary>
        public global::System.Windows.DependencyObject Parent { get; set; }
        public void RegisterName(string name, object scopedElement) { (_Names ??= new global::System.Collections.Generic.Dictionary<string, object>()).Add(name, scopedElement); }
        /// <summary>
        /// WPF attaches the binding and returns its expression; here nothing is attached, so no
        /// value moves between source and target.
        /// </summary>
        public global::System.Windows.Data.BindingExpressionBase SetBinding(global::System.Windows.DependencyProperty dp, global::System.Windows.Data.BindingBase binding) { return default; }
        public event global::System.Windows.SizeChangedEventHandler SizeChanged;
        public event global::System.EventHandler<global::System.Windows.Data.DataTransferEventArgs> SourceUpdated;
        public global::System.Windows.Style Style { get; set; }
        public object Tag { get; set; }
        public object ToolTip { get; set; }
        public global::System.Windows.VerticalAlignment VerticalAlignment { get; set; }
        public double Width { get; set; }
    }
    public class FrameworkElementFactory
    {
        public FrameworkElementFactory(global::System.Type type) { }
        public FrameworkElementFactory() { }
    }
    public class FrameworkPropertyMetadata : global::System.Windows.UIPropertyMetadata
    {
        public FrameworkPropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public FrameworkPropertyMetadata() { }
        public FrameworkPropertyMetadata(object defaultValue, global::System.Windows.FrameworkPropertyMetadataOptions flags) { DefaultValue = defaultValue; }
        public FrameworkPropertyMetadata(object defaultValue, global::System.Windows.FrameworkPropertyMetadataOptions flags, global::System.Windows.PropertyChangedCallback propertyChangedCallback, global::System.Windows.CoerceValueCallback coerceValueCallback) { DefaultValue = defaultValue; }
    }
    public enum FrameworkPropertyMetadataOptions : int
    {
        None = unchecked((int)0),
        AffectsMeasure = unchecked((int)1),
        AffectsArrange = unchecked((int)2),
        AffectsParentMeasure = unchecked((int)4),
        AffectsParentArrange = unchecked((int)8),
        AffectsRender = unchecked((int)16),
        Inherits = unchecked((int)32),
        OverridesInheritanceBehavior = unchecked((int)64),
        NotDataBindable = unchecked((int)128),
        BindsTwoWayByDefault = unchecked((int)256),
        Journal = unchecked((int)1024),
        SubPropertiesDoNotAffectRender = unchecked((int)2048),
    }
    public class FrameworkTemplate : global::System.Windows.Threading.DispatcherObject
    {
        public global::System.Windows.FrameworkElementFactory VisualTree { get; set; }
        public FrameworkTemplate() { }
    }
    public struct GridLength
    {
        public GridLength(double pixels) { }
        public static global::System.Windows.GridLength Auto { get; set; }
    }
    public enum HorizontalAlignment : int
    {
        Left = unchecked((int)0),
        Center = unchecked((int)1),
        Right = unchecked((int)2),
        Stretch = unchecked((int)3),
    }
    public class MessageBox
    {
        public static global::System.Windows.MessageBoxResult Show(string messageBoxText) { return default; }
        public MessageBox() { }
    }
    public enum MessageBoxButton : int
    {
        OK = unchecked((int)0),
        OKCancel = unchecked((int)1),
        YesNoCancel = unchecked((int)3),
        YesNo = unchecked((int)4),
    }
    public enum MessageBoxImage : int
    {
        None = unchecked((int)0),
        Hand = unchecked((int)16),
        Question = unchecked((int)32),
        Exclamation = unchecked((int)48),
        Asterisk = unchecked((int)64),
        Stop = unchecked((int)16),
        Error = unchecked((int)16),
        Warning = unchecked((int)48),
        Information = unchecked((int)64),
    }
    public enum MessageBoxResult : int
    {
        None = unchecked((int)0),
        OK = unchecked((int)1),
        Cancel = unchecked((int)2),
        Yes = unchecked((int)6),
        No = unchecked((int)7),
    }
    public class PropertyPath
    {
        public PropertyPath(string path, object[] pathParameters) { }
        public PropertyPath() { }
    }
    public enum ResizeMode : int
    {
        NoResize = unchecked((int)0),
        CanMinimize = unchecked((int)1),
        CanResize = unchecked((int)2),
        CanResizeWithGrip = unchecked((int)3),
    }
    public class ResourceDictionary
    {
        private readonly global::System.Collections.Hashtable entries = new global::System.Collections.Hashtable();
        public ResourceDictionary() { }
        public object this[object key] { get => entries[key]; set => entries[key] = value; }
        /// <summary>
        /// WPF makes MergedDictionaries get-only and never null; here it is null until assigned.
        /// </summary>
        public global::System.Collections.ObjectModel.Collection<global::System.Windows.ResourceDictionary> MergedDictionaries { get; set; }
        public global::System.Uri Source { get; set; }
    }
    public class Setter : global::System.Windows.SetterBase
    {
        public Setter(global::System.Windows.DependencyProperty property, object value) { }
        public Setter() { }
    }
    public class SetterBase
    {
        public SetterBase() { }
    }
    public class SetterBaseCollection : global::System.Collections.ObjectModel.Collection<global::System.Windows.SetterBase>
    {
        public SetterBaseCollection() { }
    }
    public enum ShutdownMode : global::System.Byte
    {
        OnLastWindowClose = unchecked((global::System.Byte)0),
        OnMainWindowClose = unchecked((global::System.Byte)1),
        OnExplicitShutdown = unchecked((global::System.Byte)2),
    }
    public class SizeChangedEventArgs : global::System.Windows.RoutedEventArgs
    {
        public global::System.Windows.Size NewSize { get; set; }
        public SizeChangedEventArgs() { }
    }
    public delegate void SizeChangedEventHandler(object sender, global::System.Windows.SizeChangedEventArgs e);
    public class StartupEventArgs : global::System.EventArgs
    {
        public string[] Args { get; set; }
        public StartupEventArgs() { }
    }
    public delegate void StartupEventHandler(object sender, global::System.Windows.StartupEventArgs e);
    public class Style : global::System.Windows.Threading.DispatcherObject
    {
        public Style(global::System.Type targetType) { }
        private global::System.Windows.SetterBaseCollection _Setters;
        public global::System.Windows.SetterBaseCollection Setters { get => _Setters ?? (_Setters = new global::System.Windows.SetterBaseCollection()); set => _Setters = value; }
        public Style() { }
    }
    public struct Thickness
    {
        /// <summary>
        /// Both constructors here ignore their arguments, so Left, Top, Right and Bottom stay 0;
        /// WPF stores the given lengths.
        /// </summary>
        public Thickness(double uniformLength) { }
        public Thickness(double left, double top, double right, double bottom) { }
        public double Bottom { get; set; }
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
    }
    public enum VerticalAlignment : int
    {
        Top = unchecked((int)0),
        Center = unchecked((int)1),
        Bottom = unchecked((int)2),
        Stretch = unchecked((int)3),
    }
    public class Window : global::System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// WPF's Close raises Closing and then Closed; here neither event is raised.
        /// </summary>
        public void Close() { }
        public event global::System.EventHandler Closed;
        public event global::System.ComponentModel.CancelEventHandler Closing;
        public event global::System.EventHandler ContentRendered;
        /// <summary>
        /// WPF throws when DialogResult is set on a window not shown with ShowDialog, and setting
        /// it closes a dialog. Here the value is only stored.
        /// </summary>
        public global::System.Nullable<bool> DialogResult { get; set; }
        public void DragMove() { }
        public bool IsActive { get; set; }
        public double Left { get; set; }
        protected virtual void OnClosed(global::System.EventArgs e) { }
        public global::System.Windows.Window Owner { get; set; }
        public global::System.Windows.ResizeMode ResizeMode { get; set; }
        public void Show() { }
        /// <summary>
        /// WPF blocks until the window closes and returns DialogResult; here the result is null
        /// whatever DialogResult holds.
        /// </summary>
        public global::System.Nullable<bool> ShowDialog() { return default; }
        public global::System.Windows.SizeToContent SizeToContent { get; set; }
        public string Title { get; set; }
        public double Top { get; set; }
        public global::System.Windows.WindowStartupLocation WindowStartupLocation { get; set; }
        public Window() { }
    }
    public class WindowCollection : global::System.Collections.ObjectModel.Collection<object>
    {
        public WindowCollection() { }
    }
    public enum WindowStartupLocation : int
    {
        Manual = unchecked((int)0),
        CenterScreen = unchecked((int)1),
        CenterOwner = unchecked((int)2),
    }
}
namespace System.Windows.Controls
{
    public class BooleanToVisibilityConverter
    {
        public BooleanToVisibilityConverter() { }
        /// <summary>
        /// WPF's converter returns Visible or Collapsed for a bool; here the result is null.
        /// </summary>
        public object Convert(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture) { return default; }
    }
    public class Border : global::System.Windows.Controls.Decorator
    {
        public global::System.Windows.Media.Brush Background { get; set; }
        public static readonly global::System.Windows.DependencyProperty BackgroundProperty = new global::System.Windows.DependencyProperty();
        public global::System.Windows.Media.Brush BorderBrush { get; set; }
        public static readonly global::System.Windows.DependencyProperty BorderBrushProperty = new global::System.Windows.DependencyProperty();
        public global::System.Windows.Thickness BorderThickness { get; set; }
        public global::System.Windows.CornerRadius CornerRadius { get; set; }
        public Border() { }
    }
    public class Button : global::System.Windows.Controls.Primitives.ButtonBase
    {
        public bool IsCancel { get; set; }
        public bool IsDefault { get; set; }
        public Button() { }
    }
    public class CheckBox : global::System.Windows.Controls.Primitives.ToggleButton
    {
        public CheckBox() { }
    }
    public class ColumnDefinition : global::System.Windows.Controls.DefinitionBase
    {
        public ColumnDefinition() { }
    }
    public class ColumnDefinitionCollection : global::System.Collections.ObjectModel.Collection<global::System.Windows.Controls.ColumnDefinition>
    {
        public ColumnDefinitionCollection() { }
    }
    public class ComboBox : global::System.Windows.Controls.Primitives.Selector
    {
        public ComboBox() { }
    }
    public class ComboBoxItem : global::System.Windows.Controls.ListBoxItem
    {
        public ComboBoxItem() { }
    }
    public class ContentControl : global::System.Windows.Controls.Control
    {
        public object Content { get; set; }
        public static readonly global::System.Windows.DependencyProperty ContentProperty = new global::System.Windows.DependencyProperty();
        public ContentControl() { }
    }
    public class ContentPresenter : global::System.Windows.FrameworkElement
    {
        public ContentPresenter() { }
    }
    public class Control : global::System.Windows.FrameworkElement
    {
        public global::System.Windows.Media.Brush Background { get; set; }
        public static readonly global::System.Windows.DependencyProperty BackgroundProperty = new global::System.Windows.DependencyProperty();
        public global::System.Windows.Media.Brush BorderBrush { get; set; }
        public global::System.Windows.Thickness BorderThickness { get; set; }
        public global::System.Windows.Media.FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public global::System.Windows.Media.Brush Foreground { get; set; }
        public static readonly global::System.Windows.DependencyProperty ForegroundProperty = new global::System.Windows.DependencyProperty();
        public global::System.Windows.HorizontalAlignment HorizontalContentAlignment { get; set; }
        public event global::System.Windows.Input.MouseButtonEventHandler MouseDoubleClick;
        public global::System.Windows.Thickness Padding { get; set; }
        public int TabIndex { get; set; }
        public global::System.Windows.Controls.ControlTemplate Template { get; set; }
        public global::System.Windows.VerticalAlignment VerticalContentAlignment { get; set; }
        public Control() { }
    }
    public class ControlTemplate : global::System.Windows.FrameworkTemplate
    {
        public ControlTemplate(global::System.Type targetType) { }
        public ControlTemplate() { }
    }
    public class DataGrid : global::System.Windows.Controls.Primitives.MultiSelector
    {
        public bool AutoGenerateColumns { get; set; }
        public bool BeginEdit() { return default; }
        public bool CanUserAddRows { get; set; }
        public bool CanUserDeleteRows { get; set; }
        public bool CanUserReorderColumns { get; set; }
        public event global::System.EventHandler<global::System.Windows.Controls.DataGridCellEditEndingEventArgs> CellEditEnding;
        public global::System.Windows.Style CellStyle { get; set; }
        /// <summary>
        /// WPF makes Columns and SelectedCells get-only and never null; here both are null until
        /// assigned.
        /// </summary>
        public global::System.Collections.ObjectModel.ObservableCollection<global::System.Windows.Controls.DataGridColumn> Columns { get; set; }
        public bool CommitEdit() { return default; }
        public bool IsReadOnly { get; set; }
        public event global::System.EventHandler<global::System.Windows.Controls.DataGridRowEventArgs> LoadingRow;
        protected virtual void OnItemsSourceChanged(global::System.Collections.IEnumerable oldValue, global::System.Collections.IEnumerable newValue) { }
        public event global::System.EventHandler<global::System.Windows.Controls.DataGridPreparingCellForEditEventArgs> PreparingCellForEdit;
        public void ScrollIntoView(object item, global::System.Windows.Controls.DataGridColumn column) { }
        public void ScrollIntoView(object item) { }
        public global::System.Collections.Generic.IList<global::System.Windows.Controls.DataGridCellInfo> SelectedCells { get; set; }
        public global::System.Windows.Controls.DataGridSelectionUnit SelectionUnit { get; set; }
        public DataGrid() { }
    }
    public class DataGridBoundColumn : global::System.Windows.Controls.DataGridColumn
    {
        public virtual global::System.Windows.Data.BindingBase Binding { get; set; }
        public global::System.Windows.Style EditingElementStyle { get; set; }
        public DataGridBoundColumn() { }
    }
    public class DataGridCell : global::System.Windows.Controls.ContentControl
    {
        public static readonly global::System.Windows.RoutedEvent SelectedEvent = new global::System.Windows.RoutedEvent();
        public DataGridCell() { }
    }
    public class DataGridCellEditEndingEventArgs : global::System.EventArgs
    {
        public bool Cancel { get; set; }
        public global::System.Windows.Controls.DataGridColumn Column { get; set; }
        public global::System.Windows.FrameworkElement EditingElement { get; set; }
        public DataGridCellEditEndingEventArgs() { }
    }
    public struct DataGridCellInfo
    {
        public global::System.Windows.Controls.DataGridColumn Column { get; set; }
        public object Item { get; set; }
    }
    public class DataGridCheckBoxColumn : global::System.Windows.Controls.DataGridBoundColumn
    {
        public DataGridCheckBoxColumn() { }
    }
    public class DataGridColumn : global::System.Windows.DependencyObject
    {
        public int DisplayIndex { get; set; }
        public global::System.Windows.FrameworkElement GetCellContent(object dataItem) { return default; }
        public object Header { get; set; }
        public bool IsReadOnly { get; set; }
        public string SortMemberPath { get; set; }
        public global::System.Windows.Visibility Visibility { get; set; }
        public global::System.Windows.Controls.DataGridLength Width { get; set; }
        public DataGridColumn() { }
    }
    public struct DataGridLength
    {
        public DataGridLength(double value, global::System.Windows.Controls.DataGridLengthUnitType type) { }
    }
    public enum DataGridLengthUnitType : int
    {
        Auto = unchecked((int)0),
        Pixel = unchecked((int)1),
        SizeToCells = unchecked((int)2),
        SizeToHeader = unchecked((int)3),
        Star = unchecked((int)4),
    }
    public class DataGridPreparingCellForEditEventArgs : global::System.EventArgs
    {
        public global::System.Windows.Controls.DataGridColumn Column { get; set; }
        public global::System.Windows.FrameworkElement EditingElement { get; set; }
        public global::System.Windows.Controls.DataGridRow Row { get; set; }
        public DataGridPreparingCellForEditEventArgs() { }
    }
    public class DataGridRow : global::System.Windows.Controls.Control
    {
        /// <summary>
        /// WPF returns the row's index or -1; here it is always 0.
        /// </summary>
        public int GetIndex() { return default; }
        public object Item { get; set; }
        public DataGridRow() { }
    }
    public class DataGridRowEventArgs : global::System.EventArgs
    {
        public global::System.Windows.Controls.DataGridRow Row { get; set; }
        public DataGridRowEventArgs() { }
    }
    public enum DataGridSelectionUnit : int
    {
        Cell = unchecked((int)0),
        FullRow = unchecked((int)1),
        CellOrRowHeader = unchecked((int)2),
    }
    public class DataGridTextColumn : global::System.Windows.Controls.DataGridBoundColumn
    {
        public double FontSize { get; set; }
        public DataGridTextColumn() { }
    }
    public class DatePicker : global::System.Windows.Controls.Control
    {
        public global::System.Nullable<global::System.DateTime> SelectedDate { get; set; }
        public event global::System.EventHandler<global::System.Windows.Controls.SelectionChangedEventArgs> SelectedDateChanged;
        public string Text { get; set; }
        public DatePicker() { }
    }
    public class Decorator : global::System.Windows.FrameworkElement
    {
        public virtual global::System.Windows.UIElement Child { get; set; }
        public Decorator() { }
    }
    public class DefinitionBase : global::System.Windows.FrameworkContentElement
    {
        public DefinitionBase() { }
    }
    public enum Dock : int
    {
        Left = unchecked((int)0),
        Top = unchecked((int)1),
        Right = unchecked((int)2),
        Bottom = unchecked((int)3),
    }
    public class DockPanel : global::System.Windows.Controls.Panel
    {
        public static void SetDock(global::System.Windows.UIElement element, global::System.Windows.Controls.Dock dock) { }
        public DockPanel() { }
    }
    public class Grid : global::System.Windows.Controls.Panel
    {
        private global::System.Windows.Controls.ColumnDefinitionCollection _ColumnDefinitions;
        public global::System.Windows.Controls.ColumnDefinitionCollection ColumnDefinitions { get => _ColumnDefinitions ?? (_ColumnDefinitions = new global::System.Windows.Controls.ColumnDefinitionCollection()); set => _ColumnDefinitions = value; }
        private global::System.Windows.Controls.RowDefinitionCollection _RowDefinitions;
        public global::System.Windows.Controls.RowDefinitionCollection RowDefinitions { get => _RowDefinitions ?? (_RowDefinitions = new global::System.Windows.Controls.RowDefinitionCollection()); set => _RowDefinitions = value; }
        public static void SetColumnSpan(global::System.Windows.UIElement element, int value) { }
        public static void SetRow(global::System.Windows.UIElement element, int value) { }
        public static void SetRowSpan(global::System.Windows.UIElement element, int value) { }
        public Grid() { }
    }
    public class GroupBox : global::System.Windows.Controls.HeaderedContentControl
    {
        public GroupBox() { }
    }
    public class HeaderedContentControl : global::System.Windows.Controls.ContentControl
    {
        public object Header { get; set; }
        public HeaderedContentControl() { }
    }
    public class HeaderedItemsControl : global::System.Windows.Controls.ItemsControl
    {
        public HeaderedItemsControl() { }
    }
    public class Image : global::System.Windows.FrameworkElement
    {
        public global::System.Windows.Media.ImageSource Source { get; set; }
        public Image() { }
    }
    public class ItemCollection : global::System.Collections.ObjectModel.Collection<object>
    {
        public new object this[int index] { get => base[index]; set => base[index] = value; }
        public ItemCollection() { }
    }
    public class ItemContainerGenerator
    {
        public global::System.Windows.DependencyObject ContainerFromIndex(int index) { return default; }
        public ItemContainerGenerator() { }
    }
    public class ItemsControl : global::System.Windows.Controls.Control
    {
        public string DisplayMemberPath { get; set; }
        /// <summary>
        /// WPF gives every ItemsControl a non-null generator; here it is null unless set.
        /// </summary>
        public global::System.Windows.Controls.ItemContainerGenerator ItemContainerGenerator { get; set; }
        private global::System.Windows.Controls.ItemCollection _Items;
        /// <summary>
        /// WPF keeps Items in step with ItemsSource and throws on edits to Items while ItemsSource
        /// is set; here the two are unrelated and Items always accepts changes.
        /// </summary>
        public global::System.Windows.Controls.ItemCollection Items { get => _Items ?? (_Items = new global::System.Windows.Controls.ItemCollection()); set => _Items = value; }
        public global::System.Collections.IEnumerable ItemsSource { get; set; }
        public global::System.Windows.DataTemplate ItemTemplate { get; set; }
        public ItemsControl() { }
    }
    public class Label : global::System.Windows.Controls.ContentControl
    {
        public Label() { }
    }
    public class ListBox : global::System.Windows.Controls.Primitives.Selector
    {
        /// <summary>
        /// WPF makes SelectedItems get-only and never null; here it is null until assigned.
        /// </summary>
        public global::System.Collections.IList SelectedItems { get; set; }
        public void UnselectAll() { }
        public ListBox() { }
    }
    public class ListBoxItem : global::System.Windows.Controls.ContentControl
    {
        public ListBoxItem() { }
    }
    public class MenuItem : global::System.Windows.Controls.HeaderedItemsControl
    {
        public event global::System.Windows.RoutedEventHandler Click;
        public static readonly global::System.Windows.RoutedEvent ClickEvent = new global::System.Windows.RoutedEvent();
        public MenuItem() { }
    }
    public enum Orientation : int
    {
        Horizontal = unchecked((int)0),
        Vertical = unchecked((int)1),
    }
    public class Panel : global::System.Windows.FrameworkElement
    {
        private global::System.Windows.Controls.UIElementCollection _Children;
        public global::System.Windows.Controls.UIElementCollection Children { get => _Children ?? (_Children = new global::System.Windows.Controls.UIElementCollection()); set => _Children = value; }
        public Panel() { }
    }
    public class PasswordBox : global::System.Windows.Controls.Control
    {
        /// <summary>
        /// WPF starts Password, TextBox.Text and TextBlock.Text as empty strings; here they start
        /// as null.
        /// </summary>
        public string Password { get; set; }
        public PasswordBox() { }
    }
    public class PrintDialog
    {
        public PrintDialog() { }
        public void PrintDocument(global::System.Windows.Documents.DocumentPaginator documentPaginator, string description) { }
        public global::System.Nullable<bool> ShowDialog() { return default; }
    }
    public class ProgressBar : global::System.Windows.Controls.Primitives.RangeBase
    {
        public ProgressBar() { }
    }
    public class RadioButton : global::System.Windows.Controls.Primitives.ToggleButton
    {
        public RadioButton() { }
    }
    public class RowDefinition : global::System.Windows.Controls.DefinitionBase
    {
        public RowDefinition() { }
    }
    public class RowDefinitionCollection : global::System.Collections.ObjectModel.Collection<global::System.Windows.Controls.RowDefinition>
    {
        public RowDefinitionCollection() { }
    }
    public class ScrollViewer : global::System.Windows.Controls.ContentControl
    {
        public ScrollViewer() { }
    }
    public class SelectionChangedEventArgs : global::System.Windows.RoutedEventArgs
    {
        public global::System.Collections.IList RemovedItems { get; set; }
        public SelectionChangedEventArgs() { }
    }
    public delegate void SelectionChangedEventHandler(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e);
    public class StackPanel : global::System.Windows.Controls.Panel
    {
        public global::System.Windows.Controls.Orientation Orientation { get; set; }
        public StackPanel() { }
    }
    public class TabControl : global::System.Windows.Controls.Primitives.Selector
    {
        public TabControl() { }
    }
    public class TabItem : global::System.Windows.Controls.HeaderedContentControl
    {
        public TabItem() { }
    }
    public class TextBlock : global::System.Windows.FrameworkElement
    {
        public global::System.Windows.FontStyle FontStyle { get; set; }
        public global::System.Windows.FontWeight FontWeight { get; set; }
        public global::System.Windows.Media.Brush Foreground { get; set; }
        public string Text { get; set; }
        public global::System.Windows.TextWrapping TextWrapping { get; set; }
        public TextBlock() { }
    }
    public class TextBox : global::System.Windows.Controls.Primitives.TextBoxBase
    {
        public int CaretIndex { get; set; }
        public int MaxLength { get; set; }
        public static readonly global::System.Windows.DependencyProperty MaxLengthProperty = new global::System.Windows.DependencyProperty();
        public int SelectionStart { get; set; }
        public string Text { get; set; }
        public static readonly global::System.Windows.DependencyProperty TextProperty = new global::System.Windows.DependencyProperty();
        public TextBox() { }
    }
    public class TextChangedEventArgs : global::System.Windows.RoutedEventArgs
    {
        public TextChangedEventArgs() { }
    }
    public delegate void TextChangedEventHandler(object sender, global::System.Windows.Controls.TextChangedEventArgs e);
    public class ToolTip : global::System.Windows.Controls.ContentControl
    {
        public ToolTip() { }
    }
    public static class ToolTipService
    {
        public static readonly global::System.Windows.DependencyProperty ShowDurationProperty = new global::System.Windows.DependencyProperty();
    }
    public class UIElementCollection : global::System.Collections.ObjectModel.Collection<object>
    {
        public new virtual int Add(global::System.Windows.UIElement element) { base.Add(element); return Count - 1; }
        public new virtual global::System.Collections.IEnumerator GetEnumerator() { return base.GetEnumerator(); }
        public UIElementCollection() { }
    }
    public class UserControl : global::System.Windows.Controls.ContentControl
    {
        public UserControl() { }
    }
    public class WrapPanel : global::System.Windows.Controls.Panel
    {
        public WrapPanel() { }
    }
}
namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : global::System.Windows.Controls.ContentControl
    {
        public event global::System.Windows.RoutedEventHandler Click;
        public ButtonBase() { }
    }
    public class DataGridCellsPresenter : global::System.Windows.Controls.ItemsControl
    {
        public DataGridCellsPresenter() { }
    }
    public class MultiSelector : global::System.Windows.Controls.Primitives.Selector
    {
        public void UnselectAll() { }
        public MultiSelector() { }
    }
    public enum PlacementMode : int
    {
        Absolute = unchecked((int)0),
        Relative = unchecked((int)1),
        Bottom = unchecked((int)2),
        Center = unchecked((int)3),
        Right = unchecked((int)4),
        AbsolutePoint = unchecked((int)5),
        RelativePoint = unchecked((int)6),
        Mouse = unchecked((int)7),
        MousePoint = unchecked((int)8),
        Left = unchecked((int)9),
        Top = unchecked((int)10),
        Custom = unchecked((int)11),
    }
    public class Popup : global::System.Windows.FrameworkElement
    {
        public global::System.Windows.UIElement Child { get; set; }
        public bool IsOpen { get; set; }
        public global::System.Windows.Controls.Primitives.PlacementMode Placement { get; set; }
        public global::System.Windows.UIElement PlacementTarget { get; set; }
        public bool StaysOpen { get; set; }
        public Popup() { }
    }
    public class RangeBase : global::System.Windows.Controls.Control
    {
        public double Value { get; set; }
        public static readonly global::System.Windows.DependencyProperty ValueProperty = new global::System.Windows.DependencyProperty();
        public RangeBase() { }
    }
    public class Selector : global::System.Windows.Controls.ItemsControl
    {
        /// <summary>
        /// WPF starts SelectedIndex at -1 and keeps it in step with SelectedItem, SelectedValue and
        /// Items. Here it starts at 0 and the four are independent.
        /// </summary>
        public int SelectedIndex { get; set; }
        public object SelectedItem { get; set; }
        public object SelectedValue { get; set; }
        public string SelectedValuePath { get; set; }
        public static readonly global::System.Windows.DependencyProperty SelectedValueProperty = new global::System.Windows.DependencyProperty();
        public event global::System.Windows.Controls.SelectionChangedEventHandler SelectionChanged;
        public Selector() { }
    }
    public class TextBoxBase : global::System.Windows.Controls.Control
    {
        protected virtual void OnTextChanged(global::System.Windows.Controls.TextChangedEventArgs e) { }
        public void ScrollToEnd() { }
        public event global::System.Windows.Controls.TextChangedEventHandler TextChanged;
        public TextBoxBase() { }
    }
    public class ToggleButton : global::System.Windows.Controls.Primitives.ButtonBase
    {
        public event global::System.Windows.RoutedEventHandler Checked;
        /// <summary>
        /// WPF starts IsChecked at false and raises Checked and Unchecked when it changes; here it
        /// starts as null and setting it raises nothing.
        /// </summary>
        public global::System.Nullable<bool> IsChecked { get; set; }
        public static readonly global::System.Windows.DependencyProperty IsCheckedProperty = new global::System.Windows.DependencyProperty();
        public event global::System.Windows.RoutedEventHandler Unchecked;
        public ToggleButton() { }
    }
    public class UniformGrid : global::System.Windows.Controls.Panel
    {
        public UniformGrid() { }
    }
}
namespace System.Windows.Data
{
    public class Binding : global::System.Windows.Data.BindingBase
    {
        public Binding() { }
        public Binding(string path) { }
        public global::System.Windows.Data.IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public global::System.Windows.Data.BindingMode Mode { get; set; }
        public bool NotifyOnSourceUpdated { get; set; }
        public global::System.Windows.PropertyPath Path { get; set; }
        public object Source { get; set; }
        public global::System.Windows.Data.UpdateSourceTrigger UpdateSourceTrigger { get; set; }
    }
    public class BindingBase : global::System.Windows.Markup.MarkupExtension
    {
        public BindingBase() { }
    }
    public class BindingExpression : global::System.Windows.Data.BindingExpressionBase
    {
        public object ResolvedSource { get; set; }
        public BindingExpression() { }
    }
    public class BindingExpressionBase : global::System.Windows.Expression
    {
        public virtual void UpdateSource() { }
        public virtual void UpdateTarget() { }
        public BindingExpressionBase() { }
    }
    public enum BindingMode : int
    {
        TwoWay = unchecked((int)0),
        OneWay = unchecked((int)1),
        OneTime = unchecked((int)2),
        OneWayToSource = unchecked((int)3),
        Default = unchecked((int)4),
    }
    public static class BindingOperations
    {
        public static global::System.Windows.Data.BindingExpressionBase SetBinding(global::System.Windows.DependencyObject target, global::System.Windows.DependencyProperty dp, global::System.Windows.Data.BindingBase binding) { return default; }
    }
    public class CollectionView : global::System.Windows.Threading.DispatcherObject
    {
        public virtual int Count { get; set; }
        public virtual void Refresh() { }
        private global::System.ComponentModel.SortDescriptionCollection _SortDescriptions;
        public virtual global::System.ComponentModel.SortDescriptionCollection SortDescriptions { get => _SortDescriptions ?? (_SortDescriptions = new global::System.ComponentModel.SortDescriptionCollection()); set => _SortDescriptions = value; }
        public CollectionView() { }
    }
    public class CollectionViewSource : global::System.Windows.DependencyObject
    {
        /// <summary>
        /// WPF returns a view for any non-null collection; here the result is null.
        /// </summary>
        public static global::System.ComponentModel.ICollectionView GetDefaultView(object source) { return default; }
        public CollectionViewSource() { }
    }
    public class DataTransferEventArgs : global::System.Windows.RoutedEventArgs
    {
        public DataTransferEventArgs() { }
    }
    public interface IValueConverter
    {
        object Convert(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture);
        object ConvertBack(object value, global::System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture);
    }
    public class PropertyGroupDescription : global::System.ComponentModel.GroupDescription
    {
        public PropertyGroupDescription(string propertyName) { }
        public PropertyGroupDescription() { }
    }
    public enum UpdateSourceTrigger : int
    {
        Default = unchecked((int)0),
        PropertyChanged = unchecked((int)1),
        LostFocus = unchecked((int)2),
        Explicit = unchecked((int)3),
    }
}
namespace System.Windows.Documents
{
    public class Block : global::System.Windows.Documents.TextElement
    {
        public global::System.Windows.Media.Brush BorderBrush { get; set; }
        public global::System.Windows.Thickness BorderThickness { get; set; }
        public global::System.Windows.Thickness Margin { get; set; }
        public Block() { }
    }
    public class BlockCollection : global::System.Windows.Documents.TextElementCollection<global::System.Windows.Documents.Block>
    {
        public BlockCollection() { }
    }
    public class FlowDocument : global::System.Windows.FrameworkContentElement
    {
        private global::System.Windows.Documents.BlockCollection _Blocks;
        public global::System.Windows.Documents.BlockCollection Blocks { get => _Blocks ?? (_Blocks = new global::System.Windows.Documents.BlockCollection()); set => _Blocks = value; }
        public double ColumnWidth { get; set; }
        public global::System.Windows.Thickness PagePadding { get; set; }
        public FlowDocument() { }
    }
    public class Hyperlink : global::System.Windows.Documents.Span
    {
        public global::System.Uri NavigateUri { get; set; }
        public event global::System.Windows.Navigation.RequestNavigateEventHandler RequestNavigate;
        public Hyperlink() { }
    }
    public class Inline : global::System.Windows.Documents.TextElement
    {
        public Inline() { }
    }
    public class InlineCollection : global::System.Windows.Documents.TextElementCollection<global::System.Windows.Documents.Inline>
    {
        public InlineCollection() { }
    }
    public class Paragraph : global::System.Windows.Documents.Block
    {
        public Paragraph(global::System.Windows.Documents.Inline inline) { Inlines.Add(inline); }
        public Paragraph() { }
        public global::System.Windows.Documents.InlineCollection Inlines { get; } = new global::System.Windows.Documents.InlineCollection();
    }
    public class Run : global::System.Windows.Documents.Inline
    {
        public Run(string text) { Text = text; }
        public Run() { }
        public string Text { get; set; }
    }
    public class Span : global::System.Windows.Documents.Inline
    {
        public Span() { }
    }
    public class Table : global::System.Windows.Documents.Block
    {
        public double CellSpacing { get; set; }
        private global::System.Windows.Documents.TableColumnCollection _Columns;
        public global::System.Windows.Documents.TableColumnCollection Columns { get => _Columns ?? (_Columns = new global::System.Windows.Documents.TableColumnCollection()); set => _Columns = value; }
        private global::System.Windows.Documents.TableRowGroupCollection _RowGroups;
        public global::System.Windows.Documents.TableRowGroupCollection RowGroups { get => _RowGroups ?? (_RowGroups = new global::System.Windows.Documents.TableRowGroupCollection()); set => _RowGroups = value; }
        public Table() { }
    }
    public class TableCell : global::System.Windows.Documents.TextElement
    {
        public TableCell(global::System.Windows.Documents.Block blockItem) { Blocks.Add(blockItem); }
        public TableCell() { }
        public global::System.Windows.Documents.BlockCollection Blocks { get; } = new global::System.Windows.Documents.BlockCollection();
        public global::System.Windows.Media.Brush BorderBrush { get; set; }
        public static readonly global::System.Windows.DependencyProperty BorderBrushProperty = new global::System.Windows.DependencyProperty();
        public global::System.Windows.Thickness BorderThickness { get; set; }
        public static readonly global::System.Windows.DependencyProperty BorderThicknessProperty = new global::System.Windows.DependencyProperty();
        /// <summary>
        /// WPF starts ColumnSpan at 1; here it starts at 0.
        /// </summary>
        public int ColumnSpan { get; set; }
        public global::System.Windows.Thickness Padding { get; set; }
        public static readonly global::System.Windows.DependencyProperty PaddingProperty = new global::System.Windows.DependencyProperty();
        public global::System.Windows.TextAlignment TextAlignment { get; set; }
        public static readonly global::System.Windows.DependencyProperty TextAlignmentProperty = new global::System.Windows.DependencyProperty();
    }
    public class TableCellCollection : global::System.Collections.ObjectModel.Collection<global::System.Windows.Documents.TableCell>
    {
        public TableCellCollection() { }
    }
    public class TableColumn : global::System.Windows.FrameworkContentElement
    {
        public TableColumn() { }
        public global::System.Windows.GridLength Width { get; set; }
    }
    public class TableColumnCollection : global::System.Collections.ObjectModel.Collection<global::System.Windows.Documents.TableColumn>
    {
        public TableColumnCollection() { }
    }
    public class TableRow : global::System.Windows.Documents.TextElement
    {
        public TableRow() { }
        private global::System.Windows.Documents.TableCellCollection _Cells;
        public global::System.Windows.Documents.TableCellCollection Cells { get => _Cells ?? (_Cells = new global::System.Windows.Documents.TableCellCollection()); set => _Cells = value; }
    }
    public class TableRowCollection : global::System.Collections.ObjectModel.Collection<global::System.Windows.Documents.TableRow>
    {
        public new global::System.Windows.Documents.TableRow this[int index] { get => base[index]; set => base[index] = value; }
        public TableRowCollection() { }
    }
    public class TableRowGroup : global::System.Windows.Documents.TextElement
    {
        public TableRowGroup() { }
        private global::System.Windows.Documents.TableRowCollection _Rows;
        public global::System.Windows.Documents.TableRowCollection Rows { get => _Rows ?? (_Rows = new global::System.Windows.Documents.TableRowCollection()); set => _Rows = value; }
    }
    public class TableRowGroupCollection : global::System.Collections.ObjectModel.Collection<global::System.Windows.Documents.TableRowGroup>
    {
        public TableRowGroupCollection() { }
    }
    public class TextElement : global::System.Windows.FrameworkContentElement
    {
        public global::System.Windows.Media.Brush Background { get; set; }
        public double FontSize { get; set; }
        public static readonly global::System.Windows.DependencyProperty FontSizeProperty = new global::System.Windows.DependencyProperty();
        public global::System.Windows.FontWeight FontWeight { get; set; }
        public TextElement() { }
    }
    public class TextElementCollection<TextElementType> : global::System.Collections.ObjectModel.Collection<object>
    {
        public new void Add(TextElementType item) { base.Add(item); }
        public TextElementCollection() { }
    }
}
namespace System.Windows.Interop
{
    public class WindowInteropHelper
    {
        public WindowInteropHelper(global::System.Windows.Window window) { }
        public global::System.IntPtr Handle { get; set; }
        public WindowInteropHelper() { }
    }
}
namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
    public class XamlReader
    {
        /// <summary>
        /// WPF parses the XAML and returns the built object tree; here nothing is read and the
        /// result is null.
        /// </summary>
        public static object Load(global::System.Xml.XmlReader reader) { return default; }
        public XamlReader() { }
    }
}
namespace System.Windows.Navigation
{
    public class RequestNavigateEventArgs : global::System.Windows.RoutedEventArgs
    {
        public global::System.Uri Uri { get; set; }
        public RequestNavigateEventArgs() { }
    }
    public delegate void RequestNavigateEventHandler(object sender, global::System.Windows.Navigation.RequestNavigateEventArgs e);
}
