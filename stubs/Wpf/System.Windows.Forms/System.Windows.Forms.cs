// Stand-in for WPF's System.Windows.Forms assembly, for the net10 tests only: WPF does not run on Linux.
// It declares the types and members the program names, with their real signatures and no UI: nothing is
// drawn or shown, the dispatcher does not run UI work, and methods return default values. Properties keep
// what is set, and dependency properties keep their values per object.
#pragma warning disable
namespace System.Windows.Forms
{
    public class Application
    {
        public Application() { }
    }
    public class CommonDialog : global::System.ComponentModel.Component
    {
        public global::System.Windows.Forms.DialogResult ShowDialog() { return default; }
        public CommonDialog() { }
    }
    public enum DialogResult : int
    {
        None = unchecked((int)0),
        OK = unchecked((int)1),
        Cancel = unchecked((int)2),
        Abort = unchecked((int)3),
        Retry = unchecked((int)4),
        Ignore = unchecked((int)5),
        Yes = unchecked((int)6),
        No = unchecked((int)7),
    }
    public class FolderBrowserDialog : global::System.Windows.Forms.CommonDialog
    {
        public FolderBrowserDialog() { }
        public string SelectedPath { get; set; }
    }
    public class Screen
    {
        public static global::System.Windows.Forms.Screen FromHandle(global::System.IntPtr hwnd) { return default; }
        public global::System.Drawing.Rectangle WorkingArea { get; set; }
        public Screen() { }
    }
}
