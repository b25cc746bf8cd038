// Runtime-only stand-in for WPF's WindowsFormsIntegration, which Mono does not have (see ../PresentationFramework).
// Windows Forms hosts keep an ElementHost field; the type stands here so they load. It hosts nothing.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Forms.Integration
{
    public class ElementHost : Control
    {
    }
}
