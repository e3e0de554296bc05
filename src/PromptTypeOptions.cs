/*
 * Kinds of input a prompt can ask for: a point, a scale or a rotation.
 */
namespace Autodesk.AutoCAD.Underlay
{
    internal enum PromptTypeOptions
    {
        InsertionPoint,
        ScaleFactor,
        RotationFactor
    }
}
