/*
 * Collects the options for inserting surveyed points: which point roles (base, calculated,
 * kinematic, occupied) to insert and with which point style each, whether to draw a path and on
 * which layer, and whether to add the points to a point group. Construction reads the drawing's
 * layers and point styles, sorts them by name, defaults each selection to the first name, and then
 * switches it to the saved name when one matches. It then restores the check states from the user
 * settings. Callers set the point counts before calling FormatCheckBoxStrings, which builds the
 * labels and fills the point group list. Insert saves the settings, sets BInsert and hides the
 * window, so its properties stay readable afterwards.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using System.Windows.Controls;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace PPK
{
    /// <summary>
    /// Interaction logic for InsertWindow.xaml
    /// </summary>
    public partial class InsertWindow : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, and every constructor reassigns it to Properties.Settings.Default, so all
        /// instances read and write the same settings object.
        /// </summary>
        private static Properties.Settings _settings;
        /// <summary>
        /// The counts shown in the check box labels. They raise no change notification, so they
        /// must be set before FormatCheckBoxStrings runs for the labels to show them.
        /// </summary>
        public int IBase { get; set; }
        public int ICalculated { get; set; }
        public int IKinematic { get; set; }
        public int IOccupied { get; set; }
        public int IFlags { get; set; }
        /// <summary>
        /// Cleared to an empty string by InsertButton_Click when the point group box is unchecked,
        /// so an empty name means no point group was chosen.
        /// </summary>
        public string SPointGroupName { get; set; }

        /// <summary>
        /// The role flags are copied from the settings in GetSettings and written back in
        /// SaveSettings.
        /// </summary>
        public bool BBase { get; set; }
        public bool BCalculated { get; set; }
        public bool BKinematic { get; set; }
        public bool BOccupied { get; set; }
        /// <summary>
        /// False from construction until Insert is clicked. Hiding the window leaves it true.
        /// </summary>
        public bool BInsert { get; set; }

        /// <summary>
        /// Static, so the selections are shared by every instance. GetPointStyleNames assigns them,
        /// and SaveSettings reads their names.
        /// </summary>
        public static PointStyleInfo SelectedBasePointStyle { get; set; }
        public static PointStyleInfo SelectedOccupiedPointStyle { get; set; }
        public static PointStyleInfo SelectedKinematicPointStyle { get; set; }
        public static PointStyleInfo SelectedCalculatedPointStyle { get; set; }
        /// <summary>
        /// Assigned by GetLayerInformation and read by SaveSettings for the path layer name.
        /// </summary>
        public static LayerInformation SelectedLayer { get; set; }
        /// <summary>
        /// Filled once during construction, in name order, and bound through DataContext.
        /// </summary>
        public ObservableCollection<PointStyleInfo> PointStyleInfoCollection { get; set; } = new ObservableCollection<PointStyleInfo>();
        public ObservableCollection<LayerInformation> LayerCollection { get; set; } = new ObservableCollection<LayerInformation>();

        /// <summary>
        /// The order matters: the settings reference has to exist before the lists pick saved
        /// selections, and DataContext is set only after LoadSettings has filled the flags and
        /// selections, which raise no change notification.
        /// </summary>
        public InsertWindow()
        {
            InitializeComponent();
            BInsert = false;
            _settings = Properties.Settings.Default;
            LoadSettings();
            this.DataContext = this;
        }

        private void LoadSettings()
        {
            GetLayerInformation();
            GetPointStyleNames();
            GetSettings();
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Each role's style list is enabled only when that role is set to be inserted. The path
        /// layer list and the point group name list follow their check boxes in the same way,
        /// matching what the click handlers do later.
        /// </summary>
        private void GetSettings()
        {
            this.BBase = _settings.InsertBase;
            this.BCalculated = _settings.InsertCalculated;
            this.BKinematic = _settings.InsertKinematic;
            this.BOccupied = _settings.InsertOccupied;
            this.BasePointStyle.IsEnabled = _settings.InsertBase;
            this.CalculatedPointStyle.IsEnabled = _settings.InsertCalculated;
            this.KinematicPointStyle.IsEnabled = _settings.InsertKinematic;
            this.OccupiedPointStyle.IsEnabled = _settings.InsertOccupied;
            this.DrawPathCheckBox.IsChecked = _settings.DrawPath;
            this.LayerListComboBox.IsEnabled = _settings.DrawPath;
            this.PointGroupCheck.IsChecked = _settings.AddPointGroup;
            this.PointGroupNameComboBox.IsEnabled = _settings.AddPointGroup;
        }
        
        /// <summary>
        /// Reads SelectedLayer and the four selected styles by Name, so the loaders must have
        /// assigned them during construction. Save persists the values to the user settings.
        /// </summary>
        private void SaveSettings()
        {
            _settings.InsertBase = BBase;
            _settings.InsertCalculated = BCalculated;
            _settings.InsertKinematic = BKinematic;
            _settings.InsertOccupied = BOccupied;
            _settings.PathLayer = SelectedLayer.Name;
            // IsChecked is a nullable bool, so comparing with true turns the indeterminate state
            // into false.
            _settings.DrawPath = DrawPathCheckBox.IsChecked == true;
            _settings.AddPointGroup = PointGroupCheck.IsChecked == true;
            _settings.BPointStyle = SelectedBasePointStyle.Name;
            _settings.KPointStyle = SelectedKinematicPointStyle.Name;
            _settings.SPointStyle = SelectedOccupiedPointStyle.Name;
            _settings.CPointStyle = SelectedCalculatedPointStyle.Name;
            _settings.Save();
        }
        
        /// <summary>
        /// This handler and the four below keep a dependent control's enabled state in step with
        /// its check box. A sender that is not a CheckBox is ignored.
        /// </summary>
        private void PathCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkBox) return;
            this.LayerListComboBox.IsEnabled = checkBox.IsChecked == true;
        }

        private void InsertBase_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkBox) return;
            this.BasePointStyle.IsEnabled = checkBox.IsChecked == true;
        }

        private void InsertCalculated_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkBox) return;
            this.CalculatedPointStyle.IsEnabled = checkBox.IsChecked == true;
        }

        private void InsertOccupied_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkBox) return;
            this.OccupiedPointStyle.IsEnabled = checkBox.IsChecked == true;
        }

        private void InsertKinematic_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkBox) return;
            this.KinematicPointStyle.IsEnabled = checkBox.IsChecked == true;
        }
        
        private void PointGroupCheck_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not CheckBox checkBox) return;
            this.PointGroupNameComboBox.IsEnabled = checkBox.IsChecked == true;
        }
        
        /// <summary>
        /// Rebuilds each label as "Insert N role point(s)" with N in bold. For example, IBase = 12
        /// gives "Insert 12 base point(s)". Setting Text to an empty string first removes the
        /// previous inlines, so the label is rebuilt rather than added to.
        /// </summary>
        public  void FormatCheckBoxStrings()
        {
            BaseText.Text = "";
            BaseText.Inlines.Add("Insert ");
            BaseText.Inlines.Add( new Run($@"{IBase}") {FontWeight = FontWeights.Bold});
            BaseText.Inlines.Add( new Run(@" base point(s)") { FontWeight = FontWeights.Normal });
            
            CalculatedText.Text = "";
            CalculatedText.Inlines.Add("Insert ");
            CalculatedText.Inlines.Add( new Run($@"{ICalculated}") {FontWeight = FontWeights.Bold});
            CalculatedText.Inlines.Add( new Run(@" calculated point(s)") { FontWeight = FontWeights.Normal });

            OccupiedText.Text = "";
            OccupiedText.Inlines.Add("Insert ");
            OccupiedText.Inlines.Add( new Run($@"{IOccupied}") {FontWeight = FontWeights.Bold});
            OccupiedText.Inlines.Add( new Run(@" occupied point(s)") { FontWeight = FontWeights.Normal });
            
            KinematicText.Text = "";
            KinematicText.Inlines.Add("Insert ");
            KinematicText.Inlines.Add( new Run($@"{IKinematic}") {FontWeight = FontWeights.Bold});
            KinematicText.Inlines.Add( new Run(@" kinematic point(s)") { FontWeight = FontWeights.Normal });

            //  Populate the Point Groups
            PointGroupCollection pointGroups = CivilApplication.ActiveDocument.PointGroups;
            // The groups are only read, so the transaction is disposed without Commit.
            using (Transaction transaction = Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in pointGroups )
                {
                    // Only objects that open as PointGroup are listed, and their names are added
                    // in database order, unsorted.
                    if (transaction.GetObject(id, OpenMode.ForRead) is PointGroup pointGroup) this.PointGroupNameComboBox.Items.Add(pointGroup.Name);
                }
            }
        }

        /// <summary>
        /// Keying a SortedList by style name yields the styles alphabetically. For example, with
        /// styles Cross, Default and Marker and a saved BPointStyle of Marker, base gets Marker.
        /// Any role whose saved name matches nothing keeps Cross, the first name.
        /// </summary>
        private void GetPointStyleNames()
        {
            SortedList<string,PointStyleInfo> pointList = new SortedList<string,PointStyleInfo>();
            CivilDocument civilDocument = CivilApplication.ActiveDocument;

            Database database = Core.Application.DocumentManager.MdiActiveDocument.Database;
            int ix = 0;
            using (OpenCloseTransaction openCloseTransaction = database.TransactionManager.StartOpenCloseTransaction())
            {
                foreach(ObjectId id in  civilDocument.Styles.PointStyles)
                {
                    if (openCloseTransaction.GetObject(id, OpenMode.ForRead) is not PointStyle pointStyle) continue;
                    PointStyleInfo pointStyleInfo = new PointStyleInfo
                    {
                        Id = pointStyle.ObjectId,
                        Name = pointStyle.Name
                    };
                    // SortedList.Add throws ArgumentException if the same name is added twice.
                    pointList.Add(pointStyle.Name, pointStyleInfo);
                }
                foreach (PointStyleInfo psi in pointList.Values)
                {
                    // The first style in name order becomes the default for all four roles. The
                    // matches below can then override it per role.
                    if (ix == 0)
                    {
                        SelectedOccupiedPointStyle = psi;
                        SelectedBasePointStyle = psi;
                        SelectedKinematicPointStyle = psi;
                        SelectedCalculatedPointStyle = psi;
                    }
                    
                    this.PointStyleInfoCollection.Add(psi);

                    if (psi.Name == _settings.SPointStyle)
                    {
                        SelectedOccupiedPointStyle = psi;
                    }
                    if (psi.Name == _settings.BPointStyle)
                    {
                        SelectedBasePointStyle = psi;
                    }
                    if (psi.Name == _settings.KPointStyle)
                    {
                        SelectedKinematicPointStyle = psi;
                    }
                    if (psi.Name == _settings.CPointStyle)
                    {
                        SelectedCalculatedPointStyle = psi;
                    }

                    ix++;
                }
                // Commit on this read-only transaction only ends it. No objects were changed.
                openCloseTransaction.Commit();
            }
        }

        private void InsertButton_Click(object sender, RoutedEventArgs e)
        {
            //  Save only the current settings, on OK
            SaveSettings();
            // Runs after SaveSettings, so the saved AddPointGroup flag reflects the check box
            // itself.
            if (this.PointGroupCheck.IsChecked == false) SPointGroupName = "";
            BInsert = true;
            this.Hide();  //  Closes the form leaving it in memory ready to restart
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help topic identified by this string.
            Application.InvokeHelp(null, "IDH_AECC_PPK_INSERT_DLG");
        }

        /// <summary>
        /// Method reads the layer information into the layer collection
        /// </summary>
        private void GetLayerInformation()
        {
            // Same pattern as GetPointStyleNames. Layers are sorted by name, the first name is the
            // default, and the saved PathLayer name replaces it when a layer with that name
            // exists.
            SortedList<string, LayerInformation> layerList = new SortedList<string, LayerInformation>();

            Database database = Core.Application.DocumentManager.MdiActiveDocument.Database;
            int ix = 0;
            using (OpenCloseTransaction openCloseTransaction = database.TransactionManager.StartOpenCloseTransaction())
            {
                // Open the LayerTable for read
                if (openCloseTransaction.GetObject(database.LayerTableId, OpenMode.ForRead) is not LayerTable layerTable) return;
                foreach (ObjectId id in layerTable)
                {
                    if (openCloseTransaction.GetObject(id, OpenMode.ForRead) is not LayerTableRecord layerTableRecord) continue;
                    LayerInformation layerInformation = new LayerInformation
                    {
                        Id = layerTableRecord.ObjectId,
                        Name = layerTableRecord.Name
                    };
                    // SortedList.Add throws ArgumentException on a repeated layer name.
                    layerList.Add(layerTableRecord.Name, layerInformation);
                }
                foreach (LayerInformation li in layerList.Values)
                {
                    if (ix == 0)
                    {
                        SelectedLayer = li;
                    }
                    this.LayerCollection.Add(li);
                    if (li.Name == _settings.PathLayer)
                    {
                        SelectedLayer = li;
                    }
                    ix++;
                }
                openCloseTransaction.Commit();
            }
        }
    }
}
