/*
 * Runs base 0759 and rover 3040, or 0759 alone, through RtkLibTools with one UTM 54 north
 * transformation and checks the returned points: roles, numbering, quality and satellite counts,
 * GPS and UTC times, positions, velocities, how each option property changes the output, the
 * weighted mean from Calculate, and the errors for a rover without a base and for a run with no
 * solution.
 */
using System;
using System.IO;
using System.Linq;
using AeccGeoidTool;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace PPK.Tests;

/// <summary>
/// Runs Debian's rnx2rtkp on the sample; the tests share the sample's output files, so they run
/// one after another in this class.
/// </summary>
public class RtkLibToolsTests
{
    /// <summary>
    /// Shared by every test: UTM 54 north from its id, no second argument, and the World geoid
    /// model.
    /// </summary>
    private static readonly TransformationTools Utm54 = new(GeoCoordinateSystem.Create("UTM84-54N").WktRepresentation,
        null, GeoidModelLibrary.GetGeoidLibrary()["World"]);

    private static RinexFileInformation Receiver(string file, ReceiverRole role) =>
        new(Path.Combine("data", file)) {Role = role};

    /// <summary>
    /// Each read builds a new RinexFileInformation, so a test that changes one receiver's antenna
    /// or times leaves the others as read.
    /// </summary>
    private static RinexFileInformation Base => Receiver("07590920.05o", ReceiverRole.Base);
    private static RinexFileInformation Rover => Receiver("30400920.05o", ReceiverRole.Rover);

    [Fact]
    public void BaseAndRoverGiveTheBasePointAndFixedKinematicPoints()
    {
        // The base point keeps its marker name 0759 as its number; the ten kinematic points take
        // 101 to 110.
        var points = new RtkLibTools(Utm54).Process(new[] {Base, Rover}, 101);

        Assert.Equal(11, points.Count);
        var basePoint = points[0];
        Assert.Equal(PointType.BasePoint, basePoint.Role);
        Assert.Equal("0759", basePoint.Number);
        Assert.Equal(-3976219.5082, basePoint.EcefX, 4);
        var kinematic = points.Skip(1).ToList();
        Assert.All(kinematic, p => Assert.Equal(PointType.Kinematic, p.Role));
        Assert.Equal(Enumerable.Range(101, 10).Select(n => n.ToString()), kinematic.Select(p => p.Number));
        Assert.All(kinematic, p => Assert.Equal(1, p.Q));
        Assert.All(kinematic, p => Assert.Equal(7, p.NS));
        Assert.All(kinematic, p => Assert.Equal("3040", p.Description));
        var first = kinematic[0];
        // Week 1316, second 518400 is 2005-04-02 00:00:00 GPS time, and the expected UTC time is
        // 18 seconds earlier; the tenth point, 270 seconds later, shows epochs 30 seconds apart.
        Assert.Equal("1316 518400.000", first.Gpst);
        Assert.Equal(new DateTime(2005, 4, 1, 23, 59, 42), first.UTCTime);
        Assert.Equal(new DateTime(2005, 4, 2, 0, 4, 12), kinematic[9].UTCTime);
        Assert.Equal(35.1320662, first.Latitude, 7);
        Assert.Equal(139.6243008, first.Longitude, 7);
        Assert.Equal(75.68, first.Elevation, 2);
        // The local coordinates are the projected llh.
        var local = Utm54.TransformLocal(new[] {first.Latitude, first.Longitude, first.Elevation});
        Assert.Equal(local[0], first.X, 3);
        Assert.Equal(local[1], first.Y, 3);
        Assert.Equal(first.Elevation, first.Z, 3);
        Assert.Equal(first.X, first.Location.X);
        Assert.Equal(first.Y, first.Location.Y);
        Assert.Equal(0, first.Velocity);
        // A station that stands still moves millimetres between epochs.
        Assert.All(kinematic.Skip(1), p => Assert.InRange(p.Velocity, 1e-6, 0.001));
    }

    [Fact]
    public void AnAutonomousReceiverGivesOccupiedSinglePoints()
    {
        var points = new RtkLibTools(Utm54).Process(new[] {Receiver("07590920.05o", ReceiverRole.Autonomous)}, 1);

        // Without a base, all ten epochs come back as single-point solutions (RTKLIB quality 5),
        // and there is no base point, so numbering starts at the given 1.
        Assert.Equal(10, points.Count);
        Assert.All(points, p => Assert.Equal(PointType.Occupied, p.Role));
        Assert.All(points, p => Assert.Equal(5, p.Q));
        Assert.Equal("1", points[0].Number);
    }

    [Fact]
    public void TheIntervalAndTheTimeWindowReachRnx2rtkp()
    {
        // A 60 second interval keeps five of the ten 30-second epochs, plus the base point.
        Assert.Equal(6, new RtkLibTools(Utm54) {Interval = "60"}.Process(new[] {Base, Rover}, 1).Count);

        var rover = Rover;
        // The full run spans seconds 518400 to 518670; starting 60 seconds later and ending 90
        // seconds earlier leaves 518460 to 518580.
        rover.StartTime = rover.StartTimeFile.AddSeconds(60);
        rover.EndTime = rover.EndTimeFile.AddSeconds(-90);
        var points = new RtkLibTools(Utm54).Process(new[] {Base, rover}, 1);
        Assert.Equal(new[] {"518460.000", "518490.000", "518520.000", "518550.000", "518580.000"},
            points.Skip(1).Select(p => p.PointList[1]));
    }

    [Fact]
    public void SatelliteOptionsReachRnx2rtkp()
    {
        // Excluding G07 drops one of the seven satellites.
        Assert.All(new RtkLibTools(Utm54) {ExcludedSats = "G07"}.Process(new[] {Base, Rover}, 1).Skip(1),
            p => Assert.Equal(6, p.NS));
        Assert.All(new RtkLibTools(Utm54) {ElevationMask = "30"}.Process(new[] {Base, Rover}, 1).Skip(1),
            p => Assert.True(p.NS < 7));
        // Without L2 the first epoch cannot fix.
        Assert.Equal(2, new RtkLibTools(Utm54) {Frequency = "l1"}.Process(new[] {Base, Rover}, 1)[1].Q);
        // GLONASS alone: the sample holds none.
        Assert.Throws<InvalidOperationException>(() =>
            new RtkLibTools(Utm54) {SatSystems = 4}.Process(new[] {Base, Rover}, 1));
    }

    [Fact]
    public void AntennaHeightsReachRnx2rtkp()
    {
        // A 1.5 m rover antenna lowers the rover's result by 1.5 m, while a 0.5 m base antenna
        // raises it by 0.5 m.
        var plain = new RtkLibTools(Utm54).Process(new[] {Base, Rover}, 1)[1].Elevation;
        var rover = Rover;
        rover.Ant[2] = 1.5;
        var baseReceiver = Base;
        baseReceiver.Ant[2] = 0.5;

        Assert.Equal(plain - 1.5, new RtkLibTools(Utm54).Process(new[] {Base, rover}, 1)[1].Elevation, 2);
        Assert.Equal(plain + 0.5, new RtkLibTools(Utm54).Process(new[] {baseReceiver, Rover}, 1)[1].Elevation, 2);
    }

    [Fact]
    public void TheCalculatedPointIsTheWeightedMeanOfThePoints()
    {
        var tools = new RtkLibTools(Utm54);
        var kinematic = tools.Process(new[] {Base, Rover}, 1).Skip(1).ToList();

        // Equal weights give the plain mean of the ECEF coordinates, and SdN is the standard
        // deviation of the points' Y values.
        var point = tools.Calculate(kinematic, 11);
        Assert.Equal(PointType.Calculated, point.Role);
        Assert.Equal("11", point.Number);
        Assert.Equal(kinematic.Average(p => p.EcefX), point.EcefX, 4);
        Assert.Equal(kinematic.Average(p => p.EcefY), point.EcefY, 4);
        Assert.Equal(kinematic.Average(p => p.EcefZ), point.EcefZ, 4);
        Assert.Equal(Utilities.StandardDeviation(kinematic.Select(p => p.Y).ToList()), point.SdN);

        // Doubling the weight of the point farthest from the mean in X pulls the new mean toward
        // it.
        var far = kinematic.MaxBy(p => Math.Abs(p.EcefX - point.EcefX))!;
        far.Weight = 2;
        var weighted = tools.Calculate(kinematic, 11);
        Assert.True(Math.Abs(weighted.EcefX - far.EcefX) < Math.Abs(point.EcefX - far.EcefX));
    }

    [Fact]
    public void ARoverWithoutABaseOrARunWithoutASolutionIsRefusedByName()
    {
        // Both errors name the receiver concerned: the rover without a base, and the autonomous
        // receiver left with no solution by a 90 degree mask.
        var noBase = Assert.Throws<InvalidOperationException>(() => new RtkLibTools(Utm54).Process(new[] {Rover}, 1));
        Assert.Contains("3040", noBase.Message);

        var noSolution = Assert.Throws<InvalidOperationException>(() =>
            new RtkLibTools(Utm54) {ElevationMask = "90"}.Process(new[] {Receiver("07590920.05o", ReceiverRole.Autonomous)}, 1));
        Assert.Contains("0759", noSolution.Message);
    }
}
