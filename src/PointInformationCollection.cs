using System;
using System.ComponentModel;
using System.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace PPK
{
    /// <summary>
    /// Adds nothing to ObservableCollectionEx, so bindings to this collection see the same change
    /// notifications as the base type.
    /// </summary>
    public class PointInformationCollection : ObservableCollectionEx<GpsPointInformation> 
    {
        /// <summary>
        /// This an observable collection of points read from the GPS file.
        /// </summary>
        public PointInformationCollection() { }
    }

    /// <summary>
    /// Holds one survey reading; the auto-properties never raise PropertyChanged themselves, so a
    /// bound view only refreshes when NotifyPropertyChanged is called with the property's name
    /// after a change.
    /// </summary>
    public class GpsPointInformation : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or Sets the sequence number of the point 
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Gets or sets the role of the point (Base, Occupied, Moving)
        /// </summary>
        public PointType Role { get; set; }

        /// <summary>
        /// Gets or sets the time value of the coordinate data 
        /// </summary>
        public string Gpst { get; set; }

        /// <summary>
        /// Gets or Sets the UTC each point was collected
        /// </summary>
        public DateTime UTCTime { get; set; }

        /// <summary>
        /// Gets or sets the point latitude value
        /// </summary>
        public double Latitude { get; set; }
        
        /// <summary>
        /// Gets or sets the point longitude value
        /// </summary>
        public double Longitude { get; set; }
        
        /// <summary>
        /// Gets or sets the point elevation value
        /// </summary>
        public double Elevation { get; set; }

        /// <summary>
        /// Gets or sets the status code (Q value)
        /// </summary>
        public int Q { get; set; }

        /// <summary>
        /// Gets or sets the amount of visible satellites per GPS reading
        /// </summary>
        public int NS { get; set; }

        /// <summary>
        /// Defaults to 1 so that a point whose weight is never set still counts once in any
        /// weighted use.
        /// </summary>
        public int Weight { get; set; } = 1;

        /// <summary>
        /// Gets or sets the velocity in m/s
        /// </summary>
        public double Velocity { get; set; }
        
        /// <summary>
        /// Gets or sets the UTM/State Plane Easting
        /// </summary>
        public double X { get; set; }
        
        /// <summary>
        /// Gets or sets the Current UTM zone North
        /// </summary>
        public double Y { get; set; }
        
        /// <summary>
        /// Gets or sets the Current UTM zone Elevation
        /// </summary>
        public double Z { get; set; }

        /// <summary>
        /// Gets or sets the AutoCAD coordinates
        /// </summary>
        public Autodesk.AutoCAD.Geometry.Point3d Location { get; set; }
        
        /// <summary>
        /// Gets or sets the coordinate position based on the WGS-84 datum
        /// </summary>
        public double EcefX { get; set; }
        
        /// <summary>
        /// Gets or sets the coordinate position based on the WGS-84 datum
        /// </summary>
        public double EcefY { get; set; }
        
        /// <summary>
        /// Gets or sets the coordinate position based on the WGS-84 datum
        /// </summary>
        public double EcefZ { get; set; }

        /// <summary>
        /// Gets or sets the standard deviation of North(northing) direction
        /// </summary>
        public double SdN { get; set; }
        
        /// <summary>
        /// Gets or sets the standard deviation of East(easting) direction
        /// </summary>
        public double SdE { get; set; }
        
        /// <summary>
        /// Gets or sets the standard deviation of Up(down, vertical) direction
        /// </summary>
        public double SdU { get; set; }
        
        /// <summary>
        /// Gets or sets the standard deviation of the correlation between North(northing) and East(easting) directions
        /// </summary>
        public double SdNE { get; set; }
        
        /// <summary>
        /// Gets or sets the standard deviation of the correlation between East(easting) and Up(down, vertical) directions
        /// </summary>
        public double SdEU { get; set; }
        
        /// <summary>
        /// Gets or sets the standard deviation of the correlation between Up(down, vertical) and North(northing) directions
        /// </summary>
        public double SdUN { get; set; }

        /// <summary>
        /// Gets or sets any description attached to the coordinate (this corresponds to the MARKER NAME, or first token/field of a line in the gps data file
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Whether this point was filtered out by a filter applied to the point list
        /// Can be used to hide points on display
        /// </summary>
        public bool Filtered { get; set; } = false;

        /// <summary>
        /// Whether this point was removed from the point list, to eliminate invalid positions from consideration
        /// </summary>
        public bool Removed { get; set; } = false;

        /// <summary>
        /// An array containing the original values, before applying a selected coordinate system
        /// </summary>
        public string[] PointList { get; set; }

        /// <summary>
        /// True if this point has been selected by the user
        /// </summary>
        public bool IsSelected { get; set; } = false;

        /// <summary>
        /// An arbitrary, transient 3D AutoCAD object that uniquely identifies this point's representation on the CAD surface
        /// </summary>
        public Entity TransientGraphics { get; set; }

        /// <summary>
        /// Event handler for the OnPropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event routine that raises the event PropertyChanged that occurs after a property changes value
        /// </summary>
        /// <param name="propertyName"></param>
        public void NotifyPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising when no handler is attached, so calling this
            // before any binding exists is harmless.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
