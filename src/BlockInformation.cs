using System.ComponentModel;
using System.Windows.Media;
using Autodesk.AutoCAD.DatabaseServices;

namespace PPK;

/// <summary>
/// A block offered as a marker: its name, id and a thumbnail in the marker's colour.
/// </summary>
public class BlockInformation : INotifyPropertyChanged
{
    public string Name { get; set; }
    public ObjectId Id { get; set; }
    public ImageSource Image { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;

    public void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
