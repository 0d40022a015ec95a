// Stand-in for Revit's geometry (Autodesk.Revit.DB), which no registry serves and which can't run
// here. Only the members the library, the example and the tests call are here. Lines and arcs are
// evaluated and measured; splines only hold their points, a limit of the stand-in.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        internal XYZ Add(XYZ source)
        {
            return new XYZ(X + source.X, Y + source.Y, Z + source.Z);
        }

        internal XYZ Subtract(XYZ source)
        {
            return Add(source.Multiply(-1));
        }

        internal XYZ Multiply(double value)
        {
            return new XYZ(X * value, Y * value, Z * value);
        }

        internal double DotProduct(XYZ source)
        {
            return X * source.X + Y * source.Y + Z * source.Z;
        }

        internal XYZ CrossProduct(XYZ source)
        {
            return new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);
        }

        internal double GetLength()
        {
            return Math.Sqrt(DotProduct(this));
        }

        internal XYZ Normalize()
        {
            return Multiply(1 / GetLength());
        }
    }

    public class Plane
    {
        internal Plane(XYZ normal, XYZ origin)
        {
            Normal = normal;
            Origin = origin;
        }

        public XYZ Normal { get; }
        public XYZ Origin { get; }
    }

    public class Options
    {
    }

    public class Transform
    {
    }

    public abstract class GeometryObject
    {
        /// <summary>
        /// Settable in the stand-in only, so that a host can put an import's objects on its layers.
        /// </summary>
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;
    }

    public class GeometryElement : IEnumerable<GeometryObject>
    {
        private readonly IEnumerable<GeometryObject> _objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator<GeometryObject> GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement _geometry;

        internal GeometryInstance(GeometryElement geometry)
        {
            _geometry = geometry;
        }

        public GeometryElement GetInstanceGeometry()
        {
            return _geometry;
        }
    }

    public abstract class Curve : GeometryObject
    {
        public XYZ GetEndPoint(int index)
        {
            return Evaluate(index, true);
        }

        public virtual XYZ Evaluate(double parameter, bool normalized)
        {
            throw new NotSupportedException("The stand-in evaluates lines and arcs only.");
        }

        public virtual double Length
        {
            get { throw new NotSupportedException("The stand-in measures lines and arcs only."); }
        }
    }

    public class Line : Curve
    {
        private readonly XYZ _start;
        private readonly XYZ _end;

        private Line(XYZ start, XYZ end)
        {
            _start = start;
            _end = end;
        }

        public override double Length => _end.Subtract(_start).GetLength();

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            return new Line(endpoint1, endpoint2);
        }

        /// <summary>
        /// The raw parameter is the distance from the start point.
        /// </summary>
        public override XYZ Evaluate(double parameter, bool normalized)
        {
            var fraction = normalized ? parameter : parameter / Length;
            return _start.Add(_end.Subtract(_start).Multiply(fraction));
        }
    }

    public class Arc : Curve
    {
        private readonly XYZ _xDirection;
        private readonly XYZ _yDirection;
        private readonly double _radius;
        private readonly double _angle;

        private Arc(XYZ center, XYZ normal, XYZ start, XYZ end)
        {
            Center = center;
            _radius = start.Subtract(center).GetLength();
            _xDirection = start.Subtract(center).Normalize();
            _yDirection = normal.CrossProduct(_xDirection);
            // The angle turned about the normal from the start point to the end point.
            var toEnd = end.Subtract(center);
            var angle = Math.Atan2(toEnd.DotProduct(_yDirection), toEnd.DotProduct(_xDirection));
            _angle = angle <= 0 ? angle + 2 * Math.PI : angle;
        }

        internal XYZ Center { get; }

        public override double Length => _radius * _angle;

        /// <summary>
        /// The arc from end0 to end1 that passes through pointOnArc.
        /// </summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            // The centre of the circle through the three points; the normal of the triangle
            // end0, pointOnArc, end1 turns the arc from end0 through pointOnArc to end1.
            var toMiddle = pointOnArc.Subtract(end0);
            var toEnd = end1.Subtract(end0);
            var normal = toMiddle.CrossProduct(toEnd);
            var offset = toEnd.CrossProduct(normal).Multiply(toMiddle.DotProduct(toMiddle))
                .Add(normal.CrossProduct(toMiddle).Multiply(toEnd.DotProduct(toEnd)));
            var center = end0.Add(offset.Multiply(1 / (2 * normal.DotProduct(normal))));
            return new Arc(center, normal.Normalize(), end0, end1);
        }

        /// <summary>
        /// The raw parameter is the angle from the start point, in radians.
        /// </summary>
        public override XYZ Evaluate(double parameter, bool normalized)
        {
            var angle = normalized ? parameter * _angle : parameter;
            return Center.Add(_xDirection.Multiply(_radius * Math.Cos(angle)))
                .Add(_yDirection.Multiply(_radius * Math.Sin(angle)));
        }
    }

    public class HermiteSpline : Curve
    {
        private HermiteSpline(IList<XYZ> controlPoints)
        {
            ControlPoints = controlPoints;
        }

        public IList<XYZ> ControlPoints { get; }

        public static HermiteSpline Create(IList<XYZ> controlPoints, bool periodic)
        {
            return new HermiteSpline(new List<XYZ>(controlPoints));
        }
    }

    public class NurbSpline : Curve
    {
        private NurbSpline(IList<XYZ> controlPoints, IList<double> weights)
        {
            CtrlPoints = controlPoints;
            Weights = weights;
        }

        public IList<XYZ> CtrlPoints { get; }
        public IList<double> Weights { get; }

        public static NurbSpline Create(IList<XYZ> controlPoints, IList<double> weights)
        {
            return new NurbSpline(new List<XYZ>(controlPoints), new List<double>(weights));
        }
    }

    public class PolyLine : GeometryObject
    {
        private readonly IList<XYZ> _coordinates;

        private PolyLine(IList<XYZ> coordinates)
        {
            _coordinates = coordinates;
        }

        public int NumberOfCoordinates => _coordinates.Count;

        public static PolyLine Create(IList<XYZ> coordinates)
        {
            return new PolyLine(new List<XYZ>(coordinates));
        }

        public IList<XYZ> GetCoordinates()
        {
            return _coordinates;
        }
    }

    public class Edge : GeometryObject
    {
        private readonly Curve _curve;

        /// <summary>
        /// Stand-in only: Revit takes edges from a solid's faces; here a host gives their curves.
        /// </summary>
        public Edge(Curve curve)
        {
            _curve = curve;
        }

        public Curve AsCurve()
        {
            return _curve;
        }
    }

    public class Solid : GeometryObject
    {
        /// <summary>
        /// Stand-in only: a solid given by its edges alone, as a CAD import gives a wire body.
        /// </summary>
        public Solid(IList<Edge> edges)
        {
            Edges = edges;
        }

        public IList<Edge> Edges { get; }

        /// <summary>
        /// The stand-in's solids have no faces, so they enclose no volume.
        /// </summary>
        public double Volume => 0;
    }
}
