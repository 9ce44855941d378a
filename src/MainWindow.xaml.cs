using System;
using AeccGeoidTool;

namespace PPK;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// How latitudes and longitudes are shown (Utilities.FormatAngle).
    /// </summary>
    public static DegreeFormats DegreeFormat { get; set; } = DegreeFormats.Dms;

    /// <summary>
    /// The geoid of the heights read in; null is the ellipsoid.
    /// </summary>
    public static GeoidModelFile SourceGeoid { get; set; }

    /// <summary>
    /// The geoid of the drawing's elevations.
    /// </summary>
    public static GeoidModelFile TargetGeoid { get; set; }

    /// <summary>
    /// The time zone that local times are shown in.
    /// </summary>
    public static TimeZoneInfo TimeZone { get; set; } = TimeZoneInfo.Local;

    public MainWindow()
    {
        InitializeComponent();
    }
}
