/*
 * Name and ObjectId pairs that fill the window's point style and layer lists and hold each chosen
 * entry.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace PPK
{
    public class PointStyleInfo
    {
        public string Name { get; set; }
        public ObjectId Id { get; set; }
    }

    public class LayerInformation
    {
        public string Name { get; set; }
        public ObjectId Id { get; set; }
    }
}
