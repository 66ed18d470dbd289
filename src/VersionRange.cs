/*
 * Holds an optional minimum and maximum Version and orders ranges by their minimum alone.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Represents a version range.
/// </summary>
public struct VersionRange : IComparable<VersionRange>
{
    private Version _min;
    private Version _max;

    internal VersionRange(Version min, Version max) { _min = min; _max = max; }

    /// <summary>
    /// The default struct has both bounds null, so IsBounded is false for it.
    /// </summary>
    internal static VersionRange Empty { get { return new VersionRange(); } }

    internal Version Minimum { get { return _min; } set { _min = value; } }

    internal Version Maximum { get { return _max; } set { _max = value; } }

    /// <summary>
    /// Version overloads the inequality operator, so this compares values and acts here as a null
    /// check.
    /// </summary>
    internal bool IsBounded { get { return ReferenceNotEquals(_min, null) && ReferenceNotEquals(_max, null); } }

    /// <summary>
    /// Maximum is ignored; Comparer&lt;Version&gt;.Default places a null minimum before any
    /// version.
    /// </summary>
    public int CompareTo(VersionRange other) { return CompareVersions(_min, other._min); }

    public override string ToString()
    {
        // Prints a half-open range such as [1.0;2.0); a null bound prints as empty text.
        return FormatWith("[{0};{1})", Minimum, Maximum);
    }

    internal static bool ReferenceNotEquals(Version left, Version right)
    {
        return left != right;
    }

    internal static int CompareVersions(Version left, Version right)
    {
        return Comparer<Version>.Default.Compare(left, right);
    }

    internal static string FormatWith(string format, object first, object second)
    {
        return string.Format(format, first, second);
    }
}
