/*
 * Contract for items with a z-order, visibility and bounds that draw onto a Graphics.
 */
using System.Drawing;

interface IRenderable
{
    int ZIndex { get; }
    bool Visible { get; }
    Rectangle Bounds { get; }
    void Render(Graphics Target);
}
