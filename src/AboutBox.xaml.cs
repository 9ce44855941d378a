using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace PPK;

public partial class AboutBox
{
    public AboutBox()
    {
        InitializeComponent();
    }

    //==========================================================================================

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute is needed so the link URI opens in the default browser rather than being
        // run as a file.
        Process.Start(new ProcessStartInfo(e.Uri.ToString()) {UseShellExecute = true});
    }
}
