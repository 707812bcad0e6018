// Stand-in for WPF's WindowsBase assembly, for the net10 tests only: WPF does not run on Linux.
// It declares the types and members the program names, with their real signatures and no UI: nothing is
// drawn or shown, the dispatcher does not run UI work, and methods return default values. Properties keep
// what is set, and dependency properties keep their values per object.
#pragma warning disable
namespace System.ComponentModel
{
    public class CurrentChangingEventArgs : global::System.EventArgs
    {
        public CurrentChangingEventArgs() { }
    }
    public delegate void CurrentChangingEventHandler(object sender, global::System.ComponentModel.CurrentChangingEventArgs e);
    public class GroupDescription
    {
        public GroupDescription() { }
    }
    public interface ICollectionView : global::System.Collections.IEnumerable, global::System.Collections.Specialized.INotifyCollectionChanged
    {
        bool CanFilter { get; }
        bool CanGroup { get; }
        bool CanSort { get; }
        bool Contains(object item);
        global::System.Globalization.CultureInfo Culture { get; set; }
        event global::System.EventHandler CurrentChanged;
        event global::System.ComponentModel.CurrentChangingEventHandler CurrentChanging;
        object CurrentItem { get; }
        int CurrentPosition { get; }
        global::System.IDisposable DeferRefresh();
        global::System.Predicate<object> Filter { get; set; }
        global::System.Collections.ObjectModel.ObservableCollection<global::System.ComponentModel.GroupDescription> GroupDescriptions { get; }
        global::System.Collections.ObjectModel.ReadOnlyObservableCollection<object> Groups { get; }
        bool IsCurrentAfterLast { get; }
        bool IsCurrentBeforeFirst { get; }
        bool IsEmpty { get; }
        bool MoveCurrentTo(object item);
        bool MoveCurrentToFirst();
        bool MoveCurrentToLast();
        bool MoveCurrentToNext();
        bool MoveCurrentToPosition(int position);
        bool MoveCurrentToPrevious();
        void Refresh();
        global::System.ComponentModel.SortDescriptionCollection SortDescriptions { get; }
        global::System.Collections.IEnumerable SourceCollection { get; }
    }
    public struct SortDescription
    {
        public SortDescription(string propertyName, global::System.ComponentModel.ListSortDirection direction) { }
    }
    public class SortDescriptionCollection : global::System.Collections.ObjectModel.Collection<global::System.ComponentModel.SortDescription>
    {
        public SortDescriptionCollection() { }
    }
}
namespace System.Windows
{
    public delegate object CoerceValueCallback(global::System.Windows.DependencyObject d, object baseValue);
    public class DependencyObject : global::System.Windows.Threading.DispatcherObject
    {
        private readonly global::System.Collections.Generic.Dictionary<global::System.Windows.DependencyProperty, object> values = new global::System.Collections.Generic.Dictionary<global::System.Windows.DependencyProperty, object>();
        /// <summary>
        /// Empty in this stub, whereas WPF re-runs the property's coerce callback and updates the
        /// effective value.
        /// </summary>
        public void CoerceValue(global::System.Windows.DependencyProperty dp) { }
        public object GetValue(global::System.Windows.DependencyProperty dp) { return values.TryGetValue(dp, out var v) ? v : dp?.DefaultValue; }
        /// <summary>
        /// Stores the value directly, with no type check, coercion or change callback; WPF throws
        /// for a value of the wrong type and calls the property's PropertyChangedCallback when the
        /// value changes.
        /// </summary>
        public void SetValue(global::System.Windows.DependencyProperty dp, object value) { values[dp] = value; }
        public DependencyObject() { }
    }
    public class DependencyProperty
    {
        public string Name { get; set; }
        public global::System.Type PropertyType { get; set; }
        public global::System.Windows.PropertyMetadata DefaultMetadata { get; set; }
        internal object DefaultValue => DefaultMetadata?.DefaultValue ?? (PropertyType != null && PropertyType.IsValueType ? global::System.Activator.CreateInstance(PropertyType) : null);
        /// <summary>
        /// Ignores its arguments here, so GetValue keeps using the registered default; WPF gives
        /// the named type and its subclasses the new metadata.
        /// </summary>
        public void OverrideMetadata(global::System.Type forType, global::System.Windows.PropertyMetadata typeMetadata) { }
        /// <summary>
        /// Registers nothing and ignores ownerType, so registering the same name twice on one owner
        /// succeeds here, where WPF throws ArgumentException.
        /// </summary>
        public static global::System.Windows.DependencyProperty Register(string name, global::System.Type propertyType, global::System.Type ownerType) { return new global::System.Windows.DependencyProperty { Name = name, PropertyType = propertyType, DefaultMetadata = null }; }
        public static global::System.Windows.DependencyProperty Register(string name, global::System.Type propertyType, global::System.Type ownerType, global::System.Windows.PropertyMetadata typeMetadata) { return new global::System.Windows.DependencyProperty { Name = name, PropertyType = propertyType, DefaultMetadata = typeMetadata }; }
        public static global::System.Windows.DependencyProperty RegisterAttached(string name, global::System.Type propertyType, global::System.Type ownerType, global::System.Windows.PropertyMetadata defaultMetadata) { return new global::System.Windows.DependencyProperty { Name = name, PropertyType = propertyType, DefaultMetadata = defaultMetadata }; }
        public DependencyProperty() { }
    }
    public struct DependencyPropertyChangedEventArgs
    {
        public object NewValue { get; set; }
        public object OldValue { get; set; }
        public global::System.Windows.DependencyProperty Property { get; set; }
    }
    public delegate void DependencyPropertyChangedEventHandler(object sender, global::System.Windows.DependencyPropertyChangedEventArgs e);
    public class Expression
    {
        public Expression() { }
    }
    public class Freezable : global::System.Windows.DependencyObject
    {
        public Freezable() { }
    }
    public struct Int32Rect
    {
        public static global::System.Windows.Int32Rect Empty { get; set; }
    }
    public struct Point
    {
        public Point(double x, double y) { }
    }
    public delegate void PropertyChangedCallback(global::System.Windows.DependencyObject d, global::System.Windows.DependencyPropertyChangedEventArgs e);
    public class PropertyMetadata
    {
        public object DefaultValue { get; set; }
        /// <summary>
        /// The callback is dropped here, so it is never called, unlike WPF, which calls it when the
        /// property's value changes.
        /// </summary>
        public PropertyMetadata(global::System.Windows.PropertyChangedCallback propertyChangedCallback) { }
        public PropertyMetadata() { }
        /// <summary>
        /// Keeps only the default value and drops the callback, which WPF would call on each
        /// change.
        /// </summary>
        public PropertyMetadata(object defaultValue, global::System.Windows.PropertyChangedCallback propertyChangedCallback) { DefaultValue = defaultValue; }
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
    }
    public struct Rect
    {
        /// <summary>
        /// Ignores its arguments, so new Rect(1, 2, 3, 4) reads back X, Y, Width and Height as 0;
        /// WPF stores them and throws for a negative width or height.
        /// </summary>
        public Rect(double x, double y, double width, double height) { }
        public double Height { get; set; }
        public bool IsEmpty { get; set; }
        public double Width { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }
    public struct Size
    {
        /// <summary>
        /// Ignores its arguments, so Width and Height stay 0; WPF stores them and throws for
        /// negative values.
        /// </summary>
        public Size(double width, double height) { }
        public double Height { get; set; }
        public double Width { get; set; }
    }
}
namespace System.Windows.Input
{
    public enum Key : int
    {
        None = unchecked((int)0),
        Cancel = unchecked((int)1),
        Back = unchecked((int)2),
        Tab = unchecked((int)3),
        LineFeed = unchecked((int)4),
        Clear = unchecked((int)5),
        Return = unchecked((int)6),
        Enter = unchecked((int)6),
        Pause = unchecked((int)7),
        Capital = unchecked((int)8),
        CapsLock = unchecked((int)8),
        KanaMode = unchecked((int)9),
        HangulMode = unchecked((int)9),
        JunjaMode = unchecked((int)10),
        FinalMode = unchecked((int)11),
        HanjaMode = unchecked((int)12),
        KanjiMode = unchecked((int)12),
        Escape = unchecked((int)13),
        ImeConvert = unchecked((int)14),
        ImeNonConvert = unchecked((int)15),
        ImeAccept = unchecked((int)16),
        ImeModeChange = unchecked((int)17),
        Space = unchecked((int)18),
        Prior = unchecked((int)19),
        PageUp = unchecked((int)19),
        Next = unchecked((int)20),
        PageDown = unchecked((int)20),
        End = unchecked((int)21),
        Home = unchecked((int)22),
        Left = unchecked((int)23),
        Up = unchecked((int)24),
        Right = unchecked((int)25),
        Down = unchecked((int)26),
        Select = unchecked((int)27),
        Print = unchecked((int)28),
        Execute = unchecked((int)29),
        Snapshot = unchecked((int)30),
        PrintScreen = unchecked((int)30),
        Insert = unchecked((int)31),
        Delete = unchecked((int)32),
        Help = unchecked((int)33),
        D0 = unchecked((int)34),
        D1 = unchecked((int)35),
        D2 = unchecked((int)36),
        D3 = unchecked((int)37),
        D4 = unchecked((int)38),
        D5 = unchecked((int)39),
        D6 = unchecked((int)40),
        D7 = unchecked((int)41),
        D8 = unchecked((int)42),
        D9 = unchecked((int)43),
        A = unchecked((int)44),
        B = unchecked((int)45),
        C = unchecked((int)46),
        D = unchecked((int)47),
        E = unchecked((int)48),
        F = unchecked((int)49),
        G = unchecked((int)50),
        H = unchecked((int)51),
        I = unchecked((int)52),
        J = unchecked((int)53),
        K = unchecked((int)54),
        L = unchecked((int)55),
        M = unchecked((int)56),
        N = unchecked((int)57),
        O = unchecked((int)58),
        P = unchecked((int)59),
        Q = unchecked((int)60),
        R = unchecked((int)61),
        S = unchecked((int)62),
        T = unchecked((int)63),
        U = unchecked((int)64),
        V = unchecked((int)65),
        W = unchecked((int)66),
        X = unchecked((int)67),
        Y = unchecked((int)68),
        Z = unchecked((int)69),
        LWin = unchecked((int)70),
        RWin = unchecked((int)71),
        Apps = unchecked((int)72),
        Sleep = unchecked((int)73),
        NumPad0 = unchecked((int)74),
        NumPad1 = unchecked((int)75),
        NumPad2 = unchecked((int)76),
        NumPad3 = unchecked((int)77),
        NumPad4 = unchecked((int)78),
        NumPad5 = unchecked((int)79),
        NumPad6 = unchecked((int)80),
        NumPad7 = unchecked((int)81),
        NumPad8 = unchecked((int)82),
        NumPad9 = unchecked((int)83),
        Multiply = unchecked((int)84),
        Add = unchecked((int)85),
        Separator = unchecked((int)86),
        Subtract = unchecked((int)87),
        Decimal = unchecked((int)88),
        Divide = unchecked((int)89),
        F1 = unchecked((int)90),
        F2 = unchecked((int)91),
        F3 = unchecked((int)92),
        F4 = unchecked((int)93),
        F5 = unchecked((int)94),
        F6 = unchecked((int)95),
        F7 = unchecked((int)96),
        F8 = unchecked((int)97),
        F9 = unchecked((int)98),
        F10 = unchecked((int)99),
        F11 = unchecked((int)100),
        F12 = unchecked((int)101),
        F13 = unchecked((int)102),
        F14 = unchecked((int)103),
        F15 = unchecked((int)104),
        F16 = unchecked((int)105),
        F17 = unchecked((int)106),
        F18 = unchecked((int)107),
        F19 = unchecked((int)108),
        F20 = unchecked((int)109),
        F21 = unchecked((int)110),
        F22 = unchecked((int)111),
        F23 = unchecked((int)112),
        F24 = unchecked((int)113),
        NumLock = unchecked((int)114),
        Scroll = unchecked((int)115),
        LeftShift = unchecked((int)116),
        RightShift = unchecked((int)117),
        LeftCtrl = unchecked((int)118),
        RightCtrl = unchecked((int)119),
        LeftAlt = unchecked((int)120),
        RightAlt = unchecked((int)121),
        BrowserBack = unchecked((int)122),
        BrowserForward = unchecked((int)123),
        BrowserRefresh = unchecked((int)124),
        BrowserStop = unchecked((int)125),
        BrowserSearch = unchecked((int)126),
        BrowserFavorites = unchecked((int)127),
        BrowserHome = unchecked((int)128),
        VolumeMute = unchecked((int)129),
        VolumeDown = unchecked((int)130),
        VolumeUp = unchecked((int)131),
        MediaNextTrack = unchecked((int)132),
        MediaPreviousTrack = unchecked((int)133),
        MediaStop = unchecked((int)134),
        MediaPlayPause = unchecked((int)135),
        LaunchMail = unchecked((int)136),
        SelectMedia = unchecked((int)137),
        LaunchApplication1 = unchecked((int)138),
        LaunchApplication2 = unchecked((int)139),
        Oem1 = unchecked((int)140),
        OemSemicolon = unchecked((int)140),
        OemPlus = unchecked((int)141),
        OemComma = unchecked((int)142),
        OemMinus = unchecked((int)143),
        OemPeriod = unchecked((int)144),
        Oem2 = unchecked((int)145),
        OemQuestion = unchecked((int)145),
        Oem3 = unchecked((int)146),
        OemTilde = unchecked((int)146),
        AbntC1 = unchecked((int)147),
        AbntC2 = unchecked((int)148),
        Oem4 = unchecked((int)149),
        OemOpenBrackets = unchecked((int)149),
        Oem5 = unchecked((int)150),
        OemPipe = unchecked((int)150),
        Oem6 = unchecked((int)151),
        OemCloseBrackets = unchecked((int)151),
        Oem7 = unchecked((int)152),
        OemQuotes = unchecked((int)152),
        Oem8 = unchecked((int)153),
        Oem102 = unchecked((int)154),
        OemBackslash = unchecked((int)154),
        ImeProcessed = unchecked((int)155),
        System = unchecked((int)156),
        OemAttn = unchecked((int)157),
        DbeAlphanumeric = unchecked((int)157),
        OemFinish = unchecked((int)158),
        DbeKatakana = unchecked((int)158),
        OemCopy = unchecked((int)159),
        DbeHiragana = unchecked((int)159),
        OemAuto = unchecked((int)160),
        DbeSbcsChar = unchecked((int)160),
        OemEnlw = unchecked((int)161),
        DbeDbcsChar = unchecked((int)161),
        OemBackTab = unchecked((int)162),
        DbeRoman = unchecked((int)162),
        Attn = unchecked((int)163),
        DbeNoRoman = unchecked((int)163),
        CrSel = unchecked((int)164),
        DbeEnterWordRegisterMode = unchecked((int)164),
        ExSel = unchecked((int)165),
        DbeEnterImeConfigureMode = unchecked((int)165),
        EraseEof = unchecked((int)166),
        DbeFlushString = unchecked((int)166),
        Play = unchecked((int)167),
        DbeCodeInput = unchecked((int)167),
        Zoom = unchecked((int)168),
        DbeNoCodeInput = unchecked((int)168),
        NoName = unchecked((int)169),
        DbeDetermineString = unchecked((int)169),
        Pa1 = unchecked((int)170),
        DbeEnterDialogConversionMode = unchecked((int)170),
        OemClear = unchecked((int)171),
        DeadCharProcessed = unchecked((int)172),
    }
    public enum ModifierKeys : int
    {
        None = unchecked((int)0),
        Alt = unchecked((int)1),
        Control = unchecked((int)2),
        Shift = unchecked((int)4),
        Windows = unchecked((int)8),
    }
}
namespace System.Windows.Markup
{
    public class InternalTypeHelper
    {
        public InternalTypeHelper() { }
    }
}
namespace System.Windows.Media
{
    public struct Matrix
    {
        public double M11 { get; set; }
    }
}
namespace System.Windows.Threading
{
    public class Dispatcher
    {
        /// <summary>
        /// Never runs the callback here, while WPF runs it synchronously on the dispatcher's
        /// thread.
        /// </summary>
        public void Invoke(global::System.Action callback) { }
        /// <summary>
        /// Returns default(TResult) without calling the callback; WPF returns the callback's
        /// result.
        /// </summary>
        public TResult Invoke<TResult>(global::System.Func<TResult> callback) { return default; }
        public object Invoke(global::System.Windows.Threading.DispatcherPriority priority, global::System.Delegate method) { return default; }
        public Dispatcher() { }
    }
    public class DispatcherEventArgs : global::System.EventArgs
    {
        public DispatcherEventArgs() { }
    }
    public class DispatcherObject
    {
        private global::System.Windows.Threading.Dispatcher _Dispatcher;
        /// <summary>
        /// Each object lazily gets its own new Dispatcher here, whereas in WPF an object takes the
        /// dispatcher of the thread that created it.
        /// </summary>
        public global::System.Windows.Threading.Dispatcher Dispatcher { get => _Dispatcher ?? (_Dispatcher = new global::System.Windows.Threading.Dispatcher()); set => _Dispatcher = value; }
        public DispatcherObject() { }
    }
    public enum DispatcherPriority : int
    {
        Invalid = unchecked((int)-1),
        Inactive = unchecked((int)0),
        SystemIdle = unchecked((int)1),
        ApplicationIdle = unchecked((int)2),
        ContextIdle = unchecked((int)3),
        Background = unchecked((int)4),
        Input = unchecked((int)5),
        Loaded = unchecked((int)6),
        Render = unchecked((int)7),
        DataBind = unchecked((int)8),
        Normal = unchecked((int)9),
        Send = unchecked((int)10),
    }
    public class DispatcherTimer
    {
        public DispatcherTimer() { }
        public global::System.TimeSpan Interval { get; set; }
        /// <summary>
        /// Starts nothing, so Tick is never raised in this stub; WPF raises it each Interval once
        /// started.
        /// </summary>
        public void Start() { }
        public void Stop() { }
        public event global::System.EventHandler Tick;
    }
    public class DispatcherUnhandledExceptionEventArgs : global::System.Windows.Threading.DispatcherEventArgs
    {
        public global::System.Exception Exception { get; set; }
        public bool Handled { get; set; }
        public DispatcherUnhandledExceptionEventArgs() { }
    }
    public delegate void DispatcherUnhandledExceptionEventHandler(object sender, global::System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e);
}
