/*
 * Exposes the per-user options as typed properties over ApplicationSettingsBase, each reading and
 * writing the base indexer under its own name. A value comes from the user's stored configuration
 * when there is one, and otherwise from its DefaultSettingValue text converted to the property
 * type. MainWindow reads the Grid_ flags to choose columns, the PPK_ values to set up RtkLibTools,
 * GeoidModel to pick the target geoid and Grid_DegreeFormat for angles, all through the one shared
 * Default instance.
 */
using System.Configuration;
using System.Windows.Media;

namespace PPK.Properties
{
    /// <summary>
    /// The user's settings, saved per user; the colours are kept as #AARRGGBB.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a synchronized SettingsBase, which is cast back to Settings. Every
        /// reader shares this one object, so a value set through it is seen by the next read
        /// anywhere in the plug-in.
        /// </summary>
        public static Settings Default { get; } = (Settings) Synchronized(new Settings());

        /// <summary>
        /// InsertBase, InsertCalculated, InsertKinematic and InsertOccupied follow the names of the
        /// four PointType values.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool InsertBase
        {
            // The indexer key must match the property name exactly: a misspelt key throws
            // SettingsPropertyNotFoundException, and the cast throws if the stored value has
            // another type.
            get => (bool) this["InsertBase"];
            // Setting changes only the value in memory; it is written to the user's configuration
            // when Save is called.
            set => this["InsertBase"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool InsertCalculated
        {
            get => (bool) this["InsertCalculated"];
            set => this["InsertCalculated"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool InsertKinematic
        {
            get => (bool) this["InsertKinematic"];
            set => this["InsertKinematic"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool InsertOccupied
        {
            get => (bool) this["InsertOccupied"];
            set => this["InsertOccupied"] = value;
        }

        /// <summary>
        /// The text False is converted by the bool type converter, so with no stored value both
        /// this and AddPointGroup read as false.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DrawPath
        {
            get => (bool) this["DrawPath"];
            set => this["DrawPath"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AddPointGroup
        {
            get => (bool) this["AddPointGroup"];
            set => this["AddPointGroup"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool TG_PathCheck
        {
            get => (bool) this["TG_PathCheck"];
            set => this["TG_PathCheck"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ZoomToBase
        {
            get => (bool) this["ZoomToBase"];
            set => this["ZoomToBase"] = value;
        }

        /// <summary>
        /// MainWindow.BuildColumns reads the Grid_ flags each time it runs; a false flag leaves its
        /// column or columns out entirely rather than hiding them.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Grid_TypeColumn
        {
            get => (bool) this["Grid_TypeColumn"];
            set => this["Grid_TypeColumn"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Grid_GPSTimeColumn
        {
            get => (bool) this["Grid_GPSTimeColumn"];
            set => this["Grid_GPSTimeColumn"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Grid_LocalTimeColumn
        {
            get => (bool) this["Grid_LocalTimeColumn"];
            set => this["Grid_LocalTimeColumn"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Grid_LatLongColumns
        {
            get => (bool) this["Grid_LatLongColumns"];
            set => this["Grid_LatLongColumns"] = value;
        }

        /// <summary>
        /// Off by default, so the ECEF X, Y and Z columns appear only after this is set.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Grid_ECEFColumns
        {
            get => (bool) this["Grid_ECEFColumns"];
            set => this["Grid_ECEFColumns"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Grid_NSColumn
        {
            get => (bool) this["Grid_NSColumn"];
            set => this["Grid_NSColumn"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Grid_QColumn
        {
            get => (bool) this["Grid_QColumn"];
            set => this["Grid_QColumn"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Grid_VColumn
        {
            get => (bool) this["Grid_VColumn"];
            set => this["Grid_VColumn"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Grid_DescriptionColumn
        {
            get => (bool) this["Grid_DescriptionColumn"];
            set => this["Grid_DescriptionColumn"] = value;
        }

        /// <summary>
        /// One flag shows or hides both Northing and Easting.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Grid_NEColumns
        {
            get => (bool) this["Grid_NEColumns"];
            set => this["Grid_NEColumns"] = value;
        }

        /// <summary>
        /// Off by default; this one flag covers all six standard-deviation columns, SdN through
        /// SdUN.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Grid_StandDevColumns
        {
            get => (bool) this["Grid_StandDevColumns"];
            set => this["Grid_StandDevColumns"] = value;
        }

        /// <summary>
        /// Strings are stored as given; nothing here checks them against what the drawing holds.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public string PathLayer
        {
            get => (string) this["PathLayer"];
            set => this["PathLayer"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Standard")]
        public string BPointStyle
        {
            get => (string) this["BPointStyle"];
            set => this["BPointStyle"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Standard")]
        public string KPointStyle
        {
            get => (string) this["KPointStyle"];
            set => this["KPointStyle"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Standard")]
        public string SPointStyle
        {
            get => (string) this["SPointStyle"];
            set => this["SPointStyle"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Standard")]
        public string CPointStyle
        {
            get => (string) this["CPointStyle"];
            set => this["CPointStyle"] = value;
        }

        /// <summary>
        /// Block names whose defaults carry the four PointType names after a _PPK_ prefix.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("_PPK_Base")]
        public string TG_BBlock
        {
            get => (string) this["TG_BBlock"];
            set => this["TG_BBlock"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("_PPK_Calculated")]
        public string TG_CBlock
        {
            get => (string) this["TG_CBlock"];
            set => this["TG_CBlock"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("_PPK_Kinematic")]
        public string TG_KBlock
        {
            get => (string) this["TG_KBlock"];
            set => this["TG_KBlock"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("_PPK_Occupied")]
        public string TG_OBlock
        {
            get => (string) this["TG_OBlock"];
            set => this["TG_OBlock"] = value;
        }

        /// <summary>
        /// MainWindow.Process hands the PPK_ strings to RtkLibTools unparsed; the mask default is
        /// the text 15, not a number.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("15")]
        public string PPK_ElevationMask
        {
            get => (string) this["PPK_ElevationMask"];
            set => this["PPK_ElevationMask"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("l1+l2")]
        public string PPK_Freq
        {
            get => (string) this["PPK_Freq"];
            set => this["PPK_Freq"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public string PPK_Interval
        {
            get => (string) this["PPK_Interval"];
            set => this["PPK_Interval"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("off")]
        public string PPK_TimeInterpolation
        {
            get => (string) this["PPK_TimeInterpolation"];
            set => this["PPK_TimeInterpolation"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PPK_ExcludedSats
        {
            get => (string) this["PPK_ExcludedSats"];
            set => this["PPK_ExcludedSats"] = value;
        }

        /// <summary>
        /// Compared by exact name with the geoid library in MainWindow's constructor; when no model
        /// has this name, the library's first model is used.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string GeoidModel
        {
            get => (string) this["GeoidModel"];
            set => this["GeoidModel"] = value;
        }

        /// <summary>
        /// Parsed by MainWindow.ReadDegreeFormat with the case-sensitive Enum.TryParse, so the
        /// default must keep the exact spelling Dms to map to DegreeFormats.Dms; text that does not
        /// parse gives Dms anyway.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Dms")]
        public string Grid_DegreeFormat
        {
            get => (string) this["Grid_DegreeFormat"];
            set => this["Grid_DegreeFormat"] = value;
        }

        /// <summary>
        /// The only int setting: its default text is converted to the number 1 and handed unchanged
        /// to RtkLibTools.SatSystems.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int PPK_SatSystems
        {
            get => (int) this["PPK_SatSystems"];
            set => this["PPK_SatSystems"] = value;
        }

        /// <summary>
        /// Four double settings, each converted from the default text 2.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public double TG_BScale
        {
            get => (double) this["TG_BScale"];
            set => this["TG_BScale"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public double TG_CScale
        {
            get => (double) this["TG_CScale"];
            set => this["TG_CScale"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public double TG_KScale
        {
            get => (double) this["TG_KScale"];
            set => this["TG_KScale"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public double TG_OScale
        {
            get => (double) this["TG_OScale"];
            set => this["TG_OScale"] = value;
        }

        /// <summary>
        /// The default #FFFF0000 has alpha FF and red FF with no green or blue, which is opaque
        /// red; a stored value goes through the Color type converter the same way.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("#FFFF0000")]
        public Color TG_ColorBase
        {
            // The cast unboxes a Color struct, so a stored value of another type throws instead of
            // giving null.
            get => (Color) this["TG_ColorBase"];
            set => this["TG_ColorBase"] = value;
        }

        /// <summary>
        /// #FF00FFFF is opaque green plus blue, which is cyan.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("#FF00FFFF")]
        public Color TG_ColorCalculated
        {
            get => (Color) this["TG_ColorCalculated"];
            set => this["TG_ColorCalculated"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("#FF00FF00")]
        public Color TG_ColorKinematic
        {
            get => (Color) this["TG_ColorKinematic"];
            set => this["TG_ColorKinematic"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("#FFFFFF00")]
        public Color TG_ColorOccupied
        {
            get => (Color) this["TG_ColorOccupied"];
            set => this["TG_ColorOccupied"] = value;
        }

        /// <summary>
        /// Defaults to opaque magenta, #FFFF00FF; unlike the four TG_Color settings, it is not tied
        /// to a PointType by name.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("#FFFF00FF")]
        public Color TG_PColor
        {
            get => (Color) this["TG_PColor"];
            set => this["TG_PColor"] = value;
        }
    }
}
