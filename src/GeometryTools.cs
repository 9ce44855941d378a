/*
 * Previews survey points as on-screen transient markers and writes them into the drawing as Civil
 * 3D COGO points. DrawPointsOnScreen makes sure four marker block definitions exist, building
 * defaults through CreateBlock when a configured name is missing. It then draws each point that is
 * neither removed nor filtered as a transient block reference coloured by role, adds labels and a
 * tapered path through kinematic points, and can zoom and rescale the markers to the view. The
 * static _markers and _highlightedPoints collections hold every transient object so
 * ClearTransientGraphics and HighLightPoint can later erase or restyle them, which means
 * DrawPointsOnScreen has to run first. AddPointsToDrawing turns the same point list into styled
 * COGO points, with an optional 3D polyline and point group.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Internal;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Color = System.Windows.Media.Color;
using OpenMode = Autodesk.AutoCAD.DatabaseServices.OpenMode;
using Point2d = Autodesk.AutoCAD.Geometry.Point2d;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using Settings = PPK.Properties.Settings;

namespace PPK
{
    public class GeometryTools
    {
        /// <summary>
        /// Holds every transient entity made by a draw pass (marker references, the path polyline
        /// and labels) so ClearTransientGraphics can erase and dispose them; DrawPointsOnScreen
        /// replaces it with a new collection on each call.
        /// </summary>
        private static DBObjectCollection _markers;
        private static readonly Settings Settings = Settings.Default;
        /// <summary>
        /// Holds the transients currently shown in Highlight mode; HighLightPoint iterates it
        /// without a null check, so DrawPointsOnScreen must have created it first.
        /// </summary>
        private static DBObjectCollection _highlightedPoints;
        /// <summary>
        /// Per-role marker scale factors that persist between draw passes; they start at 1 and are
        /// recomputed only when DrawPointsOnScreen is called with bZoom, otherwise the previous
        /// values are reused.
        /// </summary>
        private static Scale3d _bScale = new Scale3d(1.0, 1.0, 1.0);
        private static Scale3d _cScale = new Scale3d(1.0, 1.0, 1.0);
        private static Scale3d _kScale = new Scale3d(1.0, 1.0, 1.0);
        private static Scale3d _oScale = new Scale3d(1.0, 1.0, 1.0);

        /// <summary>
        /// Each DrawMarker call goes through CreateBlock, which returns the existing definition
        /// when the block name is already in the table, so repeated calls add no duplicates.
        /// </summary>
        public static void MakeAllBlocks()
        {
            DrawMarkerBase();
            DrawMarkerComputed();
            DrawMarkerKinematic();
            DrawMarkerOccupied();
        }

        /// <summary>
        /// Returns the largest point number below 1,000,000 in the all-points group: the numbers
        /// are sorted ascending and the loop stops at the first one at or above the cutoff.
        /// Example: {5, 12, 1000000, 4294967294} returns 12. Numbers that AddPointsToDrawing counts
        /// down from 0xfffffffe therefore never count here.
        /// </summary>
        internal static uint GetHighestNumber()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc
                = Application.DocumentManager.MdiActiveDocument;
            CivilDocument civilDoc = CivilApplication.ActiveDocument;

            Database db = doc.Database;
            ObjectId allPtsGroupId = civilDoc.PointGroups.AllPointsPointGroupId;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // A single zero is the fallback, so an unreadable or missing group makes the loop
                // return 0.
                uint[] PointNumbers = new uint[1];
                try
                {
                    Autodesk.Civil.DatabaseServices.PointGroup PntGrp =
                        tr.GetObject(allPtsGroupId, OpenMode.ForRead)
                            as Autodesk.Civil.DatabaseServices.PointGroup;
                    if (PntGrp != null)
                    {
                        PointNumbers = PntGrp.GetPointNumbers().OrderBy(x => x).ToArray();
                    }
                }
                catch
                {
                    PointNumbers = new uint[1];
                }
                tr.Commit();

                // Because the array is sorted, the last value kept before the break is the highest
                // one in range; an empty group leaves num at 0.
                uint num = 0;
                foreach (uint i in PointNumbers)
                {
                    if (i >= 1000000)
                    {
                        break;
                    }
                    num = i;
                }
                return num;
            }
        }

        /// <summary>
        /// Creates one COGO point for each point that is not removed or filtered and whose role the
        /// settings allow. Each point takes its own number when Number parses as uint, or a free
        /// number counted down from 0xfffffffe otherwise. The point also gets its role's style, its
        /// name and its description. In the same transaction it can add a 3D polyline through the
        /// new points and extend or create a named point group, and it reports the count in a
        /// message box.
        /// </summary>
        internal static void AddPointsToDrawing(PointInformationCollection pointInfo, string sPointGroupName)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc
                = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return;
            }
            PointStyleInfo baseStyle = null;
            PointStyleInfo occupiedStyle = null;
            PointStyleInfo kinematicStyle = null;
            PointStyleInfo calculatedStyle = null;
            Point3dCollection pts = new Point3dCollection();
            // Every role gets a style even if no configured name matches, because GetPointStyles
            // falls back to the first style in alphabetical order.
            GetPointStyles(ref baseStyle, ref occupiedStyle, ref kinematicStyle, ref calculatedStyle);
            Database db = doc.Database;
            CivilDocument civildoc = CivilApplication.ActiveDocument;
            int count = 0;
            // Counter for points whose Number is not numeric. It starts at 4294967294 and moves
            // down, so generated numbers stay far above the numbered points and above
            // GetHighestNumber's cutoff.
            uint nextNumber = 0xfffffffe;
            List<string> numbers = new List<string>();
            // The lock is needed because the loop writes new COGO points, an optional polyline and
            // a point group into the database.
            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    foreach (GpsPointInformation pi in pointInfo)
                    {
                        try
                        {
                            // Removed or filtered points, and roles switched off in the settings,
                            // are skipped before any number is reserved, so they add nothing to
                            // the count, the path or the group.
                            if (pi.Removed || (pi.Filtered))
                            {
                                continue;
                            }
                            if (pi.Role == PointType.BasePoint && !Settings.InsertBase)
                            {
                                continue;
                            }
                            if (pi.Role == PointType.Calculated && !Settings.InsertCalculated)
                            {
                                continue;
                            }
                            if (pi.Role == PointType.Kinematic && !Settings.InsertKinematic)
                            {
                                continue;
                            }
                            if (pi.Role == PointType.Occupied && !Settings.InsertOccupied)
                            {
                                continue;
                            }

                            // NextPointNumber is set just before CogoPoints.Add so that the new
                            // point takes exactly this number.
                            SettingsCmdCreatePoints settings
                                = CivilApplication.ActiveDocument.Settings.GetSettings<SettingsCmdCreatePoints>();
                            // A numeric name that already exists in the drawing skips the whole
                            // point, so re-importing the same list adds nothing twice.
                            if (uint.TryParse(pi.Number, out uint pointNumber))
                            {
                                if (!civildoc.CogoPoints.Contains(pointNumber))
                                {
                                    settings.PointIdentity.NextPointNumber.Value = pointNumber;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                // Walks down from nextNumber to the first free number. Example: if
                                // 4294967294 is taken, the point gets 4294967293. The search runs
                                // only when the drawing already has points.
                                if (civildoc.CogoPoints.Count > 0)
                                {
                                    while (civildoc.CogoPoints.Contains(nextNumber))
                                    {
                                        nextNumber -= 1;
                                    }
                                }
                                settings.PointIdentity.NextPointNumber.Value = nextNumber;
                            }
                            Point3d pt = pi.Location;
                            pts.Add(pt);
                            // The true argument makes the collection use the NextPointNumber value
                            // set above rather than its own counter.
                            ObjectId pID = civildoc.CogoPoints.Add(pt, true);
                            Autodesk.Civil.DatabaseServices.CogoPoint point = tr.GetObject(pID, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.CogoPoint;
                            // A role outside these four keeps the default style that
                            // CogoPoints.Add applied.
                            switch (pi.Role)
                            {
                                case PointType.BasePoint:
                                    point.StyleId = baseStyle.Id;
                                    break;

                                case PointType.Occupied:
                                    point.StyleId = occupiedStyle.Id;
                                    break;

                                case PointType.Kinematic:
                                    point.StyleId = kinematicStyle.Id;
                                    break;

                                case PointType.Calculated:
                                    point.StyleId = calculatedStyle.Id;
                                    break;
                            }

                            // The group query below matches on these names, so every name added
                            // here is also collected in numbers.
                            point.PointName = pi.Number;
                            numbers.Add(pi.Number);
                            if (!string.IsNullOrEmpty(pi.Description))
                            {
                                point.RawDescription = pi.Description;
                            }
                            ++count;
                            // The counter moves down after every added point, numbered ones
                            // included, so the next generated number always starts below the last
                            // one used.
                            --nextNumber;
                        }
                        catch
                        {
                            // An exception for one point is logged and the loop goes on with the
                            // next point in the same transaction.
                            Utilities.WriteDebugCatch("AddPointsToDrawing");
                        }
                    }
                    string sPoly = "";
                    // The polyline follows the points in input order. It is built only from
                    // locations that got as far as CogoPoints.Add, and only when there are at
                    // least two.
                    if ((pts.Count > 1) && Settings.DrawPath)
                    {
                        Polyline3d poly = new Polyline3d(Poly3dType.SimplePoly, pts, false) { Layer = Settings.PathLayer };
                        BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                        ((BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite)).AppendEntity(poly);
                        tr.AddNewlyCreatedDBObject(poly, true);
                        sPoly = "and a 3D Polyline ";
                    }
                    // An existing group keeps its previous include names and the new names are
                    // appended comma-separated. Example: old "A1,A2" plus new 7 and 8 gives
                    // "A1,A2,7,8".
                    if (!string.IsNullOrEmpty(sPointGroupName))
                    {
                        ObjectId pgId;
                        string oldIds = "";
                        bool newPG = false;
                        if (!civildoc.PointGroups.Contains(sPointGroupName))
                        {
                            pgId = civildoc.PointGroups.Add(sPointGroupName);
                            newPG = true;
                        }
                        else
                        {
                            pgId = civildoc.PointGroups[sPointGroupName];
                        }
                        Autodesk.Civil.DatabaseServices.PointGroup pg = tr.GetObject(pgId, OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.PointGroup;
                        if (!newPG)
                        {
                            Autodesk.Civil.DatabaseServices.StandardPointGroupQuery spgq1 = pg.GetQuery() as Autodesk.Civil.DatabaseServices.StandardPointGroupQuery;
                            oldIds = spgq1?.IncludeNames;
                            if (!string.IsNullOrEmpty(oldIds))
                            {
                                oldIds += ",";
                            }
                        }
                        string newIds = string.Join(",", numbers);
                        oldIds += newIds;
                        // The query is replaced with a fresh StandardPointGroupQuery, so
                        // IncludeNames is the only setting carried over from the group's old
                        // query.
                        Autodesk.Civil.DatabaseServices.StandardPointGroupQuery spgq = new Autodesk.Civil.DatabaseServices.StandardPointGroupQuery
                        {
                            IncludeNames = oldIds
                        };
                        pg.SetQuery(spgq);
                    }
                    tr.Commit();
                    MessageBox.Show($@"{count} COGO Points {sPoly}added to the drawing.");
                }
            }
        }

        /// <summary>
        /// Reads all point styles into a list sorted by name. Each role starts with the
        /// alphabetically first style, which is set when c is 0. A role is then switched to the
        /// style whose name equals its configured name. When the drawing has no point styles, the
        /// ref arguments keep their incoming values.
        /// </summary>
        private static void GetPointStyles(ref PointStyleInfo bPtStyle, ref PointStyleInfo oPtStyle, ref PointStyleInfo kPtStyle, ref PointStyleInfo cPtStyle)
        {
            // The name-sorted order is what makes the first style, the fallback for every role,
            // predictable.
            SortedList<string, PointStyleInfo> styles = new SortedList<string, PointStyleInfo>();
            CivilDocument civildoc = CivilApplication.ActiveDocument;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            int c = 0;
            using (OpenCloseTransaction tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId ptstyid in civildoc.Styles.PointStyles)
                {
                    Autodesk.Civil.DatabaseServices.Styles.PointStyle point = tr.GetObject(ptstyid, OpenMode.ForRead)
                                                                                as Autodesk.Civil.DatabaseServices.Styles.PointStyle;
                    if (point == null)
                    {
                        continue;
                    }
                    PointStyleInfo psi = new PointStyleInfo
                    {
                        Id = point.ObjectId,
                        Name = point.Name
                    };
                    styles.Add(point.Name, psi);
                }

                foreach (PointStyleInfo ps in styles.Values)
                {
                    if (c == 0)
                    {
                        bPtStyle = ps;
                        oPtStyle = ps;
                        kPtStyle = ps;
                        cPtStyle = ps;
                    }
                    // Occupied points use the SPointStyle setting; the other roles use the setting
                    // named with their own initial letter.
                    if (ps.Name == Settings.SPointStyle)
                    {
                        oPtStyle = ps;
                    }
                    if (ps.Name == Settings.BPointStyle)
                    {
                        bPtStyle = ps;
                    }
                    if (ps.Name == Settings.KPointStyle)
                    {
                        kPtStyle = ps;
                    }
                    if (ps.Name == Settings.CPointStyle)
                    {
                        cPtStyle = ps;
                    }
                    c++;
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Moves the previous highlight back to normal drawing by re-adding those transients in
        /// DirectTopmost mode. It then re-adds each given point's marker in Highlight mode and
        /// records it in _highlightedPoints, so the next call can undo it. The points need
        /// TransientGraphics from an earlier DrawPointsOnScreen pass.
        /// </summary>
        public static void HighLightPoint(PointInformationCollection highLighted)
        {
            IntegerCollection ic = new IntegerCollection();
            using (TransientManager tm = TransientManager.CurrentTransientManager)
            {
                if (_highlightedPoints?.Count > 0)
                {
                    foreach (Drawable d in _highlightedPoints)
                    {
                        tm.EraseTransient(d, ic);
                        tm.AddTransient(d, TransientDrawingMode.DirectTopmost, 128, ic);
                    }
                }
                // Clearing here means only the markers passed in this call count as highlighted
                // afterwards.
                _highlightedPoints.Clear();
                foreach (GpsPointInformation pi in highLighted)
                {
                    tm.EraseTransient(pi.TransientGraphics, ic);
                    tm.AddTransient(pi.TransientGraphics, TransientDrawingMode.Highlight, 128, ic);
                    tm.UpdateTransient(pi.TransientGraphics, ic);
                    _highlightedPoints.Add(pi.TransientGraphics);
                }
            }
            Utils.SetFocusToDwgView();
        }

        private static void DrawGlyph(Point3d location)
        {
            using (TransientManager.CurrentTransientManager)
            {
                Circle c = new Circle(location, Vector3d.ZAxis, .01);
                _highlightedPoints.Add(c);
                Line ln = new Line(location, location + new Vector3d(.01, 0, 0));
                _highlightedPoints.Add(ln);
            }
        }

        /// <summary>
        /// Erases and disposes the marker of each point in turn; processing ends at the first point
        /// whose TransientGraphics is null.
        /// </summary>
        public static void ErasePointsOnScreen(PointInformationCollection pointInfo)
        {
            TransientManager tm = TransientManager.CurrentTransientManager;
            IntegerCollection ic = new IntegerCollection();
            foreach (GpsPointInformation pi in pointInfo)
            {
                if (pi.TransientGraphics == null)
                {
                    return;
                }
                tm.EraseTransient(pi.TransientGraphics, ic);
                pi.TransientGraphics.Dispose();
            }
        }

        /// <summary>
        /// Draws the point list as transient graphics in two passes over the points. The first pass
        /// gathers the extents of visible non-base points and the kinematic path; with bZoom it
        /// zooms to those extents and derives marker scales from the new view height. The second
        /// pass places a marker per visible point and zooms again over the placed points. bClear
        /// controls whether the previous pass's transients are erased first.
        /// </summary>
        public static void DrawPointsOnScreen(PointInformationCollection pointInfo, bool bZoom = false, bool bClear = true)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return;
            }
            Database db = doc.Database;
            if (bClear)
            {
                // Clearing happens before the collections are replaced below; after the
                // replacement the old transients can no longer be reached through these fields.
                ClearTransientGraphics();
            }
            Utils.SetFocusToDwgView();
            _markers = new DBObjectCollection();
            _highlightedPoints = new DBObjectCollection();
            Point3dCollection path = new Point3dCollection();
            string bName = Settings.TG_BBlock;
            string cName = Settings.TG_CBlock;
            string kName = Settings.TG_KBlock;
            string oName = Settings.TG_OBlock;
            // GetBlockId returns ObjectId.Null when the configured name is not in the block table,
            // and only then is the default marker block built.
            ObjectId baseBlockId = GetBlockId(bName);
            if (baseBlockId == ObjectId.Null)
            {
                baseBlockId = DrawMarkerBase();
            }

            ObjectId calculatedBlockId = GetBlockId(cName);
            if (calculatedBlockId == ObjectId.Null)
            {
                calculatedBlockId = DrawMarkerComputed();
            }

            ObjectId kinematicBlockId = GetBlockId(kName);
            if (kinematicBlockId == ObjectId.Null)
            {
                kinematicBlockId = DrawMarkerKinematic();
            }

            ObjectId occupiedBlockId = GetBlockId(oName);
            if (occupiedBlockId == ObjectId.Null)
            {
                occupiedBlockId = DrawMarkerOccupied();
            }
            Color baseColor = Settings.TG_ColorBase;
            Color calculatedColor = Settings.TG_ColorCalculated;
            Color kinematicColor = Settings.TG_ColorKinematic;
            Color occupiedColor = Settings.TG_ColorOccupied;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            using (TransientManager tm = TransientManager.CurrentTransientManager)
            {
                // Extents3d() starts uninitialised, so comparing against a new Extents3d later
                // tells whether any point was added.
                Extents3d ext = new Extents3d();
                IntegerCollection ic = new IntegerCollection();
                foreach (GpsPointInformation pi in pointInfo)
                {
                    Point3d pt = pi.Location;
                    if (pi.Role != PointType.BasePoint && !(pi.Removed || pi.Filtered))
                    {
                        ext.AddPoint(pt);
                    }
                    if (pi.Role == PointType.Kinematic && !(pi.Removed || pi.Filtered))
                    {
                        path.Add(pt);
                    }
                }
                if ((ext != new Extents3d()) && bZoom)
                {
                    // Passing the origin as centre selects Zoom's fit-to-extents path. The 1.05
                    // factor leaves a 5% margin, and the returned view height is what GetScale
                    // sizes the markers against.
                    double currentHeight = Zoom(ext.MinPoint, ext.MaxPoint, new Point3d(), 1.05);
                    _bScale = GetScale(baseBlockId, Settings.TG_BScale, currentHeight);
                    _cScale = GetScale(calculatedBlockId, Settings.TG_CScale, currentHeight);
                    _kScale = GetScale(kinematicBlockId, Settings.TG_KScale, currentHeight);
                    _oScale = GetScale(occupiedBlockId, Settings.TG_OScale, currentHeight);
                }

                // Builds a flat lightweight polyline; Z values are dropped. Capacity is twice the
                // point count because each segment gets an extra vertex.
                if (path.Count > 1 && Settings.TG_PathCheck)
                {
                    Polyline path3D = new Polyline(path.Count * 2) { Color = Autodesk.AutoCAD.Colors.Color.FromColor(Settings.TG_PColor) };
                    int pVertex = 0;
                    for (int i = 0; i < path.Count; i++)
                    {
                        Point3d pt = path[i];
                        Point2d pt2 = new Point2d(pt.X, pt.Y);
                        path3D.AddVertexAt(pVertex, pt2, 0, 0, 0);
                        pVertex++;
                        if (i < path.Count - 1)
                        {
                            Point3d pt1 = path[i + 1];
                            Point2d pt3 = new Point2d(pt1.X, pt1.Y);
                            // v points back from the next point toward the current one and is 10%
                            // of the segment. The extra vertex sits 90% along the segment.
                            // Example: (0,0) to (10,0) adds a vertex at (9,0) whose segment to
                            // (10,0) widens from 0 to 0.5, a wedge showing the direction of
                            // travel.
                            Vector2d v = pt3.GetVectorTo(pt2) * .1;
                            path3D.AddVertexAt(pVertex, pt3 + v, 0, v.Length * .5, 0);
                            pVertex++;
                        }
                    }
                    _markers.Add(path3D);
                    tm.AddTransient(path3D, TransientDrawingMode.DirectShortTerm, 128, ic);
                }
                // Second pass: every visible point gets a block reference in its role's colour and
                // current scale, and only Calculated points also get a label.
                foreach (GpsPointInformation pi in pointInfo)
                {
                    Point3d pt = pi.Location;
                    if (!(pi.Removed || pi.Filtered))
                    {
                        BlockReference pBlockRef = null;
                        switch (pi.Role)
                        {
                            case PointType.BasePoint:
                                pBlockRef = DrawMarkerByBlock(pt, baseBlockId, baseColor, _bScale, out _, false);
                                break;

                            case PointType.Calculated:
                                // Calculated points whose name ends in "ls" are drawn rotated 45
                                // degrees. The out point is the lower-right corner of the marker's
                                // extents, where the label is anchored.
                                pBlockRef = DrawMarkerByBlock(pt, calculatedBlockId, calculatedColor, _cScale, out Point3d lblPoint, pi.Number.EndsWith("ls"));
                                LabelPoint(pi.Number, lblPoint, _cScale.Y);

                                break;

                            case PointType.Kinematic:
                                pBlockRef = DrawMarkerByBlock(pt, kinematicBlockId, kinematicColor, _kScale, out _, false);
                                break;

                            case PointType.Occupied:
                                pBlockRef = DrawMarkerByBlock(pt, occupiedBlockId, occupiedColor, _oScale, out _, false);
                                break;
                        }
                        // Stored on the point so HighLightPoint and ErasePointsOnScreen can find
                        // this marker later; a role outside the switch stores null.
                        pi.TransientGraphics = pBlockRef;

                        if (pBlockRef != null)
                        {
                            // Points already selected are drawn directly in Highlight mode rather
                            // than normal short-term mode.
                            if (!pi.IsSelected)
                            {
                                tm.AddTransient(pBlockRef, TransientDrawingMode.DirectShortTerm, 128, ic);
                            }
                            else
                            {
                                tm.AddTransient(pBlockRef, TransientDrawingMode.Highlight, 128, ic);
                            }
                        }
                        // Base points count toward the final zoom only when ZoomToBase is set; the
                        // first pass always left them out.
                        if (pi.Role != PointType.BasePoint || Settings.ZoomToBase)
                        {
                            ext.AddPoint(pt);
                        }
                    }
                }
                // The second zoom covers the placed points, but the marker scales set after the
                // first zoom are not recalculated.
                if ((ext != new Extents3d()) && bZoom)
                {
                    Zoom(ext.MinPoint, ext.MaxPoint, new Point3d(), 1.05);
                }
                tr.Commit();
            }
            Utils.SetFocusToDwgView();
        }

        /// <summary>
        /// The label's top-left corner sits at the given point. Its text height equals the
        /// Calculated marker's Y scale factor, so labels grow and shrink with the markers. It goes
        /// into _markers so it is cleared with them.
        /// </summary>
        private static void LabelPoint(string name, Point3d pt, double scale)
        {
            MText mt = new MText
            {
                Location = pt,
                Attachment = AttachmentPoint.TopLeft,
                TextHeight = scale,
                Contents = name
            };
            _markers.Add(mt);
            TransientManager.CurrentTransientManager.AddTransient(mt, TransientDrawingMode.DirectShortTerm, 128,
                new IntegerCollection());
        }

        /// <summary>
        /// Scales the block so its height is scalePercent percent of the view height. Example: block
        /// height 2, scalePercent 2, view height 500 gives 2 × 500 / 200 = 5, so the marker stands 10
        /// units tall, 2% of 500.
        /// </summary>
        private static Scale3d GetScale(ObjectId oid, double scalePercent, double viewHeight)
        {
            using BlockReference test = new BlockReference(new Point3d(0, 0, 0), oid);
            // Extents of an unrotated reference at the origin with scale 1 give the block's own
            // height in drawing units.
            Extents3d bounds = test.GeometricExtents;
            double blockHeightInDWG = bounds.MaxPoint.Y - bounds.MinPoint.Y;
            double scaleFactor = scalePercent * viewHeight / (blockHeightInDWG * 100);
            return new Scale3d(scaleFactor, scaleFactor, scaleFactor);
        }

        /// <summary>
        /// Builds a circle of radius 1 at the origin crossed by two diagonal lines. Each line runs
        /// from one point at distance 2 to the opposite one, at 45/225 and -45/135 degrees, so the
        /// cross extends past the circle. quarterPi is atan(1), that is pi/4.
        /// </summary>
        private static ObjectId DrawMarkerComputed()
        {
            List<Entity> entList = new List<Entity>();
            double quarterPi = Math.Atan(1);
            Circle c = new Circle(new Point3d(0, 0, 0), Vector3d.ZAxis, 1);
            entList.Add(c);
            Vector3d vZ = Vector3d.ZAxis;
            Vector3d v = new Vector3d(2, 0, 0);
            Point3d lf = new Point3d(0, 0, 0) + v.RotateBy((quarterPi), vZ);
            Point3d rt = new Point3d(0, 0, 0) + v.RotateBy((-3 * quarterPi), vZ);
            Line l = new Line(lf, rt);
            entList.Add(l);
            lf = new Point3d(0, 0, 0) + v.RotateBy((-quarterPi), vZ);
            rt = new Point3d(0, 0, 0) + v.RotateBy((3 * quarterPi), vZ);
            Line l1 = new Line(lf, rt);
            entList.Add(l1);
            return CreateBlock("_PPK_Calculated", entList);
        }

        /// <summary>
        /// Builds a vertical post from the origin to (0,1) with two legs from its top down to
        /// (-0.5,0) and (0.5,0). The head is made of arcs and short lines between y≈1 and y≈1.9,
        /// and three concentric arcs of radii 0.125, 0.25 and 0.375 about (0,1.25) share one angle
        /// span. The insertion point is the post's foot, so references stand on the point location.
        /// </summary>
        private static ObjectId DrawMarkerBase()
        {
            List<Entity> entList = new List<Entity>();
            Point3d toppt = new Point3d(0, 1, 0);
            Line l = new Line(new Point3d(0, 0, 0), toppt);
            entList.Add(l);
            Line r = new Line(toppt, new Point3d(-.5, 0, 0));
            entList.Add(r);
            Line lf = new Line(toppt, new Point3d(.5, 0, 0));
            entList.Add(lf);
            toppt = new Point3d(0, 1.25, 0);
            Arc arc = new Arc(new Point3d(0, 1.45416667, 0), Vector3d.ZAxis, 0.4541667, 4.12947539, 5.29530257);
            entList.Add(arc);
            Line r1 = new Line(new Point3d(0.25, 1.075, 0), new Point3d(0.25, 1.125, 0));
            entList.Add(r1);
            Arc arc1 = new Arc(new Point3d(0, 0.74583333, 0), Vector3d.ZAxis, 0.4541667, 0.98788274, 2.15370992);
            entList.Add(arc1);
            Line lf1 = new Line(new Point3d(-0.25, 1.075, 0), new Point3d(-0.25, 1.125, 0));
            entList.Add(lf1);
            // toppt was moved to (0,1.25) above, so these three arcs are centred there and not at
            // the top of the post.
            Arc outer = new Arc(toppt, .125, 0.78539816, 2.35619449);
            entList.Add(outer);
            Arc middle = new Arc(toppt, .25, 0.78539816, 2.35619449);
            entList.Add(middle);
            Arc inner = new Arc(toppt, 0.375, 0.78539816, 2.35619449);
            entList.Add(inner);
            return CreateBlock("_PPK_Base", entList);
        }

        /// <summary>
        /// Shares the post and head with the base marker but has no legs. Its three concentric arcs
        /// are centred at (0,1.8) and run from 5·quarterPi to 7·quarterPi (225° to 315°), which
        /// places them below that centre.
        /// </summary>
        private static ObjectId DrawMarkerOccupied()
        {
            List<Entity> entList = new List<Entity>();
            double quarterPi = Math.Atan(1);
            Point3d toppt = new Point3d(0, 1, 0);
            Line l = new Line(new Point3d(0, 0, 0), toppt);
            entList.Add(l);
            Arc arc = new Arc(new Point3d(0, 1.45416667, 0), Vector3d.ZAxis, 0.4541667, 4.12947539, 5.29530257);
            entList.Add(arc);
            Line r1 = new Line(new Point3d(0.25, 1.075, 0), new Point3d(0.25, 1.125, 0));
            entList.Add(r1);
            Arc arc1 = new Arc(new Point3d(0, 0.74583333, 0), Vector3d.ZAxis, 0.4541667, 0.98788274, 2.15370992);
            entList.Add(arc1);
            Line lf1 = new Line(new Point3d(-0.25, 1.075, 0), new Point3d(-0.25, 1.125, 0));
            entList.Add(lf1);
            Arc outer = new Arc(new Point3d(0, 1.8, 0), 0.375, 5 * quarterPi, 7 * quarterPi);
            entList.Add(outer);
            Arc middle = new Arc(new Point3d(0, 1.8, 0), 0.25, 5 * quarterPi, 7 * quarterPi);
            entList.Add(middle);
            Arc inner = new Arc(new Point3d(0, 1.8, 0), 0.125, 5 * quarterPi, 7 * quarterPi);
            entList.Add(inner);
            return CreateBlock("_PPK_Occupied", entList);
        }

        /// <summary>
        /// Looks up a block definition by name and returns ObjectId.Null when it is absent. The
        /// transaction only reads.
        /// </summary>
        private static ObjectId GetBlockId(string blockName)
        {
            Database adb = Application.DocumentManager.MdiActiveDocument.Database;
            ObjectId oID = ObjectId.Null;
            using (Transaction tr = adb.TransactionManager.StartTransaction())
            {
                if (tr.GetObject(adb.BlockTableId, OpenMode.ForRead) is BlockTable bt)
                {
                    // Check to see if your block already exists...
                    if (bt.Has(blockName))
                    {
                        oID = bt[blockName];
                    }
                }

                tr.Commit();
            }

            return oID;
        }

        /// <summary>
        /// Creates a marker reference that is not added to the database, using the given scale and
        /// colour. The block's entities are ByBlock, so this colour is what shows. The reference is
        /// recorded in _markers for later clearing.
        /// </summary>
        private static BlockReference DrawMarkerByBlock(Point3d pt, ObjectId oid, Color color, Scale3d scale, out Point3d returnPoint, bool rot = false)
        {
            BlockReference pBlockRef = new BlockReference(pt, oid)
            {
                ScaleFactors = scale
            };
            pBlockRef.Color = Autodesk.AutoCAD.Colors.Color.FromColor(color);
            // atan(1) is pi/4, so rot turns the marker 45 degrees.
            pBlockRef.Rotation = rot ? Math.Atan(1) : 0;
            _markers.Add(pBlockRef);
            Extents3d ext = pBlockRef.GeometricExtents;
            // Lower-right corner of the placed marker's extents, keeping the point's elevation;
            // LabelPoint uses it as the label anchor.
            returnPoint = new Point3d(ext.MaxPoint.X, ext.MinPoint.Y, pt.Z);

            return pBlockRef;
        }

        /// <summary>
        /// Returns the ID of an existing block with this name without using entList. Otherwise it
        /// adds a new definition with origin (0,0,0), holding the given entities, and commits.
        /// ObjectId.Null comes back only when the block table cannot be opened as a BlockTable.
        /// </summary>
        private static ObjectId CreateBlock(string blockName, List<Entity> entList)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc
                = Application.DocumentManager.MdiActiveDocument;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            ObjectId id;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            using (doc.LockDocument())
            {
                if (tr.GetObject(db.BlockTableId, OpenMode.ForRead) is BlockTable bt)
                {
                    // Check to see if your block already exists...
                    if (bt.Has(blockName))
                    {
                        // Returning inside the using blocks disposes the transaction without a
                        // commit, which aborts it; nothing was changed at this point.
                        return bt[blockName];
                    }
                    BlockTableRecord btr = new BlockTableRecord
                    {
                        Name = blockName,
                        Origin = new Point3d(0, 0, 0)
                    };
                    foreach (Entity ent in entList)
                    {
                        // ByBlock colour lets each reference's Color, set in DrawMarkerByBlock,
                        // decide the marker colour per role.
                        ent.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByBlock, 0);
                        btr.AppendEntity(ent);
                    }
                    // The table was opened ForRead and must be upgraded to write before Add.
                    bt.UpgradeOpen();
                    bt.Add(btr);
                    tr.AddNewlyCreatedDBObject(btr, true);
                    id = btr.Id;
                    tr.Commit();
                    return id;
                }
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// Shares the post and head with the other markers. Its three concentric arcs are centred
        /// at (-0.5,1.55) and run counter-clockwise from 6·quarterPi (270°) to 0, the quarter below
        /// and to the right of that centre.
        /// </summary>
        private static ObjectId DrawMarkerKinematic()
        {
            List<Entity> entList = new List<Entity>();
            double quarterPi = Math.Atan(1);
            Line l = new Line(new Point3d(0, 0, 0), new Point3d(0, 1, 0));
            entList.Add(l);
            Arc arc = new Arc(new Point3d(0, 1.45416667, 0), Vector3d.ZAxis, 0.4541667, 4.12947539, 5.29530257);
            entList.Add(arc);
            Line r = new Line(new Point3d(0.25, 1.075, 0), new Point3d(0.25, 1.125, 0));
            entList.Add(r);
            Arc arc1 = new Arc(new Point3d(0, 0.74583333, 0), Vector3d.ZAxis, 0.4541667, 0.98788274, 2.15370992);
            entList.Add(arc1);
            Line lf = new Line(new Point3d(-0.25, 1.075, 0), new Point3d(-0.25, 1.125, 0));
            entList.Add(lf);
            Arc outer = new Arc(new Point3d(-.5, 1.55, 0), 0.375, 6 * quarterPi, 0);
            entList.Add(outer);
            Arc middle = new Arc(new Point3d(-.5, 1.55, 0), 0.25, 6 * quarterPi, 0);
            entList.Add(middle);
            Arc inner = new Arc(new Point3d(-.5, 1.55, 0), 0.125, 6 * quarterPi, 0);
            entList.Add(inner);
            return CreateBlock("_PPK_Kinematic", entList);
        }

        /// <summary>
        /// Erases and disposes every object in both transient collections. Nothing happens before
        /// the first draw pass, when _markers is still null. The collections are not emptied; the
        /// next DrawPointsOnScreen replaces them. Exceptions are logged, not thrown.
        /// </summary>
        internal static void ClearTransientGraphics()
        {
            try
            {
                TransientManager tm = TransientManager.CurrentTransientManager;
                IntegerCollection ic = new IntegerCollection();
                if (_markers == null)
                {
                    return;
                }
                foreach (DBObject obj in _markers)
                {
                    tm.EraseTransient(obj, ic);
                    obj.Dispose();
                }
                foreach (DBObject obj in _highlightedPoints)
                {
                    tm.EraseTransient(obj, ic);
                    obj.Dispose();
                }
            }
            catch
            {
                Utilities.WriteDebugCatch("ClearTransientGraphics");
            }
        }

        /// <summary>
        /// Sets the current view to show a window and returns the new view height, or 0 when
        /// dFactor is 0 and the size is left unchanged. If pMin and pMax are both the origin, the
        /// drawing extents are used. If pCenter is not the origin, the current view size is kept
        /// and recentred on it. Otherwise the view is fitted to pMin–pMax, widened to the view's
        /// aspect ratio and multiplied by dFactor.
        /// </summary>
        internal static double Zoom(Point3d pMin, Point3d pMax, Point3d pCenter, double dFactor)
        {
            double currentHeight = 0;
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database db = acDoc.Database;
            int cvport = Convert.ToInt32(Application.GetSystemVariable("CVPORT"));
            using (Transaction acTrans1 = db.TransactionManager.StartTransaction())
            {
                // Model space uses Extmin/Extmax. In a layout, CVPORT 1 is the paper-space
                // viewport itself, so it uses the paper extents; a floating viewport falls back to
                // the model extents.
                if (db.TileMode)
                {
                    if (pMin.Equals(new Point3d()) && pMax.Equals(new Point3d()))
                    {
                        pMin = db.Extmin;
                        pMax = db.Extmax;
                    }
                }
                else if (cvport == 1)
                {
                    if (pMin.Equals(new Point3d()) && pMax.Equals(new Point3d()))
                    {
                        pMin = db.Pextmin;
                        pMax = db.Pextmax;
                    }
                }
                else if (pMin.Equals(new Point3d()) && pMax.Equals(new Point3d()))
                {
                    pMin = db.Extmin;
                    pMax = db.Extmax;
                }
                using (ViewTableRecord acView = acDoc.Editor.GetCurrentView())
                {
                    var extents = new Extents3d();
                    // This composes a view-to-world matrix from the view direction, target and
                    // twist; it is inverted below to bring world points into view coordinates.
                    Matrix3d wcs2Dcs = Matrix3d.PlaneToWorld(acView.ViewDirection);
                    wcs2Dcs = Matrix3d.Displacement(acView.Target - Point3d.Origin) * wcs2Dcs;
                    wcs2Dcs = Matrix3d.Rotation(-acView.ViewTwist, acView.ViewDirection, acView.Target) * wcs2Dcs;
                    if (!pCenter.DistanceTo(Point3d.Origin).Equals(0))
                    {
                        pMin = new Point3d(pCenter.X - acView.Width / 2,
                                           pCenter.Y - acView.Height / 2, 0);
                        pMax = new Point3d((acView.Width / 2) + pCenter.X,
                                           (acView.Height / 2) + pCenter.Y, 0);
                    }
                    // A temporary line from pMin to pMax gives an axis-aligned box even when the
                    // corners arrive in any order.
                    using (Line acLine = new Line(pMin, pMax))
                    {
                        if (acLine.Bounds.HasValue)
                        {
                            extents = new Extents3d(acLine.Bounds.Value.MinPoint,
                                                    acLine.Bounds.Value.MaxPoint);
                        }
                    }
                    // Aspect ratio of the current view, used to widen the zoom window so it never
                    // clips in height.
                    var viewRatio = acView.Width / acView.Height;
                    wcs2Dcs = wcs2Dcs.Inverse();
                    // Transform the extents of the view
                    extents.TransformBy(wcs2Dcs);
                    double width;
                    double height;
                    Point2d ctrPoint;
                    if (!pCenter.DistanceTo(Point3d.Origin).Equals(0))
                    {
                        width = acView.Width;
                        height = acView.Height;
                        if (dFactor.Equals(0))
                        {
                            pCenter = pCenter.TransformBy(wcs2Dcs);
                        }
                        ctrPoint = new Point2d(pCenter.X, pCenter.Y);
                    }
                    else
                    {
                        // Width, height and centre come from the extents after they are
                        // transformed into view coordinates, which is the space in which
                        // ViewTableRecord.CenterPoint, Width and Height are given.
                        width = extents.MaxPoint.X - extents.MinPoint.X;
                        height = extents.MaxPoint.Y - extents.MinPoint.Y;
                        ctrPoint = new Point2d((extents.MaxPoint.X + extents.MinPoint.X) * 0.5,
                                               (extents.MaxPoint.Y + extents.MinPoint.Y) * 0.5);
                    }
                    // Example: view ratio 2 and extents 300 by 100: 300 > 200, so height becomes
                    // 150, and with dFactor 1.05 the view is 315 by 157.5 and 157.5 is returned.
                    if (width > (height * viewRatio))
                    {
                        height = width / viewRatio;
                    }
                    if (!dFactor.Equals(0))
                    {
                        acView.Height = height * dFactor;
                        acView.Width = width * dFactor;
                        currentHeight = acView.Height;
                    }
                    acView.CenterPoint = ctrPoint;
                    acDoc.Editor.SetCurrentView(acView);
                }
                acTrans1.Commit();
            }
            return currentHeight;
        }
    }
}
