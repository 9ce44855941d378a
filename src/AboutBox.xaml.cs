/*
 * Shows the assembly's title and version in the about box and opens clicked hyperlinks outside the
 * application.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace PPK;

public partial class AboutBox
{
    public AboutBox()
    {
        InitializeComponent();
        var assembly = Assembly.GetExecutingAssembly();
        // If the title attribute is absent, the text starts with an empty string, so only a space
        // and the version show.
        ProductInfo.Text = $"{assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title} {assembly.GetName().Version}";
    }

    //==========================================================================================

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute lets the system's default handler open the URI rather than running it as
        // a program.
        Process.Start(new ProcessStartInfo(e.Uri.ToString()) {UseShellExecute = true});
    }
}
