// Stand-in for WPF's System.Xaml assembly, for the net10 tests only: WPF does not run on Linux.
// It declares the types and members the program names, with their real signatures and no UI: nothing is
// drawn or shown, the dispatcher does not run UI work, and methods return default values. Properties keep
// what is set, and dependency properties keep their values per object.
#pragma warning disable
namespace System.Windows.Markup
{
    public interface IComponentConnector
    {
        void Connect(int connectionId, object target);
        void InitializeComponent();
    }
    public class MarkupExtension
    {
        public MarkupExtension() { }
    }
    public class XmlnsDefinitionAttribute : global::System.Attribute
    {
        public XmlnsDefinitionAttribute(string xmlNamespace, string clrNamespace) { }
        public XmlnsDefinitionAttribute() { }
    }
}
