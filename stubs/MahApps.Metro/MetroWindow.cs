// Stand-in for MahApps.Metro (not served by the package registry here): only the window class
// that the views derive from, with no member beyond those of System.Windows.Window.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : System.Windows.Window
    {
    }
}
