// Stand-in for Dynamo for Revit (RevitServices.Persistence, RevitServices.Transactions,
// Revit.Elements and Revit.GeometryConversion), which no registry serves and which runs only
// inside Revit. Only the members the library, the example and the tests call are here.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DSG = Autodesk.DesignScript.Geometry;

namespace RevitServices.Persistence
{
    /// <summary>
    /// The host sets the document and application the nodes work in.
    /// </summary>
    public class DocumentManager
    {
        private DocumentManager()
        {
        }

        public static DocumentManager Instance { get; } = new DocumentManager();

        public Document CurrentDBDocument { get; set; }
        public UIApplication CurrentUIApplication { get; set; }
    }
}

namespace RevitServices.Transactions
{
    /// <summary>
    /// Opens a transaction on a document for a node's task and commits it when the task is done.
    /// </summary>
    public class TransactionManager
    {
        private Document _document;

        private TransactionManager()
        {
        }

        public static TransactionManager Instance { get; } = new TransactionManager();

        public void EnsureInTransaction(Document document)
        {
            _document = document;
            _document.IsModifiable = true;
        }

        public void TransactionTaskDone()
        {
            if (_document != null)
                _document.IsModifiable = false;
            _document = null;
        }
    }
}

namespace Revit.Elements
{
    public class Element
    {
        private readonly bool _isRevitOwned;

        internal Element(Autodesk.Revit.DB.Element element, bool isRevitOwned)
        {
            InternalElement = element;
            _isRevitOwned = isRevitOwned;
        }

        public Autodesk.Revit.DB.Element InternalElement { get; }
        public int Id => InternalElement.Id.IntegerValue;

        /// <summary>
        /// Deletes the element when a node made it; an element Revit owns stays.
        /// </summary>
        public void Dispose()
        {
            if (!_isRevitOwned)
                InternalElement.Document.Delete(new List<ElementId> { InternalElement.Id });
        }
    }

    public class ModelCurve : Element
    {
        internal ModelCurve(Autodesk.Revit.DB.Element element, bool isRevitOwned) : base(element, isRevitOwned)
        {
        }

        /// <summary>
        /// A model curve in the current document, on a new sketch plane that holds the curve: an
        /// arc's own plane, or for a line the plane through it that is nearest to level.
        /// </summary>
        public static ModelCurve ByCurve(DSG.Curve curve)
        {
            var document = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument;
            var start = curve.Geometry.GetEndPoint(0);
            var toEnd = curve.Geometry.GetEndPoint(1).Subtract(start);
            var normal = curve.Geometry.Evaluate(0.5, true).Subtract(start).CrossProduct(toEnd);
            if (normal.GetLength() < 1e-9)
            {
                var direction = toEnd.Normalize();
                var up = Math.Abs(direction.Z) < 1 - 1e-9 ? new XYZ(0, 0, 1) : new XYZ(1, 0, 0);
                normal = up.Subtract(direction.Multiply(up.DotProduct(direction)));
            }
            var sketchPlane = SketchPlane.Create(document, new Plane(normal.Normalize(), start));
            return new ModelCurve(document.Create.NewModelCurve(curve.Geometry, sketchPlane), false);
        }
    }

    public static class ElementWrapper
    {
        public static Element ToDSType(this Autodesk.Revit.DB.Element element, bool isRevitOwned)
        {
            if (element is ViewSheet)
                return new Views.Sheet(element, isRevitOwned);
            if (element is Autodesk.Revit.DB.View)
                return new Views.View(element, isRevitOwned);
            if (element is Autodesk.Revit.DB.ModelCurve)
                return new ModelCurve(element, isRevitOwned);
            return new Element(element, isRevitOwned);
        }
    }
}

namespace Revit.Elements.Views
{
    public class View : Element
    {
        internal View(Autodesk.Revit.DB.Element element, bool isRevitOwned) : base(element, isRevitOwned)
        {
        }
    }

    public class Sheet : Element
    {
        internal Sheet(Autodesk.Revit.DB.Element element, bool isRevitOwned) : base(element, isRevitOwned)
        {
        }

        public string SheetNumber => ((ViewSheet)InternalElement).SheetNumber;
    }
}

namespace Revit.GeometryConversion
{
    public static class RevitToProtoCurve
    {
        /// <summary>
        /// The same line or arc as Dynamo geometry; other curves are a limit of the stand-in.
        /// </summary>
        public static DSG.Curve ToProtoType(this Curve revitCurve)
        {
            if (revitCurve is Line)
                return new DSG.Line((Line)revitCurve);
            if (revitCurve is Arc)
                return new DSG.Arc((Arc)revitCurve);
            throw new NotSupportedException("The stand-in converts lines and arcs only, not " + revitCurve.GetType().Name + ".");
        }
    }
}
