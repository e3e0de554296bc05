/*
 * Pairs tooltip text with a height for an item that shows tooltips.
 */
using System;

namespace Autodesk.AutoCAD.Underlay
{
    internal interface IToolTipItem
    {
        String ToolTipText { get; set; }
        Int32 Height { get; set; }
    }
}
