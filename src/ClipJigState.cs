/*
 * Names the states a clip jig moves through, ending at Done.
 */
namespace Autodesk.AutoCAD.Underlay
{
    internal enum ClipJigState
    {
        FirstPoint,
        Rectangle,
        Rectangle2nd,
        Polygon,
        Polyline,
        Invert,
        Done
    }
}
