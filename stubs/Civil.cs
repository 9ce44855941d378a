// Stands in for the host (Civil 3D): the active drawing's Civil document with its point groups
// (the all-points group first), COGO points, the point style Standard and the create-points
// settings, all kept in the drawing's database.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;

namespace Autodesk.Civil.ApplicationServices
{
    public static class CivilApplication
    {
        private static CivilDocument _activeDocument;

        public static CivilDocument ActiveDocument => _activeDocument ??=
            new CivilDocument(AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database);
    }

    public class CivilDocument
    {
        internal CivilDocument(Database database)
        {
            Settings = new SettingsRoot();
            CogoPoints = new CogoPointCollection(database, Settings.GetSettings<SettingsCmdCreatePoints>());
            PointGroups = new PointGroupCollection(database, CogoPoints);
            Styles = new StylesRoot(database);
        }

        public PointGroupCollection PointGroups { get; }
        public CogoPointCollection CogoPoints { get; }
        public StylesRoot Styles { get; }
        public SettingsRoot Settings { get; }
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    public class CogoPoint : DBObject
    {
        public uint PointNumber { get; internal set; }
        public Point3d Location { get; internal set; }
        public ObjectId StyleId { get; set; }
        public string PointName { get; set; }
        public string RawDescription { get; set; }
    }

    public class CogoPointCollection
    {
        private readonly Database _database;
        private readonly SettingsCmdCreatePoints _settings;
        private readonly List<CogoPoint> _points = new();

        internal CogoPointCollection(Database database, SettingsCmdCreatePoints settings)
        {
            _database = database;
            _settings = settings;
        }

        internal IEnumerable<CogoPoint> Points => _points;

        public int Count => _points.Count;

        public bool Contains(uint pointNumber) => _points.Any(p => p.PointNumber == pointNumber);

        /// <summary>
        /// Numbers the point from the create-points setting (or from 1), stepping past numbers in
        /// use, and moves the setting on to the number after it.
        /// </summary>
        public ObjectId Add(Point3d location, bool useNextPointNumberSetting)
        {
            var number = useNextPointNumberSetting ? _settings.PointIdentity.NextPointNumber.Value : 1;
            while (Contains(number))
                number++;
            var point = new CogoPoint {PointNumber = number, Location = location};
            _points.Add(point);
            _settings.PointIdentity.NextPointNumber.Value = number + 1;
            return _database.Add(point);
        }
    }

    public abstract class PointGroupQuery
    {
    }

    public class StandardPointGroupQuery : PointGroupQuery
    {
        public string IncludeNames { get; set; }
    }

    /// <summary>
    /// With no query the group holds every point; a standard query holds the points whose names
    /// its include list gives, comma separated.
    /// </summary>
    public class PointGroup : DBObject
    {
        private readonly CogoPointCollection _points;
        private PointGroupQuery _query;

        internal PointGroup(string name, CogoPointCollection points)
        {
            Name = name;
            _points = points;
        }

        public string Name { get; }

        public PointGroupQuery GetQuery() => _query;

        public void SetQuery(PointGroupQuery query) => _query = query;

        public uint[] GetPointNumbers()
        {
            var names = (_query as StandardPointGroupQuery)?.IncludeNames?.Split(',');
            return _points.Points.Where(p => _query == null || names?.Contains(p.PointName) == true)
                .Select(p => p.PointNumber).ToArray();
        }
    }

    public class PointGroupCollection : IEnumerable<ObjectId>
    {
        private readonly Database _database;
        private readonly CogoPointCollection _points;
        private readonly Dictionary<string, ObjectId> _groups = new(StringComparer.OrdinalIgnoreCase);

        internal PointGroupCollection(Database database, CogoPointCollection points)
        {
            _database = database;
            _points = points;
            AllPointsPointGroupId = Add("_All Points");
        }

        public ObjectId AllPointsPointGroupId { get; }

        public ObjectId this[string name] => _groups[name];

        public bool Contains(string name) => _groups.ContainsKey(name);

        public ObjectId Add(string name) => _groups[name] = _database.Add(new PointGroup(name, _points));

        public IEnumerator<ObjectId> GetEnumerator() => _groups.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public class PointStyle : DBObject
    {
        public string Name { get; internal set; }
    }

    public class StylesRoot
    {
        private readonly List<ObjectId> _pointStyles = new();

        internal StylesRoot(Database database)
        {
            _pointStyles.Add(database.Add(new PointStyle {Name = "Standard"}));
        }

        public IEnumerable<ObjectId> PointStyles => _pointStyles;
    }
}

namespace Autodesk.Civil.Settings
{
    public class SettingsRoot
    {
        private readonly Dictionary<Type, object> _settings = new();

        public T GetSettings<T>() where T : class, new()
        {
            if (!_settings.TryGetValue(typeof(T), out var settings))
                _settings[typeof(T)] = settings = new T();
            return (T) settings;
        }
    }

    public class SettingsCmdCreatePoints
    {
        public SettingsPointIdentity PointIdentity { get; } = new();
    }

    public class SettingsPointIdentity
    {
        public SettingProperty<uint> NextPointNumber { get; } = new() {Value = 1};
    }

    public class SettingProperty<T>
    {
        public T Value { get; set; }
    }
}
