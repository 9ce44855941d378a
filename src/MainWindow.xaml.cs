/*
 * Runs the plug-in's main window: receivers are read from RINEX observation files, and Process
 * turns them through RtkLibTools into points that fill the grid and are drawn as transient
 * graphics. Transformation builds every tool from the drawing's coordinate system, read once in
 * the constructor, and from the public static geoids. Grid columns are rebuilt from the Grid_
 * settings, and each header carries a menu that sets one filter across all points. Filtering and
 * removal only flag points, which stay in Points. Options_Click acts, in a fixed order, on the
 * flags the options dialog raises, then lowers them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using AeccGeoidTool;
using Autodesk.AutoCAD.DatabaseServices;
using Microsoft.Win32;
using PPK.Properties;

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
    /// The geoid of the heights read in; null is the ellipsoid, as RTKLib's heights are.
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

    /// <summary>
    /// Settings.Default is one shared instance, and each use reads the property again, so a value
    /// written into it elsewhere is seen on the next Process, BuildColumns or ReadDegreeFormat.
    /// </summary>
    private readonly Settings _settings = Settings.Default;
    /// <summary>
    /// Built once from the drawing's coordinate system when the window is made; a later change to
    /// the drawing's system reaches neither Transformation nor RinexWindow until a new window is
    /// made.
    /// </summary>
    private readonly GeoCoordinateSystem _gcs;

    /// <summary>
    /// Kept between showings, which keeps its last tab; it only hides.
    /// </summary>
    private OptionsWindow _options;

    public ObservableCollection<RinexFileInformation> Receivers { get; } = new();
    /// <summary>
    /// Process replaces its contents and CalculatePoint appends to it, while removal and filtering
    /// only set flags on its entries.
    /// </summary>
    public PointInformationCollection Points { get; } = new();

    public MainWindow()
    {
        // Must run first, because BuildColumns below uses PointGrid.
        InitializeComponent();
        DataContext = this;
        _gcs = GeoCoordinateSystem.Create(Utilities.GetCsFromDatabase());
        ReadDegreeFormat();
        var library = GeoidModelLibrary.GetGeoidLibrary().Values;
        // Picks the geoid saved by name. When no model matches, the library's first model is used,
        // and null only if the library is empty.
        TargetGeoid = library.FirstOrDefault(m => m.Name == _settings.GeoidModel) ?? library.FirstOrDefault();
        BuildColumns();
    }

    private void ReadDegreeFormat()
    {
        // Enum.TryParse is case-sensitive here and also accepts numeric text, so "1" gives
        // Decimal; unknown or missing text falls back to Dms.
        DegreeFormat = Enum.TryParse(_settings.Grid_DegreeFormat, out DegreeFormats format) ? format : DegreeFormats.Dms;
    }

    /// <summary>
    /// Made as RinexWindow makes it: the drawing's system and the geoids.
    /// </summary>
    private TransformationTools Transformation() => new(_gcs.WktRepresentation, SourceGeoid, TargetGeoid);

    #region Receivers

    private void AddReceiver_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Multiselect = true,
            Filter = "RINEX observation files (*.??o;*.obs;*.rnx)|*.??o;*.obs;*.rnx|All files (*.*)|*.*"
        };
        if (dialog.ShowDialog(this) != true) return;
        foreach (var file in dialog.FileNames)
        {
            // The Base check runs again after each add, so three files picked into an empty list
            // become Base, Rover, Rover. A file that throws adds nothing, does not count, and the
            // loop goes on to the next file.
            try
            {
                // The first receiver is the Base; the ones after it are Rovers until edited.
                Receivers.Add(new RinexFileInformation(file)
                {
                    Role = Receivers.Any(r => r.Role == ReceiverRole.Base) ? ReceiverRole.Rover : ReceiverRole.Base
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{file}: {ex.Message}", Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    private void EditReceiver_Click(object sender, RoutedEventArgs e)
    {
        if (ReceiverList.SelectedItem is not RinexFileInformation receiver) return;
        var dialog = new RinexWindow(receiver, _gcs) {Owner = this, HasData = Points.Count > 0};
        dialog.ShowDialog();
        // The dialog edits the receiver in place; Items.Refresh is needed because
        // RinexFileInformation raises no change notifications.
        ReceiverList.Items.Refresh();
        // 1 Process, 2 Clear the results.
        if (dialog.RebuildFlag == 1)
            Process();
        else if (dialog.RebuildFlag == 2)
            ClearResults();
    }

    /// <summary>
    /// With nothing selected this does nothing; removing a receiver leaves the points already
    /// computed from it.
    /// </summary>
    private void RemoveReceiver_Click(object sender, RoutedEventArgs e)
    {
        if (ReceiverList.SelectedItem is RinexFileInformation receiver)
            Receivers.Remove(receiver);
    }

    #endregion

    #region Processing

    private void Process_Click(object sender, RoutedEventArgs e)
    {
        Process();
    }

    private void Process()
    {
        // A new RtkLibTools is made for each run from the current settings and Transformation, so
        // option changes take effect on the next Process.
        var tools = new RtkLibTools(Transformation())
        {
            ElevationMask = _settings.PPK_ElevationMask,
            Frequency = _settings.PPK_Freq,
            SatSystems = _settings.PPK_SatSystems,
            Interval = _settings.PPK_Interval,
            TimeInterpolation = _settings.PPK_TimeInterpolation,
            ExcludedSats = _settings.PPK_ExcludedSats
        };
        Mouse.OverrideCursor = Cursors.Wait;
        try
        {
            // Numbering starts one above GeometryTools.GetHighestNumber. If this call throws,
            // Points and the drawing keep their earlier results.
            var points = tools.Process(Receivers, GeometryTools.GetHighestNumber() + 1);
            Points.SupressNotification = true;
            // Every earlier point goes, calculated ones and Removed or Filtered flags included,
            // since the new list replaces them.
            Points.Clear();
            foreach (var point in points)
                Points.Add(point);
            Points.SupressNotification = false;
            GeometryTools.DrawPointsOnScreen(Points, true);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            // Reset in finally, so the wait cursor ends on success and on error.
            Mouse.OverrideCursor = null;
        }
    }

    private void ClearResults()
    {
        Points.Clear();
        GeometryTools.ClearTransientGraphics();
    }

    #endregion

    #region Grid

    /// <summary>
    /// The columns, each shown per its Grid_ setting; every header has the filter menu.
    /// </summary>
    private void BuildColumns()
    {
        // Cleared first so that a rebuild after the options dialog replaces the columns rather
        // than adding to them; Number and Elevation are always shown.
        PointGrid.Columns.Clear();
        var angle = new DisplayConverter(value => Utilities.FormatAngle(value));
        // Values that are not DateTime pass through unchanged.
        var localTime = new DisplayConverter(value => value is DateTime time ? RinexWindow.ConvertTimeLocal(time) : value);
        AddColumn("Number", nameof(GpsPointInformation.Number), true);
        AddColumn("Type", nameof(GpsPointInformation.Role), _settings.Grid_TypeColumn);
        AddColumn("GPS time", nameof(GpsPointInformation.Gpst), _settings.Grid_GPSTimeColumn);
        AddColumn("Local time", nameof(GpsPointInformation.UTCTime), _settings.Grid_LocalTimeColumn, localTime);
        // Northing binds Y and Easting binds X. F3 shows three decimals, so 5412345.6789 appears
        // as 5412345.679.
        AddColumn("Northing", nameof(GpsPointInformation.Y), _settings.Grid_NEColumns, format: "F3");
        AddColumn("Easting", nameof(GpsPointInformation.X), _settings.Grid_NEColumns, format: "F3");
        AddColumn("Latitude", nameof(GpsPointInformation.Latitude), _settings.Grid_LatLongColumns, angle);
        AddColumn("Longitude", nameof(GpsPointInformation.Longitude), _settings.Grid_LatLongColumns, angle);
        AddColumn("Elevation", nameof(GpsPointInformation.Z), true, format: "F3");
        AddColumn("ECEF X", nameof(GpsPointInformation.EcefX), _settings.Grid_ECEFColumns, format: "F3");
        AddColumn("ECEF Y", nameof(GpsPointInformation.EcefY), _settings.Grid_ECEFColumns, format: "F3");
        AddColumn("ECEF Z", nameof(GpsPointInformation.EcefZ), _settings.Grid_ECEFColumns, format: "F3");
        AddColumn("SdN", nameof(GpsPointInformation.SdN), _settings.Grid_StandDevColumns, format: "F4");
        AddColumn("SdE", nameof(GpsPointInformation.SdE), _settings.Grid_StandDevColumns, format: "F4");
        AddColumn("SdU", nameof(GpsPointInformation.SdU), _settings.Grid_StandDevColumns, format: "F4");
        AddColumn("SdNE", nameof(GpsPointInformation.SdNE), _settings.Grid_StandDevColumns, format: "F4");
        AddColumn("SdEU", nameof(GpsPointInformation.SdEU), _settings.Grid_StandDevColumns, format: "F4");
        AddColumn("SdUN", nameof(GpsPointInformation.SdUN), _settings.Grid_StandDevColumns, format: "F4");
        AddColumn("Q", nameof(GpsPointInformation.Q), _settings.Grid_QColumn);
        AddColumn("NS", nameof(GpsPointInformation.NS), _settings.Grid_NSColumn);
        AddColumn("V", nameof(GpsPointInformation.Velocity), _settings.Grid_VColumn, format: "F3");
        AddColumn("Description", nameof(GpsPointInformation.Description), _settings.Grid_DescriptionColumn);
    }

    private void AddColumn(string header, string property, bool show, IValueConverter converter = null, string format = null)
    {
        // A setting that is off adds no column at all, so a hidden column has no filter menu
        // either.
        if (!show) return;
        var menu = new ContextMenu();
        // Each item's lambda captures this column's property and header along with its own tag,
        // and hands all three to FilterColumn.
        foreach (var (tag, text) in new[]
                 {
                     ("eq", "Equals..."), ("neq", "Does not equal..."), ("gt", "Greater than..."),
                     ("gte", "Greater than or equal to..."), ("lt", "Less than..."),
                     ("lte", "Less than or equal to..."), ("btn", "Between...")
                 })
        {
            var item = new MenuItem {Header = text, Tag = tag};
            item.Click += (_, _) => FilterColumn(property, tag, header);
            menu.Items.Add(item);
        }
        menu.Items.Add(new Separator());
        var clear = new MenuItem {Header = "Clear filter"};
        // Clearing applies an unfiltered PropertyFilter, which resets every point's Filtered flag
        // whichever column set it.
        clear.Click += (_, _) => ApplyFilter(new PropertyFilter());
        menu.Items.Add(clear);
        // The menu sits on a TextBlock header, so a right-click on the header text opens it; a
        // null converter or format leaves the value as it is.
        PointGrid.Columns.Add(new DataGridTextColumn
        {
            Header = new TextBlock {Text = header, ContextMenu = menu},
            Binding = new Binding(property) {Converter = converter, StringFormat = format}
        });
    }

    private void FilterColumn(string property, string tag, string header)
    {
        var cf = new PropertyFilter {PropertyName = property};
        var dialog = new FilterValue {Owner = this};
        // The filter goes by ref so the dialog can fill in its type and values; if its type is
        // still Unfiltered afterwards, nothing changes.
        dialog.SetFilter(ref cf, tag, header);
        dialog.ShowDialog();
        dialog.Close();
        if (cf.Type != FilterType.Unfiltered)
            ApplyFilter(cf);
    }

    /// <summary>
    /// An unfiltered PropertyFilter passes every point, which clears the filter.
    /// </summary>
    private void ApplyFilter(PropertyFilter filter)
    {
        foreach (var point in Points)
        {
            // Every point is tested again, removed ones included, so a new filter replaces the old
            // one rather than adding to it. Filtering on Q and then on NS leaves only the NS test
            // in force.
            point.Filtered = !filter.Passes(point);
            point.NotifyPropertyChanged(nameof(GpsPointInformation.Filtered));
        }
        GeometryTools.DrawPointsOnScreen(Points);
    }

    private void PointGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selected = new PointInformationCollection();
        foreach (var point in Points)
        {
            // Every point's IsSelected is rewritten, so points that drop out of the selection are
            // cleared too; only points with transient graphics are highlighted.
            point.IsSelected = PointGrid.SelectedItems.Contains(point);
            if (point.IsSelected && point.TransientGraphics != null) selected.Add(point);
        }
        GeometryTools.HighLightPoint(selected);
    }

    private void RemovePoints_Click(object sender, RoutedEventArgs e)
    {
        // Points are flagged, not deleted: they stay in Points and in the grid until a later
        // Process replaces the list.
        foreach (var point in PointGrid.SelectedItems.Cast<GpsPointInformation>().ToList())
        {
            point.Removed = true;
            point.NotifyPropertyChanged(nameof(GpsPointInformation.Removed));
        }
        GeometryTools.DrawPointsOnScreen(Points);
    }

    private void CalculatePoint_Click(object sender, RoutedEventArgs e)
    {
        // Removed and filtered points in the selection are left out before the two-point check.
        var selected = PointGrid.SelectedItems.Cast<GpsPointInformation>().Where(p => !p.Removed && !p.Filtered).ToList();
        if (selected.Count < 2)
        {
            MessageBox.Show("Select two or more points to calculate a point from.", Title,
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        // Numbers that do not parse as uint count as 0, and an empty list gives 0. Points 101, 102
        // and A therefore give 103. Unlike Process, only Points is looked at.
        var highest = Points.Select(p => uint.TryParse(p.Number, out var number) ? number : 0).DefaultIfEmpty().Max();
        Points.Add(new RtkLibTools(Transformation()).Calculate(selected, highest + 1));
        GeometryTools.DrawPointsOnScreen(Points);
    }

    /// <summary>
    /// Formats a bound value for display.
    /// </summary>
    private sealed class DisplayConverter : IValueConverter
    {
        private readonly Func<object, object> _convert;

        public DisplayConverter(Func<object, object> convert)
        {
            _convert = convert;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => _convert(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    #endregion

    #region Dialogs

    private void Options_Click(object sender, RoutedEventArgs e)
    {
        // A new window is made when there is none yet or the old one is no longer loaded.
        if (_options is not {IsLoaded: true})
            _options = new OptionsWindow {Owner = this};
        _options.ShowDialog();
        // A null selection keeps the current time zone.
        TimeZone = _options.SelectedTimeZone ?? TimeZone;
        ReadDegreeFormat();
        if (_options.InvalidateGrid)
            BuildColumns();
        if (_options.InvalidateGeoid)
        {
            // SetLocal works out each point's X, Y, Z and Location again with a transformation
            // built from the current geoids; the notifications then make the grid show them.
            var tools = new RtkLibTools(Transformation());
            foreach (var point in Points)
            {
                tools.SetLocal(point);
                foreach (var name in new[] {nameof(point.X), nameof(point.Y), nameof(point.Z), nameof(point.Location)})
                    point.NotifyPropertyChanged(name);
            }
        }
        if (_options.InvalidateTransientGraphics)
            GeometryTools.DrawPointsOnScreen(Points);
        // Reprocessing runs only when results exist, and runs last, since Process replaces every
        // point that the steps above updated.
        if (_options.InvalidateResults && Points.Count > 0)
            Process();
        // The window only ever raises its flags; they are lowered here once acted on.
        _options.InvalidateGrid = _options.InvalidateGeoid = false;
        _options.InvalidateTransientGraphics = _options.InvalidateResults = false;
    }

    private void Insert_Click(object sender, RoutedEventArgs e)
    {
        // The counts shown cover only points that are neither removed nor filtered, while the
        // whole Points list is handed to AddPointsToDrawing.
        var kept = Points.Where(p => !p.Removed && !p.Filtered).ToList();
        var dialog = new InsertWindow
        {
            Owner = this,
            IBase = kept.Count(p => p.Role == PointType.BasePoint),
            ICalculated = kept.Count(p => p.Role == PointType.Calculated),
            IKinematic = kept.Count(p => p.Role == PointType.Kinematic),
            IOccupied = kept.Count(p => p.Role == PointType.Occupied)
        };
        dialog.FormatCheckBoxStrings();
        dialog.ShowDialog();
        // Points are added only when the dialog's BInsert is true, under the group name it holds.
        if (dialog.BInsert)
            GeometryTools.AddPointsToDrawing(Points, dialog.SPointGroupName);
        dialog.Close();
    }

    private void About_Click(object sender, RoutedEventArgs e)
    {
        new AboutBox {Owner = this}.ShowDialog();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        // Runs on every close, whether it comes from the Close button or from the window frame.
        GeometryTools.ClearTransientGraphics();
    }

    #endregion
}
