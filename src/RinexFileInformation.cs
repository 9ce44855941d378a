using System;
using System.Collections.Generic;

namespace PPK;

/// <summary>
/// A receiver: its RINEX observation file, the navigation files beside it and its role.
/// </summary>
public class RinexFileInformation
{
    public string Name { get; set; }
    public ReceiverRole Role { get; set; }

    /// <summary>
    /// The observation file first, then the navigation files.
    /// </summary>
    public List<string> FileNames { get; set; } = new();

    /// <summary>
    /// Approximate position, ECEF metres.
    /// </summary>
    public double[] Pos { get; set; } = new double[3];

    /// <summary>
    /// Antenna offsets east, north, up in metres; [2] is the antenna height.
    /// </summary>
    public double[] Ant { get; set; } = new double[3];

    /// <summary>
    /// First and last observation in the file, GPS time.
    /// </summary>
    public DateTime StartTimeFile { get; set; }
    public DateTime EndTimeFile { get; set; }

    /// <summary>
    /// The window chosen for processing.
    /// </summary>
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
}
