// Runtime-only stand-in for part of WPF's PresentationFramework, which Mono does not have. Mono resolves the types of a
// class's fields when a method first uses the class, so a view model with a WPF-typed field stops every method that
// creates it. Only such field types stand here; everything that shows WPF still fails when a window is made.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }
}

namespace System.Windows.Controls
{
    public class UserControl
    {
    }
}
