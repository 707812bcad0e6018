// Stand-in for WPF's PresentationCore assembly, for the net10 tests only: WPF does not run on Linux.
// It declares the types and members the program names, with their real signatures and no UI: nothing is
// drawn or shown, the dispatcher does not run UI work, and methods return default values. Properties keep
// what is set, and dependency properties keep their values per object.
#pragma warning disable
namespace System.Windows
{
    /// <summary>
    /// SetText does nothing in this stub, while WPF puts the text on the system clipboard and
    /// throws ArgumentNullException for null text.
    /// </summary>
    public static class Clipboard
    {
        public static void SetText(string text) { }
    }
    public class ContentElement : global::System.Windows.DependencyObject
    {
        public ContentElement() { }
    }
    public static class DataFormats
    {
        /// <summary>
        /// FileDrop is null here, while in WPF it is the string "FileDrop".
        /// </summary>
        public static readonly string FileDrop;
    }
    public class DragEventArgs : global::System.Windows.RoutedEventArgs
    {
        public global::System.Windows.IDataObject Data { get; set; }
        public DragEventArgs() { }
    }
    public delegate void DragEventHandler(object sender, global::System.Windows.DragEventArgs e);
    public struct Duration
    {
        /// <summary>
        /// The constructor and op_Implicit ignore the span here and give a default Duration, while
        /// WPF keeps the span as the duration's length.
        /// </summary>
        public Duration(global::System.TimeSpan timeSpan) { }
        public static global::System.Windows.Duration op_Implicit(global::System.TimeSpan timeSpan) { return default; }
    }
    public struct FontStyle
    {
    }
    /// <summary>
    /// Italic and Normal are the same default value here unless set, so a comparison cannot tell
    /// them apart, while WPF returns distinct styles; FontWeights below behaves the same way.
    /// </summary>
    public static class FontStyles
    {
        public static global::System.Windows.FontStyle Italic { get; set; }
        public static global::System.Windows.FontStyle Normal { get; set; }
    }
    public struct FontWeight
    {
    }
    public static class FontWeights
    {
        public static global::System.Windows.FontWeight Bold { get; set; }
        public static global::System.Windows.FontWeight Light { get; set; }
        public static global::System.Windows.FontWeight Normal { get; set; }
    }
    public interface IDataObject
    {
        object GetData(string format);
        object GetData(global::System.Type format);
        object GetData(string format, bool autoConvert);
        bool GetDataPresent(string format);
        bool GetDataPresent(global::System.Type format);
        bool GetDataPresent(string format, bool autoConvert);
        string[] GetFormats();
        string[] GetFormats(bool autoConvert);
        void SetData(object data);
        void SetData(string format, object data);
        void SetData(global::System.Type format, object data);
        void SetData(string format, object data, bool autoConvert);
    }
    public interface IInputElement
    {
        void AddHandler(global::System.Windows.RoutedEvent routedEvent, global::System.Delegate handler);
        bool CaptureMouse();
        bool CaptureStylus();
        bool Focus();
        bool Focusable { get; set; }
        event global::System.Windows.Input.KeyboardFocusChangedEventHandler GotKeyboardFocus;
        event global::System.Windows.Input.MouseEventHandler GotMouseCapture;
        event global::System.Windows.Input.StylusEventHandler GotStylusCapture;
        bool IsEnabled { get; }
        bool IsKeyboardFocused { get; }
        bool IsKeyboardFocusWithin { get; }
        bool IsMouseCaptured { get; }
        bool IsMouseDirectlyOver { get; }
        bool IsMouseOver { get; }
        bool IsStylusCaptured { get; }
        bool IsStylusDirectlyOver { get; }
        bool IsStylusOver { get; }
        event global::System.Windows.Input.KeyEventHandler KeyDown;
        event global::System.Windows.Input.KeyEventHandler KeyUp;
        event global::System.Windows.Input.KeyboardFocusChangedEventHandler LostKeyboardFocus;
        event global::System.Windows.Input.MouseEventHandler LostMouseCapture;
        event global::System.Windows.Input.StylusEventHandler LostStylusCapture;
        event global::System.Windows.Input.MouseEventHandler MouseEnter;
        event global::System.Windows.Input.MouseEventHandler MouseLeave;
        event global::System.Windows.Input.MouseButtonEventHandler MouseLeftButtonDown;
        event global::System.Windows.Input.MouseButtonEventHandler MouseLeftButtonUp;
        event global::System.Windows.Input.MouseEventHandler MouseMove;
        event global::System.Windows.Input.MouseButtonEventHandler MouseRightButtonDown;
        event global::System.Windows.Input.MouseButtonEventHandler MouseRightButtonUp;
        event global::System.Windows.Input.MouseWheelEventHandler MouseWheel;
        event global::System.Windows.Input.KeyboardFocusChangedEventHandler PreviewGotKeyboardFocus;
        event global::System.Windows.Input.KeyEventHandler PreviewKeyDown;
        event global::System.Windows.Input.KeyEventHandler PreviewKeyUp;
        event global::System.Windows.Input.KeyboardFocusChangedEventHandler PreviewLostKeyboardFocus;
        event global::System.Windows.Input.MouseButtonEventHandler PreviewMouseLeftButtonDown;
        event global::System.Windows.Input.MouseButtonEventHandler PreviewMouseLeftButtonUp;
        event global::System.Windows.Input.MouseEventHandler PreviewMouseMove;
        event global::System.Windows.Input.MouseButtonEventHandler PreviewMouseRightButtonDown;
        event global::System.Windows.Input.MouseButtonEventHandler PreviewMouseRightButtonUp;
        event global::System.Windows.Input.MouseWheelEventHandler PreviewMouseWheel;
        event global::System.Windows.Input.StylusButtonEventHandler PreviewStylusButtonDown;
        event global::System.Windows.Input.StylusButtonEventHandler PreviewStylusButtonUp;
        event global::System.Windows.Input.StylusDownEventHandler PreviewStylusDown;
        event global::System.Windows.Input.StylusEventHandler PreviewStylusInAirMove;
        event global::System.Windows.Input.StylusEventHandler PreviewStylusInRange;
        event global::System.Windows.Input.StylusEventHandler PreviewStylusMove;
        event global::System.Windows.Input.StylusEventHandler PreviewStylusOutOfRange;
        event global::System.Windows.Input.StylusSystemGestureEventHandler PreviewStylusSystemGesture;
        event global::System.Windows.Input.StylusEventHandler PreviewStylusUp;
        event global::System.Windows.Input.TextCompositionEventHandler PreviewTextInput;
        void RaiseEvent(global::System.Windows.RoutedEventArgs e);
        void ReleaseMouseCapture();
        void ReleaseStylusCapture();
        void RemoveHandler(global::System.Windows.RoutedEvent routedEvent, global::System.Delegate handler);
        event global::System.Windows.Input.StylusButtonEventHandler StylusButtonDown;
        event global::System.Windows.Input.StylusButtonEventHandler StylusButtonUp;
        event global::System.Windows.Input.StylusDownEventHandler StylusDown;
        event global::System.Windows.Input.StylusEventHandler StylusEnter;
        event global::System.Windows.Input.StylusEventHandler StylusInAirMove;
        event global::System.Windows.Input.StylusEventHandler StylusInRange;
        event global::System.Windows.Input.StylusEventHandler StylusLeave;
        event global::System.Windows.Input.StylusEventHandler StylusMove;
        event global::System.Windows.Input.StylusEventHandler StylusOutOfRange;
        event global::System.Windows.Input.StylusSystemGestureEventHandler StylusSystemGesture;
        event global::System.Windows.Input.StylusEventHandler StylusUp;
        event global::System.Windows.Input.TextCompositionEventHandler TextInput;
    }
    public class PresentationSource : global::System.Windows.Threading.DispatcherObject
    {
        public global::System.Windows.Media.CompositionTarget CompositionTarget { get; set; }
        /// <summary>
        /// FromVisual always returns null in this stub, while WPF returns the source of a visual
        /// that is connected to one.
        /// </summary>
        public static global::System.Windows.PresentationSource FromVisual(global::System.Windows.Media.Visual visual) { return default; }
        public PresentationSource() { }
    }
    public class RoutedEvent
    {
        public RoutedEvent() { }
    }
    public class RoutedEventArgs : global::System.EventArgs
    {
        /// <summary>
        /// The routed event passed in is dropped here, whereas WPF keeps it as the args'
        /// RoutedEvent.
        /// </summary>
        public RoutedEventArgs(global::System.Windows.RoutedEvent routedEvent) { }
        public RoutedEventArgs() { }
        public bool Handled { get; set; }
        public object OriginalSource { get; set; }
    }
    public delegate void RoutedEventHandler(object sender, global::System.Windows.RoutedEventArgs e);
    public enum SizeToContent : int
    {
        Manual = unchecked((int)0),
        Width = unchecked((int)1),
        Height = unchecked((int)2),
        WidthAndHeight = unchecked((int)3),
    }
    public enum TextAlignment : int
    {
        Left = unchecked((int)0),
        Right = unchecked((int)1),
        Center = unchecked((int)2),
        Justify = unchecked((int)3),
    }
    public enum TextWrapping : int
    {
        WrapWithOverflow = unchecked((int)0),
        NoWrap = unchecked((int)1),
        Wrap = unchecked((int)2),
    }
    public class UIElement : global::System.Windows.Media.Visual
    {
        /// <summary>
        /// AddHandler, RaiseEvent, BeginAnimation and UpdateLayout do nothing here and no event of
        /// this class is ever raised, while WPF calls handlers along the route, runs animations and
        /// lays out the element.
        /// </summary>
        public void AddHandler(global::System.Windows.RoutedEvent routedEvent, global::System.Delegate handler) { }
        public void BeginAnimation(global::System.Windows.DependencyProperty dp, global::System.Windows.Media.Animation.AnimationTimeline animation, global::System.Windows.Media.Animation.HandoffBehavior handoffBehavior) { }
        public void BeginAnimation(global::System.Windows.DependencyProperty dp, global::System.Windows.Media.Animation.AnimationTimeline animation) { }
        private global::System.Windows.Input.CommandBindingCollection _CommandBindings;
        public global::System.Windows.Input.CommandBindingCollection CommandBindings { get => _CommandBindings ?? (_CommandBindings = new global::System.Windows.Input.CommandBindingCollection()); set => _CommandBindings = value; }
        public event global::System.Windows.DragEventHandler Drop;
        /// <summary>
        /// Focus always returns false here, while WPF moves keyboard focus and returns true when it
        /// succeeds.
        /// </summary>
        public bool Focus() { return default; }
        public bool Focusable { get; set; }
        /// <summary>
        /// IsEnabled and IsHitTestVisible start false and Opacity starts at 0 here, while WPF
        /// starts them at true and 1; IsVisible is settable and false until set, while WPF computes
        /// it and makes it read-only.
        /// </summary>
        public bool IsEnabled { get; set; }
        public bool IsHitTestVisible { get; set; }
        public bool IsVisible { get; set; }
        public event global::System.Windows.DependencyPropertyChangedEventHandler IsVisibleChanged;
        public event global::System.Windows.Input.KeyEventHandler KeyDown;
        public static readonly global::System.Windows.RoutedEvent LostFocusEvent = new global::System.Windows.RoutedEvent();
        public event global::System.Windows.Input.KeyboardFocusChangedEventHandler LostKeyboardFocus;
        public static readonly global::System.Windows.RoutedEvent LostKeyboardFocusEvent = new global::System.Windows.RoutedEvent();
        public event global::System.Windows.Input.MouseButtonEventHandler MouseDown;
        public event global::System.Windows.Input.MouseButtonEventHandler MouseLeftButtonDown;
        public double Opacity { get; set; }
        public global::System.Windows.Media.Brush OpacityMask { get; set; }
        public static readonly global::System.Windows.DependencyProperty OpacityProperty = new global::System.Windows.DependencyProperty();
        public event global::System.Windows.Input.MouseButtonEventHandler PreviewMouseDown;
        public event global::System.Windows.Input.TextCompositionEventHandler PreviewTextInput;
        public static readonly global::System.Windows.RoutedEvent PreviewTextInputEvent = new global::System.Windows.RoutedEvent();
        public void RaiseEvent(global::System.Windows.RoutedEventArgs e) { }
        public bool SnapsToDevicePixels { get; set; }
        public void UpdateLayout() { }
        public global::System.Windows.Visibility Visibility { get; set; }
        public static readonly global::System.Windows.DependencyProperty VisibilityProperty = new global::System.Windows.DependencyProperty();
        public UIElement() { }
    }
    public class UIPropertyMetadata : global::System.Windows.PropertyMetadata
    {
        public UIPropertyMetadata() { }
    }
    public enum Visibility : global::System.Byte
    {
        Visible = unchecked((global::System.Byte)0),
        Hidden = unchecked((global::System.Byte)1),
        Collapsed = unchecked((global::System.Byte)2),
    }
}
namespace System.Windows.Documents
{
    public class DocumentPaginator
    {
        public DocumentPaginator() { }
    }
    public interface IDocumentPaginatorSource
    {
        global::System.Windows.Documents.DocumentPaginator DocumentPaginator { get; }
    }
}
namespace System.Windows.Input
{
    public class CommandBinding
    {
        public CommandBinding(global::System.Windows.Input.ICommand command, global::System.Windows.Input.ExecutedRoutedEventHandler executed) { }
        public CommandBinding() { }
    }
    public class CommandBindingCollection : global::System.Collections.ObjectModel.Collection<object>
    {
        public new int Add(global::System.Windows.Input.CommandBinding commandBinding) { base.Add(commandBinding); return Count - 1; }
        public CommandBindingCollection() { }
    }
    public class Cursor
    {
        public Cursor() { }
    }
    public static class Cursors
    {
        /// <summary>
        /// Wait is null unless set in this stub, while WPF gives the busy cursor.
        /// </summary>
        public static global::System.Windows.Input.Cursor Wait { get; set; }
    }
    public class ExecutedRoutedEventArgs : global::System.Windows.RoutedEventArgs
    {
        public ExecutedRoutedEventArgs() { }
    }
    public delegate void ExecutedRoutedEventHandler(object sender, global::System.Windows.Input.ExecutedRoutedEventArgs e);
    public class InputEventArgs : global::System.Windows.RoutedEventArgs
    {
        public InputEventArgs() { }
    }
    public class InputGesture
    {
        public InputGesture() { }
    }
    public class InputGestureCollection : global::System.Collections.ObjectModel.Collection<object>
    {
        public new int Add(global::System.Windows.Input.InputGesture inputGesture) { base.Add(inputGesture); return Count - 1; }
        public InputGestureCollection() { }
    }
    public static class Keyboard
    {
        public static void ClearFocus() { }
        /// <summary>
        /// Focus returns null and IsKeyDown gives false for every key here, while WPF moves focus
        /// to the element and reads the real key state.
        /// </summary>
        public static global::System.Windows.IInputElement Focus(global::System.Windows.IInputElement element) { return default; }
        public static bool IsKeyDown(global::System.Windows.Input.Key key) { return default; }
    }
    public class KeyboardEventArgs : global::System.Windows.Input.InputEventArgs
    {
        public KeyboardEventArgs() { }
    }
    public class KeyboardFocusChangedEventArgs : global::System.Windows.Input.KeyboardEventArgs
    {
        public KeyboardFocusChangedEventArgs() { }
    }
    public delegate void KeyboardFocusChangedEventHandler(object sender, global::System.Windows.Input.KeyboardFocusChangedEventArgs e);
    public class KeyEventArgs : global::System.Windows.Input.KeyboardEventArgs
    {
        public KeyEventArgs() { }
    }
    public delegate void KeyEventHandler(object sender, global::System.Windows.Input.KeyEventArgs e);
    public class KeyGesture : global::System.Windows.Input.InputGesture
    {
        /// <summary>
        /// Any key and modifiers are accepted and ignored here, while WPF throws
        /// NotSupportedException for gestures it cannot use, such as a letter key with no modifier.
        /// </summary>
        public KeyGesture(global::System.Windows.Input.Key key) { }
        public KeyGesture(global::System.Windows.Input.Key key, global::System.Windows.Input.ModifierKeys modifiers) { }
        public KeyGesture() { }
    }
    public static class Mouse
    {
        public static global::System.Windows.Input.Cursor OverrideCursor { get; set; }
    }
    public enum MouseButton : int
    {
        Left = unchecked((int)0),
        Middle = unchecked((int)1),
        Right = unchecked((int)2),
        XButton1 = unchecked((int)3),
        XButton2 = unchecked((int)4),
    }
    public class MouseButtonEventArgs : global::System.Windows.Input.MouseEventArgs
    {
        public global::System.Windows.Input.MouseButton ChangedButton { get; set; }
        public MouseButtonEventArgs() { }
    }
    public delegate void MouseButtonEventHandler(object sender, global::System.Windows.Input.MouseButtonEventArgs e);
    public class MouseEventArgs : global::System.Windows.Input.InputEventArgs
    {
        public MouseEventArgs() { }
    }
    public delegate void MouseEventHandler(object sender, global::System.Windows.Input.MouseEventArgs e);
    public class MouseWheelEventArgs : global::System.Windows.Input.MouseEventArgs
    {
        public MouseWheelEventArgs() { }
    }
    public delegate void MouseWheelEventHandler(object sender, global::System.Windows.Input.MouseWheelEventArgs e);
    public class RoutedCommand
    {
        public RoutedCommand() { }
        private global::System.Windows.Input.InputGestureCollection _InputGestures;
        public global::System.Windows.Input.InputGestureCollection InputGestures { get => _InputGestures ?? (_InputGestures = new global::System.Windows.Input.InputGestureCollection()); set => _InputGestures = value; }
    }
    public class StylusButtonEventArgs : global::System.Windows.Input.StylusEventArgs
    {
        public StylusButtonEventArgs() { }
    }
    public delegate void StylusButtonEventHandler(object sender, global::System.Windows.Input.StylusButtonEventArgs e);
    public class StylusDownEventArgs : global::System.Windows.Input.StylusEventArgs
    {
        public StylusDownEventArgs() { }
    }
    public delegate void StylusDownEventHandler(object sender, global::System.Windows.Input.StylusDownEventArgs e);
    public class StylusEventArgs : global::System.Windows.Input.InputEventArgs
    {
        public StylusEventArgs() { }
    }
    public delegate void StylusEventHandler(object sender, global::System.Windows.Input.StylusEventArgs e);
    public class StylusSystemGestureEventArgs : global::System.Windows.Input.StylusEventArgs
    {
        public StylusSystemGestureEventArgs() { }
    }
    public delegate void StylusSystemGestureEventHandler(object sender, global::System.Windows.Input.StylusSystemGestureEventArgs e);
    public class TextCompositionEventArgs : global::System.Windows.Input.InputEventArgs
    {
        public string Text { get; set; }
        public TextCompositionEventArgs() { }
    }
    public delegate void TextCompositionEventHandler(object sender, global::System.Windows.Input.TextCompositionEventArgs e);
}
namespace System.Windows.Interop
{
    public static class Imaging
    {
        /// <summary>
        /// Returns null here without reading the handle, while WPF builds a bitmap from it.
        /// </summary>
        public static global::System.Windows.Media.Imaging.BitmapSource CreateBitmapSourceFromHBitmap(global::System.IntPtr bitmap, global::System.IntPtr palette, global::System.Windows.Int32Rect sourceRect, global::System.Windows.Media.Imaging.BitmapSizeOptions sizeOptions) { return default; }
    }
}
namespace System.Windows.Markup
{
    public class XmlLanguage
    {
        /// <summary>
        /// GetLanguage returns null here, while WPF returns the language for the tag.
        /// </summary>
        public static global::System.Windows.Markup.XmlLanguage GetLanguage(string ietfLanguageTag) { return default; }
        public XmlLanguage() { }
    }
}
namespace System.Windows.Media
{
    public class Brush : global::System.Windows.Media.Animation.Animatable
    {
        public Brush() { }
    }
    public class BrushConverter : global::System.ComponentModel.TypeConverter
    {
        public BrushConverter() { }
    }
    public class Brushes
    {
        /// <summary>
        /// Every brush here is null until set, while WPF returns a frozen SolidColorBrush of the
        /// named colour.
        /// </summary>
        public static global::System.Windows.Media.SolidColorBrush Bisque { get; set; }
        public static global::System.Windows.Media.SolidColorBrush Black { get; set; }
        public static global::System.Windows.Media.SolidColorBrush Chartreuse { get; set; }
        public static global::System.Windows.Media.SolidColorBrush DarkSalmon { get; set; }
        public static global::System.Windows.Media.SolidColorBrush DodgerBlue { get; set; }
        public static global::System.Windows.Media.SolidColorBrush Gray { get; set; }
        public static global::System.Windows.Media.SolidColorBrush Lavender { get; set; }
        public static global::System.Windows.Media.SolidColorBrush LightGray { get; set; }
        public static global::System.Windows.Media.SolidColorBrush LightYellow { get; set; }
        public static global::System.Windows.Media.SolidColorBrush OrangeRed { get; set; }
        public static global::System.Windows.Media.SolidColorBrush PaleVioletRed { get; set; }
        public static global::System.Windows.Media.SolidColorBrush Plum { get; set; }
        public static global::System.Windows.Media.SolidColorBrush Red { get; set; }
        public static global::System.Windows.Media.SolidColorBrush SlateBlue { get; set; }
        public static global::System.Windows.Media.SolidColorBrush SpringGreen { get; set; }
        public static global::System.Windows.Media.SolidColorBrush Transparent { get; set; }
        public Brushes() { }
    }
    public struct Color
    {
        public global::System.Byte B { get; set; }
        /// <summary>
        /// FromArgb ignores its channels and returns a default colour, while WPF returns a colour
        /// with the given channels; the Colors below are likewise default unless set.
        /// </summary>
        public static global::System.Windows.Media.Color FromArgb(global::System.Byte a, global::System.Byte r, global::System.Byte g, global::System.Byte b) { return default; }
        public global::System.Byte G { get; set; }
        public global::System.Byte R { get; set; }
    }
    public class Colors
    {
        public static global::System.Windows.Media.Color Black { get; set; }
        public static global::System.Windows.Media.Color Green { get; set; }
        public static global::System.Windows.Media.Color LightGray { get; set; }
        public static global::System.Windows.Media.Color Red { get; set; }
        public Colors() { }
    }
    public class CompositionTarget : global::System.Windows.Threading.DispatcherObject
    {
        public virtual global::System.Windows.Media.Matrix TransformFromDevice { get; set; }
        public CompositionTarget() { }
    }
    public class DrawingContext : global::System.Windows.Threading.DispatcherObject
    {
        /// <summary>
        /// Nothing is drawn or recorded here, while WPF renders the geometry with the pushed
        /// transforms.
        /// </summary>
        public virtual void DrawGeometry(global::System.Windows.Media.Brush brush, global::System.Windows.Media.Pen pen, global::System.Windows.Media.Geometry geometry) { }
        public virtual void Pop() { }
        public virtual void PushTransform(global::System.Windows.Media.Transform transform) { }
        public DrawingContext() { }
    }
    public class FontFamily
    {
        public FontFamily(global::System.Uri baseUri, string familyName) { }
        public FontFamily() { }
    }
    public class GeneralTransform : global::System.Windows.Media.Animation.Animatable
    {
        public GeneralTransform() { }
    }
    public class Geometry : global::System.Windows.Media.Animation.Animatable
    {
        public virtual global::System.Windows.Rect Bounds { get; set; }
        public Geometry() { }
    }
    public class GradientBrush : global::System.Windows.Media.Brush
    {
        private global::System.Windows.Media.GradientStopCollection _GradientStops;
        public global::System.Windows.Media.GradientStopCollection GradientStops { get => _GradientStops ?? (_GradientStops = new global::System.Windows.Media.GradientStopCollection()); set => _GradientStops = value; }
        public GradientBrush() { }
    }
    public class GradientStop : global::System.Windows.Media.Animation.Animatable
    {
        /// <summary>
        /// The colour and offset are dropped here, as are the arguments of SolidColorBrush,
        /// ScaleTransform and TranslateTransform below, while WPF stores them on the new object.
        /// </summary>
        public GradientStop(global::System.Windows.Media.Color color, double offset) { }
        public GradientStop() { }
    }
    public class GradientStopCollection : global::System.Collections.ObjectModel.Collection<global::System.Windows.Media.GradientStop>
    {
        public GradientStopCollection() { }
    }
    public class ImageSource : global::System.Windows.Media.Animation.Animatable
    {
        public ImageSource() { }
    }
    public class LinearGradientBrush : global::System.Windows.Media.GradientBrush
    {
        public global::System.Windows.Point EndPoint { get; set; }
        public global::System.Windows.Point StartPoint { get; set; }
        public LinearGradientBrush() { }
    }
    public class Pen : global::System.Windows.Media.Animation.Animatable
    {
        public Pen() { }
    }
    public class ScaleTransform : global::System.Windows.Media.Transform
    {
        public ScaleTransform(double scaleX, double scaleY) { }
        public ScaleTransform() { }
    }
    public class SolidColorBrush : global::System.Windows.Media.Brush
    {
        public SolidColorBrush(global::System.Windows.Media.Color color) { }
        public global::System.Windows.Media.Color Color { get; set; }
        public SolidColorBrush() { }
    }
    public class Transform : global::System.Windows.Media.GeneralTransform
    {
        public Transform() { }
    }
    public class TranslateTransform : global::System.Windows.Media.Transform
    {
        public TranslateTransform(double offsetX, double offsetY) { }
        public TranslateTransform() { }
    }
    public class Visual : global::System.Windows.DependencyObject
    {
        public Visual() { }
    }
    public static class VisualTreeHelper
    {
        /// <summary>
        /// GetChildrenCount returns 0 and GetChild and GetParent return null here, so walks over
        /// the visual tree find nothing, while WPF returns the real children and parent.
        /// </summary>
        public static global::System.Windows.DependencyObject GetChild(global::System.Windows.DependencyObject reference, int childIndex) { return default; }
        public static int GetChildrenCount(global::System.Windows.DependencyObject reference) { return default; }
        public static global::System.Windows.DependencyObject GetParent(global::System.Windows.DependencyObject reference) { return default; }
    }
}
namespace System.Windows.Media.Animation
{
    public class Animatable : global::System.Windows.Freezable
    {
        public Animatable() { }
    }
    public class AnimationTimeline : global::System.Windows.Media.Animation.Timeline
    {
        public AnimationTimeline() { }
    }
    public class DoubleAnimation : global::System.Windows.Media.Animation.DoubleAnimationBase
    {
        /// <summary>
        /// The values and duration are dropped here and the animation never runs, so Completed is
        /// never raised, while WPF animates from fromValue to toValue over the duration.
        /// </summary>
        public DoubleAnimation(double fromValue, double toValue, global::System.Windows.Duration duration) { }
        public DoubleAnimation() { }
    }
    public class DoubleAnimationBase : global::System.Windows.Media.Animation.AnimationTimeline
    {
        public DoubleAnimationBase() { }
    }
    public enum HandoffBehavior : int
    {
        SnapshotAndReplace = unchecked((int)0),
        Compose = unchecked((int)1),
    }
    public class Timeline : global::System.Windows.Media.Animation.Animatable
    {
        public event global::System.EventHandler Completed;
        public static readonly global::System.Windows.DependencyProperty DesiredFrameRateProperty = new global::System.Windows.DependencyProperty();
        public Timeline() { }
    }
}
namespace System.Windows.Media.Imaging
{
    public class BitmapImage : global::System.Windows.Media.Imaging.BitmapSource
    {
        /// <summary>
        /// The uri is ignored and nothing is loaded here, while WPF loads the image from it.
        /// </summary>
        public BitmapImage(global::System.Uri uriSource) { }
        public BitmapImage() { }
    }
    public class BitmapSizeOptions
    {
        public static global::System.Windows.Media.Imaging.BitmapSizeOptions FromEmptyOptions() { return default; }
        public BitmapSizeOptions() { }
    }
    public class BitmapSource : global::System.Windows.Media.ImageSource
    {
        public BitmapSource() { }
    }
}
