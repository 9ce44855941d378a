/*
 * Dialog for reviewing and editing one receiver's RINEX settings: antenna height, position, role,
 * observation window and navigation files. The constructor fills every control and only then sets
 * _initialized, so selection handlers raised during setup do nothing. Edits stay in the controls
 * and the three position arrays until OK parses them into the receiver. When something changed and
 * HasData is set, OK asks whether to reprocess and keeps the answer in RebuildFlag. The LocalCheck
 * choice decides which position array the three edit boxes show and read back.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.AutoCAD.DatabaseServices;

namespace PPK;

/// <summary>
///     Interaction logic for RinexWindow.xaml
/// </summary>
public partial class RinexWindow
{
    /// <summary>
    /// Set by the coordinate boxes' edit handlers; OK reads the boxes back only when it is true, so
    /// untouched coordinates are not replaced by their rounded F4 text.
    /// </summary>
    private bool _localChanged;
    /// <summary>
    /// The height text exactly as first shown, compared with the box in OK to tell whether a new
    /// value was typed.
    /// </summary>
    private string _heightText;
    private readonly bool _initialized;
    private RinexFileInformation _rfi;
    private GeoCoordinateSystem _gcs;

    /// <summary>
    /// Button chosen in the reprocess prompt in OK; it is never reset, so it keeps its last value
    /// when OK finds no change or HasData is false.
    /// </summary>
    public int RebuildFlag { get; set; }

    public bool HasData { get; set; }
    private TransformationTools _transformation;

    /// <summary>
    /// Receiver position in three forms: ECEF, latitude/longitude/ellipsoidal height, and local
    /// grid where _local[0] is shown as easting and _local[1] as northing.
    /// </summary>
    private double[] _xyz = new double[3];
    private double[] _llh = new double[3];
    private double[] _local = new double[3];

    /// <summary>
    /// Seconds from the file's first observation to the chosen start (zero or more) and from its
    /// last observation to the chosen end (zero or less), set by CheckTime and applied in OK.
    /// </summary>
    double _startDelta;
    double _endDelta;

    #region ctor

    /// <summary>
    ///     Initializes a new instance of the <see cref="RinexWindow" /> class.
    /// </summary>
    public RinexWindow(RinexFileInformation rx, GeoCoordinateSystem gcs)
    {
        InitializeComponent();
        //
        SetInitialValues(rx, gcs);
        _initialized = true;
        // Filling the coordinate boxes above raised their TextChanged; that is no edit.
        _localChanged = false;
    }

    /// <summary>
    /// Builds a new transformation for the given coordinate system on each call, then derives the
    /// local and geodetic forms from the receiver's ECEF position.
    /// </summary>
    public void SetInitialValues(RinexFileInformation selectedItem, GeoCoordinateSystem gcs)
    {
        _transformation = new TransformationTools(gcs.WktRepresentation, MainWindow.SourceGeoid, MainWindow.TargetGeoid);
        _rfi = selectedItem;
        _gcs = gcs;
        Title = "Receiver Information [" + _rfi.Name + "]";

        // if the drawing has local coordinates adjust the text in the local combobox selection
        var item = LocalCheck.Items[0] as ComboBoxItem;
        if (item != null) item.Content = "Local (" + _gcs.ID + ")";

        // check for height units
        var ovHeight = _rfi.Ant[2];
        // Ant[2] is kept in metres and shown in feet for either foot unit, so 2 m appears as
        // 6.5617.
        if (_gcs.GeoUnit == GeoCSUnit.Foot || _gcs.GeoUnit == GeoCSUnit.IFoot)
            ovHeight = ovHeight / 0.3048;

        // populate the controls with the current values
        AntennaHeight.Text = _heightText = $"{ovHeight:F4}";

        // The boxes show the receiver's current window and the labels the file's full span, both
        // in the local time zone.
        FirstObs.Text = ConvertTimeLocal(_rfi.StartTime).ToLongTimeString();
        FirstObsText.Text = "First observation: " + ConvertTimeLocal(_rfi.StartTimeFile).ToLongTimeString();
        LastObs.Text = ConvertTimeLocal(_rfi.EndTime).ToLongTimeString();
        LastObsText.Text = "Last observation: " + ConvertTimeLocal(_rfi.EndTimeFile).ToLongTimeString();

        _xyz = _rfi.Pos;
        _local = _transformation.Ecef2Local(_xyz);
        _llh = EcefUtilities.Ecef2Llh(_xyz);

        // Boxes read northing, easting, elevation, matching the labels that
        // LocalCheck_SelectionChanged sets for index 0.
        LocalA.Text = $"{_local[1]:F4}";
        LocalB.Text = $"{_local[0]:F4}";
        LocalC.Text = $"{_local[2]:F4}";

        //determine what group box needs to be exposed
        switch (_rfi.Role)
        {
            // Only a base receiver shows the base location group; the other two roles show the
            // time window. Any other role leaves the combo and groups as they were.
            case ReceiverRole.Base:
                RoleCombo.SelectedIndex = 0;
                BaseLocation.Visibility = Visibility.Visible;
                TimeGroup.Visibility = Visibility.Collapsed;
                break;
            case ReceiverRole.Autonomous:
                RoleCombo.SelectedIndex = 1;
                BaseLocation.Visibility = Visibility.Collapsed;
                TimeGroup.Visibility = Visibility.Visible;
                break;
            case ReceiverRole.Rover:
                RoleCombo.SelectedIndex = 2;
                BaseLocation.Visibility = Visibility.Collapsed;
                TimeGroup.Visibility = Visibility.Visible;
                break;
        }
        //
        if (_rfi.FileNames.Count > 0)
            //  only show the navigation files that where loaded
            foreach (var it in _rfi.FileNames.Where(it => !it.ToLower().EndsWith("o")))
                NavFiles.Items.Add(it);
        GeoidModel.Text = "Geoid Model: " + MainWindow.TargetGeoid?.DisplayName;
    }

    #endregion ctor

    /// <summary>
    ///     Handles the SelectionChanged event of the ComboBox control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="SelectionChangedEventArgs" /> instance containing the event data.</param>
    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Setting RoleCombo.SelectedIndex in SetInitialValues raises this before _initialized is
        // set; visibility is already handled there.
        if (!_initialized) return;
        try
        {
            var cb = sender as ComboBox;
            if (cb is null) return;

            if (cb.SelectedItem is not ComboBoxItem item) return;
            if (item.Tag.ToString() == "base")
            {
                BaseLocation.Visibility = Visibility.Visible;
                TimeGroup.Visibility = Visibility.Collapsed;
            }
            else
            {
                BaseLocation.Visibility = Visibility.Collapsed;
                TimeGroup.Visibility = Visibility.Visible;
            }
        }
        catch (Exception ex)
        {
            Utilities.WriteDebugCatch("\nerror in ComboBox_SelectionChanged: " + ex.Message);
        }
    }

    /// <summary>
    /// Order matters: parse the boxes, then write times, position, role and file list into the
    /// receiver, then compare with the saved values to decide whether to prompt.
    /// </summary>
    private void OK_Button_Click(object sender, RoutedEventArgs e)
    {
        //check for height units
        var ovHeight = _rfi.Ant[2];
        var ovRole = _rfi.Role;
        // Copies: the ECEF branch writes into the receiver's own array and the navigation files are
        // removed from its own list, so the originals would change with the edits.
        var ovPos = _rfi.Pos.ToArray();
        var ovFileNames = _rfi.FileNames.ToList();
        var ovStartTime = _rfi.StartTime;
        var ovEndTime = _rfi.EndTime;
        // A height or coordinate that is not a number keeps the dialog open with the receiver as
        // it was.
        try
        {
            // Uses the current culture. A typed foot value becomes metres here; unedited, 6.5617
            // ft would become 2.0000062 m instead of 2.
            var height = Convert.ToDouble(AntennaHeight.Text);
            if (_gcs.GeoUnit == GeoCSUnit.Foot || _gcs.GeoUnit == GeoCSUnit.IFoot)
                height *= 0.3048;

            // Read back only when typed in, so the F4 rounding of the shown value, in feet or
            // metres, does not alter an unedited height.
            if (AntennaHeight.Text != _heightText)
                _rfi.Ant[2] = height;
            if (_localChanged)
            {
                // Index 0 is local grid, 1 latitude/longitude, anything else ECEF; each branch
                // leaves the new ECEF position in _xyz.
                if (LocalCheck.SelectedIndex == 0)
                {
                    // Box B holds the easting and box A the northing, so they are read back
                    // crosswise.
                    _local[0] = Convert.ToDouble(LocalB.Text);
                    _local[1] = Convert.ToDouble(LocalA.Text);
                    _local[2] = Convert.ToDouble(LocalC.Text);
                    _xyz = _transformation.Local2Ecef(_local);
                }
                else if (LocalCheck.SelectedIndex == 1)
                {
                    // Accepts space-separated degrees, minutes and seconds or a single decimal
                    // number, which is what FormatAngle shows in either degree format.
                    _llh[0] = Utilities.DMStoDouble(LocalA.Text);
                    _llh[1] = Utilities.DMStoDouble(LocalB.Text);
                    _llh[2] = Convert.ToDouble(LocalC.Text);
                    _xyz = EcefUtilities.Llh2Ecef(_llh);
                }
                else
                {
                    _xyz[0] = Convert.ToDouble(LocalA.Text);
                    _xyz[1] = Convert.ToDouble(LocalB.Text);
                    _xyz[2] = Convert.ToDouble(LocalC.Text);
                }
            }
        }
        catch (FormatException)
        {
            // The ECEF branch writes into the receiver's own array, so its copy is put back.
            _rfi.Ant[2] = ovHeight;
            _rfi.Pos = ovPos;
            MessageBox.Show("The antenna height and the coordinates must be numbers.", Title, MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }
        // With zero deltas, because CheckTime never accepted a time, this resets the window to the
        // file's full span. A file starting at 10:00:00 and a start typed as 10:05:30 give 330 s.
        _rfi.StartTime = _rfi.StartTimeFile.AddSeconds(_startDelta);
        _rfi.EndTime = _rfi.EndTimeFile.AddSeconds(_endDelta);

        // When no coordinates were edited, _xyz is still the receiver's own array and this changes
        // nothing.
        _rfi.Pos = _xyz;
        if (RoleCombo.SelectedItem is ComboBoxItem item)
            switch (item.Tag.ToString())
            {
                case "base":
                    _rfi.Role = ReceiverRole.Base;
                    break;
                case "auto":
                    _rfi.Role = ReceiverRole.Autonomous;
                    break;
                case "rover":
                    _rfi.Role = ReceiverRole.Rover;
                    break;
            }
        // Observation files, names ending in o, were never listed, so only navigation files can be
        // removed; the remaining names keep their order.
        var newFileList = NavFiles.Items.Cast<string>().ToList();
        var navigationFiles = _rfi.FileNames.Where(it => !it.ToLower().EndsWith("o")).ToList();
        var deleted = navigationFiles.Where(it => !newFileList.Contains(it)).ToList();
        foreach (var f in deleted) _rfi.FileNames.Remove(f);
        //
        // if an edit was made and data is in result grid
        //
        if (_rfi.Ant[2] != ovHeight || !_rfi.Pos.SequenceEqual(ovPos) || !_rfi.FileNames.SequenceEqual(ovFileNames) ||
            _rfi.StartTime != ovStartTime || _rfi.EndTime != ovEndTime)
            if (HasData)
            {
                var dlg = new PpkTaskDialog();
                RebuildFlag = dlg.CreateTaskDialog("The edits to the RINEX file may change the results.",
                    "To update results grid, select Process.", true, new[] { "Process", "Clear the results", "Cancel" },
                    false, Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle,
                    Autodesk.Windows.TaskDialogIcon.Warning, "Post Process Kinematic Data");
                // Cancel restores every saved value; they were captured before any edits.
                if (RebuildFlag == 3)
                {
                    _rfi.Role = ovRole;
                    _rfi.Ant[2] = ovHeight;
                    _rfi.Pos = ovPos;
                    _rfi.FileNames = ovFileNames;
                    _rfi.StartTime = ovStartTime;
                    _rfi.EndTime = ovEndTime;
                }
            }
        Hide();
    }

    /// <summary>
    /// Nothing is written to the receiver and RebuildFlag keeps its last value.
    /// </summary>
    private void Cancel_Button_Click(object sender, RoutedEventArgs e)
    {
        Hide();
    }

    private void Help_Button_Click(object sender, RoutedEventArgs e)
    {
        Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, "IDH_AECC_PPK_RINEXEDIT_DLG");
    }

    /// <summary>
    /// Marks the coordinates as edited for OK, whatever raised the event.
    /// </summary>
    private void Local_SelectionChanged(object sender, RoutedEventArgs e)
    {
        _localChanged = true;
    }

    private void LocalCheck_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_initialized) return;
        try
        {
            // Refilled from the stored arrays, so text typed under the previous choice and not yet
            // applied by OK is lost.
            if (LocalCheck.SelectedIndex == 0)
            {
                LocalA.Text = $"{_local[1]:F4}";
                LocalB.Text = $"{_local[0]:F4}";
                LocalC.Text = $"{_local[2]:F4}";
                EditALabel.Text = "Northing";
                EditBLabel.Text = "Easting";
                EditCLabel.Text = "Elevation";
            }
            else if (LocalCheck.SelectedIndex == 1)
            {
                // The spaced form uses single spaces so DMStoDouble can split it back.
                var lat = Utilities.FormatAngle(_llh[0], true);
                var lon = Utilities.FormatAngle(_llh[1], true);
                LocalA.Text = $"{lat}";
                LocalB.Text = $"{lon}";
                LocalC.Text = $"{_llh[2]:F4}";
                EditALabel.Text = "Latitude";
                EditBLabel.Text = "Longitude";
                EditCLabel.Text = "Ellipsoidal Ht(m)";
            }
            else
            {
                LocalA.Text = $"{_xyz[0]:F4}";
                LocalB.Text = $"{_xyz[1]:F4}";
                LocalC.Text = $"{_xyz[2]:F4}";
                EditALabel.Text = "X(m)";
                EditBLabel.Text = "Y(m)";
                EditCLabel.Text = "Z(m)";
            }
        }
        catch (Exception ex)
        {
            Utilities.WriteDebugCatch("error in LocalCheck_SelectionChanged: " + ex.Message);
        }
    }

    private void FirstObs_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Base receivers hide the time window, so their times are not checked.
        if (TimeGroup.Visibility == Visibility.Collapsed) return;
        try
        {
            var tb = sender as TextBox;
            CheckTime(tb, true);
        }
        catch (Exception ex)
        {
            Utilities.WriteDebugCatch("error in FirstObs_TextChanged: " + ex.Message);
        }
    }

    private void LastObs_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (TimeGroup.Visibility == Visibility.Collapsed) return;
        try
        {
            var tb = sender as TextBox;
            CheckTime(tb, false);
        }
        catch (Exception ex)
        {
            Utilities.WriteDebugCatch("error in LastObs_TextChanged: " + ex.Message);
        }
    }

    /// <summary>
    /// Compares time of day only, recolours the box, enables or disables OK and stores the matching
    /// delta. A start may equal the last observation, but an end must be strictly after the first.
    /// Last observation 11:00:00 and an end of 10:50:00 give _endDelta of -600 s.
    /// </summary>
    private void CheckTime(TextBox? tb, bool bStart)
    {
        var message = "";
        var bGood = true;
        var first = ConvertTimeLocal(_rfi.StartTimeFile).TimeOfDay;
        var last = ConvertTimeLocal(_rfi.EndTimeFile).TimeOfDay;
        if (DateTime.TryParse(tb.Text, out var time))
        {
            if (bStart)
            {
                if (time.TimeOfDay < first)
                {
                    bGood = false;
                    message = "Start has to be after first observation.";
                }
                else
                {
                    if (time.TimeOfDay > last)
                    {
                        bGood = false;
                        message = "Start has to be before last observation.";
                    }
                    else
                    {
                        _startDelta = (time.TimeOfDay - first).TotalSeconds;
                    }
                }
            }
            else
            {
                if (time.TimeOfDay > last)
                {
                    bGood = false;
                    message = "End has to be before last observation.";
                }
                else
                    if (time.TimeOfDay <= first)
                {
                    bGood = false;
                    message = "End has to be after first observation.";
                }
                else
                {
                    _endDelta = (time.TimeOfDay - last).TotalSeconds;
                }
            }
        }
        else
        {
            bGood = false;
            message = "Invalid time.";
        }

        if (bGood)
        {
            tb.Foreground = Brushes.Black;
            OkButton.IsEnabled = true;
        }
        else
        {
            tb.Foreground = Brushes.Red;
            OkButton.IsEnabled = false;
        }
        // A valid time sets an empty message, clearing an earlier error tooltip.
        tb.ToolTip = message;
    }

    /// <summary>
    /// Treats the stored time as UTC; setting the kind to Unspecified stops ConvertTimeFromUtc
    /// throwing on a Local-kind value.
    /// </summary>
    internal static DateTime ConvertTimeLocal(DateTime date)
    {
        var time = DateTime.SpecifyKind(date, DateTimeKind.Unspecified);
        return TimeZoneInfo.ConvertTimeFromUtc(time, MainWindow.TimeZone);
    }

    /// <summary>
    /// Only the list box changes here; the receiver's file list is updated in OK.
    /// </summary>
    private void Remove_Button_Click(object sender, RoutedEventArgs e)
    {
        NavFiles.Items.Remove(NavFiles.SelectedItem);
    }

    private void Clear_Button_Click(object sender, RoutedEventArgs e)
    {
        NavFiles.Items.Clear();
    }

    private void LocalC_TextChanged(object sender, TextChangedEventArgs e)
    {
        _localChanged = true;
    }
}
