/*
 * Runs the plug-in's options dialog inside AutoCAD. It copies the saved user settings into the
 * controls, lists the drawing's named blocks for the marker pickers, and offers only those geoid
 * models whose range encloses the drawing coordinate system's extent. When OK is pressed it writes
 * every control back to the settings, saves them and hides the window. While the window is loaded,
 * each changed setting raises one of the Invalidate flags, and other code can read these to see
 * what must be rebuilt. The constructor order matters: LoadSettings fills the lists and
 * selections, then DataContext is set, and only then is the geoid combo built.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows.Data;
using Autodesk.Infrastructure.SpatialReferenceMgd;
using PPK.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;



using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Color = Autodesk.AutoCAD.Colors.Color;
using ColorDialog = Autodesk.AutoCAD.Windows.ColorDialog;


namespace PPK
{
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Stored when OK or Cancel is pressed, and applied to the tab control only by
        /// LoadSettings, which runs from the constructor.
        /// </summary>
        int _lastTab=0;
        readonly Settings _settings;
        public ObservableCollection<BlockInformation> BlockInformationCollection { get; set; } =
            new();
        /// <summary>
        /// These four selections are static, so every instance of the window shares them. When
        /// GetBlockNames finds no block whose name matches the setting, the property keeps the
        /// value an earlier window left, or stays null.
        /// </summary>
        public static BlockInformation SelectedBBlock { get; set; }
        public static BlockInformation SelectedCBlock { get; set; }
        public static BlockInformation SelectedKBlock { get; set; }
        public static BlockInformation SelectedOBlock { get; set; }
    
      
        //Define the collection of System.TimeZoneInfo objects.
        public ObservableCollection<TimeZoneInfo> TimeZoneList { get; set; } 
            = new ObservableCollection<TimeZoneInfo>();
        public TimeZoneInfo SelectedTimeZone { get; set; }

   
        /// <summary>
        /// These flags are set only by SettingChanging, and this class never clears them.
        /// </summary>
        public bool InvalidateTransientGraphics { get; set; } = false;
        public bool InvalidateGrid { get; set; } = false;
        public bool InvalidateResults { get; set; } = false;
        public bool InvalidateGeoid { get; set; } = false;

        public OptionsWindow()
        {
            InitializeComponent();


            _settings = Settings.Default;


            // Called before LoadSettings, whose GetBlockNames reads the drawing's block table to
            // fill the marker block lists.
            GeometryTools.MakeAllBlocks();

            LoadSettings();
            // The bindings in the XAML resolve against this window's own collections and
            // properties; set after LoadSettings, as the selections it fills raise no change
            // notification.
            DataContext = this;
            // CGEOCS holds the name of the geographic coordinate system assigned to the current
            // drawing.
            var csName = (string)Application.GetSystemVariable("CGEOCS");

            var destCoordSys = CoordinateReferenceSystemDefinition.Load(csName);

            var geoid = new AeccGeoidTool.GeoidElevationTool();

            var datumCsName = geoid.GetDatumCS(destCoordSys);



            // The transformation goes from the drawing's coordinate system to the datum system
            // that the geoid tool reports for it. Its two corner points, transformed below, give
            // the extent in datum coordinates that each geoid model is tested against.
            var crst = CoordinateReferenceSystemTransformation.Load(csName, datumCsName);

            CoordinateReferenceSystemDefinition source = crst.GetSource();

            double x = source.MinX;
            double y = source.MinY;
            crst.Transform(ref x, ref y);

            Point2d min = new(x, y);


            x = source.MaxX;
            y = source.MaxY;
            crst.Transform(ref x, ref y);
            Point2d max = new(x, y);



            var geoidModelLibrary = AeccGeoidTool.GeoidModelLibrary.GetGeoidLibrary();

            // idx counts only the items actually added, so active is a valid combo index. If no
            // model name matches the saved one, active stays 0 and the first listed model is
            // chosen.
            int idx = 0;
            int active = 0;

            foreach (var item in geoidModelLibrary)
            {
                // Models of type Gri are listed without the file check. Any other type is skipped
                // when its file is missing.
                if(item.Value.GeoidModelType != AeccGeoidTool.ModelType.Gri && !File.Exists(item.Value.FileName))
                {
                    continue;
                }
                // A model is kept only when its range strictly encloses the extent, with index 0
                // compared against Y and index 1 against X. For example, with min.Y 10 and max.Y
                // 20, a model spanning 5 to 25 at index 0 passes on that axis, while one starting
                // at exactly 10 fails because the test uses >=.
                if(item.Value.MinPoint[0] >=min.Y || item.Value.MaxPoint[0] <= max.Y ||
                    item.Value.MinPoint[1] >= min.X || item.Value.MaxPoint[1] <= max.X)
                {
                    continue;
                }
                // The Tag holds the model object itself. OKButton_Click reads its Name back from
                // the Tag and passes the object on to MainWindow.
                var newItem = new ComboBoxItem()
                {
                    Content = item.Value.DisplayName,
                    Tag = item.Value
                };

                GeoidCombo1.Items.Add(newItem);

                if (item.Value.Name == _settings.GeoidModel)
                {
                    active = idx;
                }
                idx++;
            }

            // OK is disabled when no model qualifies, because OKButton_Click dereferences the
            // selected model's Tag without a null check.
            if(GeoidCombo1.Items.Count == 0)
            {
                OkButton.IsEnabled=false;
            }

            GeoidCombo1.SelectedIndex = active;
        }

   

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this,
                new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion


        private void LoadSettings() 
        { 
            //General
            OptionsTabControl.SelectedIndex = _lastTab;
            // Each combo is matched on the string form of its item Tags. When a saved value
            // matches nothing, that combo keeps its XAML default.
            SetComboBox(ElevMaskCombo, _settings.PPK_ElevationMask);
            SetComboBox(Freq, _settings.PPK_Freq);
            SetComboBox(GeoidCombo1, _settings.GeoidModel);
            SetComboBox(TimeInterval, _settings.PPK_Interval);
            SetComboBox(DegreeFormatCombo, _settings.Grid_DegreeFormat);
            SetComboBox(TimeInterpolationCombo, _settings.PPK_TimeInterpolation);


            //SatellteSystems
            int satSystemMask = _settings.PPK_SatSystems;
            // The bit layout is GPS 0x1, SBAS 0x2, GLONASS 0x4, Galileo 0x8, QZSS 0x10 and BeiDou
            // 0x20. SatNumber builds the mask with the same bits, so the two must change together.
            // For example, a mask of 9 checks only GPS and Galileo.
            GpsCheck.IsChecked = (satSystemMask & 0x1) == 0x1;
            GloCheck.IsChecked = (satSystemMask & 0x4) == 0x4;
            GalCheck.IsChecked = (satSystemMask & 0x8) == 0x8;
            QzssCheck.IsChecked = (satSystemMask & 0x10) == 0x10;
            SbasCheck.IsChecked = (satSystemMask & 0x2) == 0x2;
            BdCheck.IsChecked = (satSystemMask & 0x20) == 0x20;


            //Grid
            TimeZoneIds();

            
            TypeCheckBox.IsChecked = _settings.Grid_TypeColumn;
            GpsCheckBox.IsChecked = _settings.Grid_GPSTimeColumn;
            LocalCheckBox.IsChecked = _settings.Grid_LocalTimeColumn;
            LatLongCheckBox.IsChecked = _settings.Grid_LatLongColumns;
            EcefCheckBox.IsChecked = _settings.Grid_ECEFColumns;
            NsCheckBox.IsChecked = _settings.Grid_NSColumn;
            QCheckBox.IsChecked = _settings.Grid_QColumn;
            VCheckBox.IsChecked = _settings.Grid_VColumn;
            DescriptionCheckBox.IsChecked = _settings.Grid_DescriptionColumn;
            NeCheckBox.IsChecked = _settings.Grid_NEColumns;
            SdCheckBox.IsChecked = _settings.Grid_StandDevColumns;

            //TransientGraphics

            BScale.Text = _settings.TG_BScale.ToString(CultureInfo.InvariantCulture);
            // Scales are written in invariant culture, which matches the invariant parse in
            // OKButton_Click, so a value such as 2.5 round-trips under any locale.
            CScale.Text = _settings.TG_CScale.ToString(CultureInfo.InvariantCulture);
            KScale.Text = _settings.TG_KScale.ToString(CultureInfo.InvariantCulture);
            OScale.Text = _settings.TG_OScale.ToString(CultureInfo.InvariantCulture);

            PathCheckBox.IsChecked = _settings.TG_PathCheck;
            ZoomBase.IsChecked = _settings.ZoomToBase;

            ExcludeText.Text = _settings.PPK_ExcludedSats;

            //Brushes
            try
            {
                // If reading or applying any stored color throws, the brushes after it keep their
                // XAML defaults. GetBlockNames still runs after the catch.
                var brush = new SolidColorBrush
                {
                    Color = _settings.TG_ColorBase
                };
                BaseBrush.Background = brush;

                brush = new SolidColorBrush
                {
                    Color = _settings.TG_ColorCalculated
                };
                CBrush.Background = brush;

                brush = new SolidColorBrush
                {
                    Color = _settings.TG_ColorKinematic
                };
                KBrush.Background = brush;

                brush = new SolidColorBrush
                {
                    Color = _settings.TG_ColorOccupied
                };
                OBrush.Background = brush;

                brush = new SolidColorBrush
                {
                    Color = _settings.TG_PColor
                };
                PBrush.Background = brush;
            }
            catch
            {
                Utilities.WriteDebugCatch("LoadSettings1");
            }
            // This fills the block list and the static Selected*Block properties before
            // DataContext is set in the constructor.
            GetBlockNames();
        }
  
        /// <summary>
        /// Selects the first item whose Tag string equals tag. Every item must be a ComboBoxItem with
        /// a non-null Tag. If nothing matches, including when tag is null, the current selection is
        /// left unchanged.
        /// </summary>
        static void SetComboBox(ItemsControl cb, string tag)
        {
            foreach (ComboBoxItem item in cb.Items)
            {
                if (item.Tag.ToString() != tag)
                {
                    continue;
                }

                item.IsSelected = true;
                break;
            }

        }
        private void GetBlockNames()
        {
            // The SortedList orders the blocks by name with the default string comparer, and this
            // order becomes the order of the bound collection.
            var sl = new SortedList<string, BlockInformation>();

            var db = Application.DocumentManager.MdiActiveDocument.Database;

            using OpenCloseTransaction trans = db.TransactionManager.StartOpenCloseTransaction();
            // Uses an open-close transaction that is only read from, so nothing in the drawing is
            // modified.
            if (trans.GetObject(db.BlockTableId, OpenMode.ForRead) is not BlockTable bt)
            {
                return;
            }

            foreach (ObjectId id in bt)
            {
                if (trans.GetObject(id, OpenMode.ForRead) is not BlockTableRecord btr)
                {
                    continue;
                }

                // Names starting with * and anonymous records are both excluded, so only named,
                // user-visible blocks appear in the pickers.
                if (btr.Name.StartsWith(@"*"))
                {
                    continue;
                }

                if (btr.IsAnonymous)
                {
                    continue;
                }

#pragma warning disable CA1416
                var bi = new BlockInformation
                {
                    Name = btr.Name,
                    Id = id
                };
                sl.Add(btr.Name, bi);
#pragma warning restore CA1416
            }

            // One block can fill several of the four selections when several settings name it.
            foreach (BlockInformation bi in sl.Values)
            {
                BlockInformationCollection.Add(bi);

                if (bi.Name == _settings.TG_BBlock)
                {
                    SelectedBBlock = bi;
                }

                if (bi.Name == _settings.TG_CBlock)
                {
                    SelectedCBlock = bi;
                }

                if (bi.Name == _settings.TG_KBlock)
                {
                    SelectedKBlock = bi;
                }

                if (bi.Name == _settings.TG_OBlock)
                {
                    SelectedOBlock = bi;
                }
            }

        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            //Process data entry.

            // A scale that is not a number in invariant form keeps the dialog open with no setting
            // assigned.
            if (!double.TryParse(BScale.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var bScale) ||
                !double.TryParse(CScale.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var cScale) ||
                !double.TryParse(KScale.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var kScale) ||
                !double.TryParse(OScale.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var oScale))
            {
                MessageBox.Show("The marker scales must be numbers, such as 2.5.", Title, MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // The scales were parsed above, so from here on every setting is assigned. While the
            // window is loaded, each assignment that changes a value goes through SettingChanging
            // and may raise an Invalidate flag.
            _lastTab = OptionsTabControl.SelectedIndex;
            //General
            _settings.PPK_ElevationMask = ((ComboBoxItem)ElevMaskCombo.SelectedItem)?.Tag.ToString();

            ComboBoxItem cbItem;
            // A combo with no selection stores null rather than throwing.
            cbItem = Freq.SelectedItem as ComboBoxItem;
            _settings.PPK_Freq = cbItem?.Tag.ToString();



            _settings.PPK_SatSystems = SatNumber();

           
            cbItem = GeoidCombo1.SelectedItem as ComboBoxItem;
            var geoid = cbItem?.Tag as AeccGeoidTool.GeoidModelFile;
            // This dereferences the chosen model. OK can only be enabled when the constructor
            // listed at least one model.
            _settings.GeoidModel = geoid.Name;

            cbItem = TimeInterval.SelectedItem as ComboBoxItem;
            _settings.PPK_Interval = cbItem?.Tag.ToString();

            cbItem = TimeInterpolationCombo.SelectedItem as ComboBoxItem;
            _settings.PPK_TimeInterpolation = cbItem?.Tag.ToString();

            //Exclusions
            _settings.PPK_ExcludedSats = ExcludeText.Text;

            //Grid
            _settings.Grid_TypeColumn = TypeCheckBox.IsChecked == true;
            _settings.Grid_GPSTimeColumn = GpsCheckBox.IsChecked == true;
            _settings.Grid_LocalTimeColumn = LocalCheckBox.IsChecked == true;


            _settings.Grid_ECEFColumns = EcefCheckBox.IsChecked == true;
            _settings.Grid_LatLongColumns = LatLongCheckBox.IsChecked == true;
            _settings.Grid_NSColumn = NsCheckBox.IsChecked == true;
            _settings.Grid_QColumn = QCheckBox.IsChecked == true;
            _settings.Grid_VColumn = VCheckBox.IsChecked == true; 
            _settings.Grid_NEColumns = NeCheckBox.IsChecked == true;
            _settings.Grid_StandDevColumns = SdCheckBox.IsChecked == true;
            _settings.Grid_DescriptionColumn = DescriptionCheckBox.IsChecked == true;


            _settings.ZoomToBase = ZoomBase.IsChecked == true;

            cbItem = DegreeFormatCombo.SelectedItem as ComboBoxItem;
            _settings.Grid_DegreeFormat = cbItem?.Tag.ToString();

            //Transient Graphics
            if (BaseBrush.Background is SolidColorBrush brush)
            {
                _settings.TG_ColorBase = brush.Color;
            }

            if (CBrush.Background is SolidColorBrush cBrush)
            {
                _settings.TG_ColorCalculated = cBrush.Color;
            }

            if (KBrush.Background is SolidColorBrush kBrush)
            {
                _settings.TG_ColorKinematic = kBrush.Color;
            }

            if (OBrush.Background is SolidColorBrush oBrush)
            {
                _settings.TG_ColorOccupied = oBrush.Color;
            }

            _settings.TG_BScale = bScale;
            _settings.TG_CScale = cScale;
            _settings.TG_KScale = kScale;
            _settings.TG_OScale = oScale;

            _settings.TG_PathCheck = PathCheckBox.IsChecked == true;
            
            if (PBrush.Background is SolidColorBrush pBrush)
            {
                _settings.TG_PColor = pBrush.Color;
            }
            // Reads the static selections directly. Each one must refer to a block by this point.
            _settings.TG_BBlock = SelectedBBlock.Name;
            _settings.TG_CBlock = SelectedCBlock.Name;
            _settings.TG_KBlock = SelectedKBlock.Name;
            _settings.TG_OBlock = SelectedOBlock.Name;

            //Save the user settings.
            _settings.Save();
            // Assigned after Save, and the same model object taken from the combo Tag is passed
            // on.
            MainWindow.TargetGeoid = geoid;
            // Hide keeps this instance, with its flags, lists and last tab, so it can be shown
            // again.
            Hide();
        }
        internal int SatNumber()
        {
            // Builds the same bit mask that LoadSettings decodes. For example, GPS, GLONASS and
            // BeiDou give 1 + 4 + 32 = 37.
            int sats = 0;
            if (GpsCheck.IsChecked == true)
            {
                sats++;
            }
            if (GloCheck.IsChecked == true)
            {
                sats += 4;
            }
            if (GalCheck.IsChecked == true)
            {
                sats += 8;
            }
            if (QzssCheck.IsChecked == true)
            {
                sats += 16;
            }
            if (SbasCheck.IsChecked == true)
            {
                sats += 2;
            }
            if (BdCheck.IsChecked == true)
            {
                sats += 32;
            }

            return sats;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {

            // Nothing was assigned from the controls here, so Save writes the settings as they
            // already stand.
            _lastTab = OptionsTabControl.SelectedIndex;

            //Save the user settings.
            _settings.Save();
            Hide();
        }




        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            // Used by the path color swatch, which has no block preview to refresh.
            ShowColorDlg(sender as Button);
        }

        private void BColorButton_Click(object sender, RoutedEventArgs e)
        {
            ShowColorDlg(sender as Button);

            // The selection handler ignores its arguments, so it is called with nulls to re-render
            // the preview in the newly picked color.
            BComboBox_SelectionChanged(null, null);
            SelectedBBlock.NotifyPropertyChanged(@"Image");
        }

        private void CColorButton_Click(object sender, RoutedEventArgs e)
        {
            ShowColorDlg(sender as Button);
            CComboBox_SelectionChanged(null, null);
            SelectedCBlock.NotifyPropertyChanged(@"Image");

        }

        private void OColorButton_Click(object sender, RoutedEventArgs e)
        {
            ShowColorDlg(sender as Button);
            OComboBox_SelectionChanged(null, null);
            SelectedOBlock.NotifyPropertyChanged(@"Image");

        }
        private void KColorButton_Click(object sender, RoutedEventArgs e)
        {
            ShowColorDlg(sender as Button);
            KComboBox_SelectionChanged(null, null);
            SelectedKBlock.NotifyPropertyChanged(@"Image");

        }
        /// <summary>
        /// Opens the AutoCAD color dialog seeded with the button's current color. On OK, it
        /// replaces the button's background with a new solid brush. A button without a solid brush,
        /// or a cancelled dialog, leaves the color unchanged.
        /// </summary>
        public void ShowColorDlg(Button btn)
        {

            if (btn.Background is not SolidColorBrush brush)
            {
                return;
            }

            //Define and invoke the AutoCAD color dialog.
            var colorDlg = new ColorDialog
            {
                IncludeByBlockByLayer = false,
                Color = Color.FromColor(brush.Color)
            };
            if (colorDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            short idx = colorDlg.Color.ColorIndex;

            //Assign the selected colors to the brushes and set the button background.  
            if (!colorDlg.Color.IsByAci)
            {
                SolidColorBrush newBrush = new SolidColorBrush
                {
                    Color = System.Windows.Media.Color.FromRgb(colorDlg.Color.Red, colorDlg.Color.Green, colorDlg.Color.Blue)
                };
                btn.Background = newBrush;
                return;
            }


            // For an index color, LookUpRgb returns the RGB value packed as 0xRRGGBB. For example,
            // 0xFF8000 unpacks to red 255, green 128 and blue 0.
            int entityColorValue = EntityColor.LookUpRgb(Convert.ToByte(idx));
            long blue = entityColorValue & 0x000000ff;
            long green = (entityColorValue & 0x0000ff00) >> 8;
            // Red is taken by shifting alone, without a mask. The byte cast below keeps only the
            // low eight bits.
            long red = entityColorValue >> 16;

            SolidColorBrush newBrush1 = new SolidColorBrush
            {
                Color = System.Windows.Media.Color.FromRgb((byte)red, (byte)green, (byte)blue)
            };
            btn.Background = newBrush1;

        }


        #region TimeZone
        /// <summary>
        /// Fills the time zone list with the system time zones and selects
        /// the local time zone.
        /// </summary>
        internal void TimeZoneIds()
        {
            //Gather all time zones.
            ReadOnlyCollection<TimeZoneInfo> zones = TimeZoneInfo.GetSystemTimeZones();

            //Add the zones to the observable list.
            foreach (TimeZoneInfo zone in zones)
            {
                TimeZoneList.Add(zone);
            }
            //Sets the default environment time zone.
            SelectedTimeZone = TimeZoneInfo.Local;
        }


        #endregion
        #region Graphics



        /// <summary>
        /// Renders a thumbnail of a block with every entity directly inside it recolored. It
        /// returns null when the id is not a block table record.
        /// </summary>
        static ImageSource GetBlockImage(ObjectId oid, Color color)
        {
            ImageSource rImg;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using Transaction tr = doc.Database.TransactionManager.StartTransaction();
            using DocumentLock docLock = doc.LockDocument();
            var btr = tr.GetObject(oid, OpenMode.ForRead) as BlockTableRecord;
            if (btr == null)
            {
                return null;
            }

            foreach (ObjectId id in btr)
            {
                var ent = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                if (ent == null)
                {
                    continue;
                }

                // Only the block's own entities are recolored. Entities inside nested block
                // definitions keep their colors unless they inherit from the block.
                ent.Color = color;
            }

#pragma warning disable CA1416
            rImg = CMLContentSearchPreviews.GetBlockTRThumbnail(btr);
#pragma warning restore CA1416
            // Aborting rolls back the recoloring, so the drawing is left unchanged and only the
            // thumbnail carries the new color.
            tr.Abort();
            return rImg;
        }

        /// <summary>
        /// Each of the four handlers rebuilds the preview for its selection using its own swatch
        /// color, then raises Image so the bound picture refreshes. The color-button handlers also
        /// call them directly with null arguments.
        /// </summary>
        private void BComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (BaseBrush.Background is not SolidColorBrush brush)
            {
                return;
            }

            SelectedBBlock.Image = GetBlockImage(SelectedBBlock.Id, Color.FromColor(brush.Color));
            SelectedBBlock.NotifyPropertyChanged("Image");
        }
        private void CComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CBrush.Background is not SolidColorBrush brush)
            {
                return;
            }

            SelectedCBlock.Image = GetBlockImage(SelectedCBlock.Id, Color.FromColor(brush.Color));
            SelectedCBlock.NotifyPropertyChanged("Image");
        }
        private void KComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (KBrush.Background is not SolidColorBrush brush)
            {
                return;
            }

            SelectedKBlock.Image = GetBlockImage(SelectedKBlock.Id, Color.FromColor(brush.Color));
            SelectedKBlock.NotifyPropertyChanged("Image");
        }


        private void OComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OBrush.Background is not SolidColorBrush brush)
            {
                return;
            }
            SelectedOBlock.Image = GetBlockImage(SelectedOBlock.Id, Color.FromColor(brush.Color));
            SelectedOBlock.NotifyPropertyChanged("Image");

        }


        #endregion

        #region Event Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // The flags are driven only from here, so setting changes made before the window loads
            // raise none.
            _settings.SettingChanging += SettingChanging;
        }
        void SettingChanging(object sender, System.Configuration.SettingChangingEventArgs e)
        {

            try
            {
                // Values are compared by their string form, so assigning an unchanged value raises
                // no flag; a null value compares as null.
                if (_settings[e.SettingName]?.ToString() == e.NewValue?.ToString())
                {
                    return;
                }

                // A name can raise more than one flag. Grid_DegreeFormat sets both InvalidateGrid
                // and InvalidateGeoid, while GeoidModel has no prefix and sets only
                // InvalidateGeoid. For example, changing PPK_Freq from 1 to 2 sets only
                // InvalidateResults.
                if (e.SettingName.StartsWith("TG_"))
                {
                    InvalidateTransientGraphics = true;
                }

                if (e.SettingName.StartsWith("Grid_"))
                {
                    InvalidateGrid = true;
                }

                if (e.SettingName.StartsWith("PPK_"))
                {
                    InvalidateResults = true;
                }

                if (e.SettingName == "GeoidModel" || e.SettingName.StartsWith("Grid_DegreeFormat"))
                {
                    InvalidateGeoid = true;
                }
            }
            catch
            {
                // Any exception is logged and swallowed, so the setting change itself still goes
                // ahead.
                Utilities.WriteDebugCatch("SettingChanging");
            }
        }
        #endregion
        #region Help
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {

            // Opens the help topic for this dialog by its topic id.
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, @"IDH_AECC_PPK_OPTIONS_DLG");
        }
        #endregion
    }
}
