using System.Drawing;

/// <summary>
/// Describes a collection of System.Drawing.Rectangle.
/// </summary>
interface IRectangleList : System.Collections.IEnumerable
{
    void Add(Rectangle Rectangle);
    void Clear();
    int Count { get; }
    /// <summary>
    /// True when any rectangle in the list overlaps the one given.
    /// </summary>
    bool IntersectsWith(Rectangle Rectangle);
    System.Drawing.Rectangle this[int index] { get; }
}
