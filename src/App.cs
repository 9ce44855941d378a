using System.Windows;

namespace PPK
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application
    {
    }
}
