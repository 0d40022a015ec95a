// Stand-in for Dynamo's runtime attributes and its geometry library (Autodesk.DesignScript.Runtime,
// DynamoServices, Autodesk.DesignScript.Geometry), which no registry serves. Only the members the
// library calls are here. The geometry is held by the Revit stand-in's curves, without units.
using System;
using DB = Autodesk.Revit.DB;

namespace Autodesk.DesignScript.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MultiReturnAttribute : Attribute
    {
        public MultiReturnAttribute(string[] names)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class DefaultArgumentAttribute : Attribute
    {
        public DefaultArgumentAttribute(string argument)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class IsVisibleInDynamoLibraryAttribute : Attribute
    {
        public IsVisibleInDynamoLibraryAttribute(bool visible)
        {
        }
    }
}

namespace DynamoServices
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RegisterForTraceAttribute : Attribute
    {
    }
}

namespace Autodesk.DesignScript.Geometry
{
    public class Point
    {
        internal Point(DB.XYZ position)
        {
            Position = position;
        }

        public double X => Position.X;
        public double Y => Position.Y;
        public double Z => Position.Z;

        internal DB.XYZ Position { get; }

        public static Point ByCoordinates(double x, double y, double z)
        {
            return new Point(new DB.XYZ(x, y, z));
        }
    }

    public class Vector
    {
        private readonly DB.XYZ _direction;

        internal Vector(DB.XYZ direction)
        {
            _direction = direction;
        }

        public Vector Normalized()
        {
            return new Vector(_direction.Normalize());
        }

        public double Dot(Vector vector)
        {
            return _direction.DotProduct(vector._direction);
        }
    }

    /// <summary>
    /// Parameters run from 0 at the start point to 1 at the end point.
    /// </summary>
    public abstract class Curve
    {
        internal Curve(DB.Curve geometry)
        {
            Geometry = geometry;
        }

        internal DB.Curve Geometry { get; }

        public Point StartPoint => PointAtParameter(0);
        public Point EndPoint => PointAtParameter(1);
        public double Length => Geometry.Length;

        public Point PointAtParameter(double param)
        {
            return new Point(Geometry.Evaluate(param, true));
        }

        public abstract Vector NormalAtParameter(double param);
    }

    public class Line : Curve
    {
        internal Line(DB.Line geometry) : base(geometry)
        {
        }

        public static Line ByStartPointEndPoint(Point startPoint, Point endPoint)
        {
            return new Line(DB.Line.CreateBound(startPoint.Position, endPoint.Position));
        }

        /// <summary>
        /// A unit vector square to the line, horizontal where it can be, so a line and its reverse
        /// give the same normal up to sign.
        /// </summary>
        public override Vector NormalAtParameter(double param)
        {
            var direction = Geometry.GetEndPoint(1).Subtract(Geometry.GetEndPoint(0));
            var normal = direction.CrossProduct(new DB.XYZ(0, 0, 1));
            if (normal.GetLength() < 1e-9)
                normal = direction.CrossProduct(new DB.XYZ(1, 0, 0));
            return new Vector(normal.Normalize());
        }
    }

    public class Arc : Curve
    {
        internal Arc(DB.Arc geometry) : base(geometry)
        {
        }

        public static Arc ByThreePoints(Point firstPoint, Point secondPoint, Point thirdPoint)
        {
            return new Arc(DB.Arc.Create(firstPoint.Position, thirdPoint.Position, secondPoint.Position));
        }

        /// <summary>
        /// Points from the point at the parameter to the arc's centre.
        /// </summary>
        public override Vector NormalAtParameter(double param)
        {
            var center = ((DB.Arc)Geometry).Center;
            return new Vector(center.Subtract(Geometry.Evaluate(param, true)).Normalize());
        }
    }
}
