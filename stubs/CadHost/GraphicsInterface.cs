// Stand-in for the CAD host's API: the drawing context that jigs draw into (it draws nothing).
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public class WorldDraw
    {
        internal WorldDraw() { }
        public WorldGeometry Geometry { get; } = new WorldGeometry();
    }

    public class WorldGeometry
    {
        internal WorldGeometry() { }
        public bool Polyline(Point3dCollection points, Vector3d normal, long subEntityMarker) => true;
        public bool Polygon(Point3dCollection points) => true;
    }
}
