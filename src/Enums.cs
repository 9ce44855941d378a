/*
 * Declares the value sets shared by the plug-in: point kinds, column filter tests, receiver roles
 * and angle formats.
 */
namespace PPK;

public enum PointType
{
    BasePoint,
    Occupied,
    Kinematic,
    Calculated
}

public enum FilterType
{
    Unfiltered,
    Equal,
    NotEqual,
    GreaterThan,
    GreaterThanOrEqual,
    LessThan,
    LessThanOrEqual,
    Between
}

public enum ReceiverRole
{
    Base,
    Autonomous,
    Rover
}

public enum DegreeFormats
{
    Dms,
    Decimal
}
