using System;
using Velrenor.Controls;

namespace Velrenor
{
    /// <summary>
    /// These are bit flags meant to be combined, and ILD_NORMAL is zero, so it can be tested with
    /// equality but never with a bitwise AND.
    /// </summary>
    [System.Flags()]
    enum ImageListDrawItemConstants : int
    {
        ILD_NORMAL = 0x0,
        ILD_TRANSPARENT = 0x1,
        ILD_BLEND25 = 0x2,
        ILD_SELECTED = 0x4,
        ILD_MASK = 0x0010,
        ILD_IMAGE = 0x0020,
        ILD_ROP = 0x0040,
        ILD_PRESERVEALPHA = 0x00001000,  //This preserves the alpha channel in dest
        ILD_SCALE = 0x00002000,//Causes the image to be scaled to cx, cy instead of clipped.
        ILD_DPISCALE = 0x00004000
    }

    /// <summary>
    /// These state bits are combined as well, and each effect named in the comments below takes its
    /// amount or color from a separate parameter of the draw call.
    /// </summary>
    [System.Flags()]
    enum ImageListDrawStateConstants : int
    {
        ILS_NORMAL = 0x0,
        ILS_GLOW = 0x1, //The color for the glow effect is passed to the IImageList.Draw method in crEffect member of IMAGELISTDRAWPARAMS
        ILS_SHADOW = 0x2, //The color for the shadow effect is passed to the IImageList.Draw method in crEffect member of IMAGELISTDRAWPARAMS
        ILS_SATURATE = 0x4, //The icon is to be drawn with the saturation effect. The amount to be saturated is passed to the IImageList.Draw method in frame member of IMAGELISTDRAWPARAMS
        ILS_ALPHA = 0x8 //The icon is to be drawn with the alpha effect. The amount of transparency to be used is passed to the IImageList.Draw method in frame member of IMAGELISTDRAWPARAMS
    }

    [System.Flags()]
    enum ShellIconStateConstants : int
    {
        /// <summary>
        /// With no value given, ShellIconStateNormal is zero and stands for the absence of every
        /// other flag.
        /// </summary>
        ShellIconStateNormal,
        ShellIconStateLinkOverlay = 0x00008000,
        ShellIconStateSelected = 0x00010000,
        ShellIconStateOpen = 0x00000002,
        ShellIconAddOverlays = 0x00000020
    }

    /// <summary>
    /// This is a plain enum rather than a set of flags, so exactly one size is chosen at a time.
    /// </summary>
    enum SysImageListSize : int
    {
        largeIcons = 0x0,
        smallIcons = 0x1,
        extraLargeIcons= 0x2
    }
}
