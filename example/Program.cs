// The host's part: Dynamo for Revit can't run here, so this builds a small model in a stand-in
// document, as opening a Revit model would give, calls each of the library's four nodes once, as
// Dynamo would, and prints what each node gives back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Revit.Elements;
using RevitServices.Persistence;
using RevitServices.Transactions;
using DSG = Autodesk.DesignScript.Geometry;

namespace Example
{
    /// <summary>
    /// Builds a small model in a document, runs four library nodes on it and prints what each
    /// returns.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var app = new Application();
            var doc = app.NewProjectDocument("Default.rte");
            // Nodes read the document and UI application from DocumentManager, so both must be set
            // before any node is called.
            DocumentManager.Instance.CurrentDBDocument = doc;
            DocumentManager.Instance.CurrentUIApplication = new UIApplication(app);

            // Marks the document modifiable; the TransactionTaskDone call after the sheet is built
            // clears it again.
            TransactionManager.Instance.EnsureInTransaction(doc);
            var categories = doc.Settings.Categories;
            // The "Walls" line style made here is what the second model curve uses and what the
            // detail-line and duplicate-curve nodes are given by name.
            categories.NewSubcategory(categories.get_Item(BuiltInCategory.OST_Lines), "Walls");
            // SketchPlane.Create and View.Create take this level's id and give a horizontal plane
            // at its elevation, 0; any id that is not a level's throws.
            var level = Level.Create(doc, 0);
            var plan = View.Create(doc, ViewType.FloorPlan, "Level 1", level.Id);

            // A CAD import on the level: walls as a line and a polyline, a door swing as an arc,
            // and a grid as a solid without volume whose edges sit on the grid layer.
            var import = ImportInstance.Create(doc, "site.dwg", level.Id, ElementId.InvalidElementId);
            // Each layer is a subcategory of the import's own category, and the id returned is
            // that subcategory's projection graphics style, which geometry objects carry as
            // GraphicsStyleId.
            ElementId Layer(string name) => categories.NewSubcategory(import.Category, name).GetGraphicsStyle(GraphicsStyleType.Projection).Id;
            // Sets the object's style and returns the same object, so it can be built and tagged
            // inside one Add call.
            T OnLayer<T>(T geometry, ElementId layer) where T : GeometryObject
            {
                geometry.GraphicsStyleId = layer;
                return geometry;
            }
            var walls = Layer("A-WALL");
            var grid = Layer("S-GRID");
            import.Objects.Add(OnLayer(Line.CreateBound(new XYZ(0, 0, 0), new XYZ(10, 0, 0)), walls));
            import.Objects.Add(OnLayer(PolyLine.Create(new[] { new XYZ(10, 0, 0), new XYZ(10, 8, 0), new XYZ(0, 8, 0), new XYZ(0, 0, 0) }), walls));
            import.Objects.Add(OnLayer(Arc.Create(new XYZ(2, 0, 0), new XYZ(3, 1, 0), new XYZ(3 - Math.Sqrt(0.5), Math.Sqrt(0.5), 0)), Layer("A-DOOR")));
            import.Objects.Add(new Solid(new[]
            {
                OnLayer(new Edge(Line.CreateBound(new XYZ(5, -2, 0), new XYZ(5, 10, 0))), grid),
                OnLayer(new Edge(Line.CreateBound(new XYZ(-2, 4, 0), new XYZ(12, 4, 0))), grid)
            }));

            // Model curves, of which the second lies on the first, drawn the other way.
            doc.Create.NewModelCurve(Line.CreateBound(new XYZ(0, 12, 0), new XYZ(10, 12, 0)), SketchPlane.Create(doc, level.Id));
            // This line runs from (10, 12, 0) to (0, 12, 0), the reverse of the one above, and
            // takes the "Walls" style; the other two model curves keep the default "Lines" style
            // that CurveElement gives.
            var walls2 = doc.Create.NewModelCurve(Line.CreateBound(new XYZ(10, 12, 0), new XYZ(0, 12, 0)), SketchPlane.Create(doc, level.Id));
            walls2.LineStyle = categories.get_Item(BuiltInCategory.OST_Lines).SubCategories["Walls"].GetGraphicsStyle(GraphicsStyleType.Projection);
            // A third curve two units away, at y = 14, so it lies on neither of the first two.
            doc.Create.NewModelCurve(Line.CreateBound(new XYZ(0, 14, 0), new XYZ(10, 14, 0)), SketchPlane.Create(doc, level.Id));

            // A sheet with a title block, the plan, a legend and a schedule on it.
            FamilySymbol titleBlock;
            doc.LoadFamilySymbol("A1 Title Block.rfa", "A1", out titleBlock);
            // Creating the sheet also places a title block instance and the title block's revision
            // schedule on it; its number starts as its id, then is set below.
            var sheet = ViewSheet.Create(doc, titleBlock.Id);
            sheet.get_Parameter(BuiltInParameter.SHEET_NUMBER).Set("101");
            sheet.get_Parameter(BuiltInParameter.SHEET_NAME).Set("Plans");
            // Viewport.Create throws for a non-legend view already on a sheet; this plan is the
            // sheet's first viewport and takes detail number 1.
            Viewport.Create(doc, sheet.Id, plan.Id, new XYZ(1, 1, 0));
            // The legend becomes the sheet's second viewport, with detail number 2.
            Viewport.Create(doc, sheet.Id, View.Create(doc, ViewType.Legend, "Wall Legend").Id, new XYZ(2, 1, 0));
            // A schedule goes on as a ScheduleSheetInstance, not a viewport, so it takes no detail
            // number.
            ScheduleSheetInstance.Create(doc, sheet.Id, View.Create(doc, ViewType.Schedule, "Door Schedule").Id, new XYZ(2, 2, 0));
            TransactionManager.Instance.TransactionTaskDone();

            // Passing true marks the import as Revit-owned, so Dispose leaves it in place; since
            // it is neither a view nor a model curve, it is wrapped as a plain Element.
            var importElement = import.ToDSType(true);
            Print("CAD.CurvesFromCADLayers", CAD.CurvesFromCADLayers(importElement, new List<string>(), false, new List<string>()));
            // The cast holds because ToDSType wraps a View that is not a ViewSheet as
            // Revit.Elements.Views.View.
            Print("CAD.DetailLinesFromCADLayers", CAD.DetailLinesFromCADLayers(importElement, (Revit.Elements.Views.View)plan.ToDSType(true),
                new List<string> { "A-WALL", "A-DOOR" }, new List<string> { "Walls" }));
            // Takes every model curve in the document at this point, including the three built
            // above. Each is wrapped as a Revit.Elements.ModelCurve and widened to object to fill
            // the list.
            var modelCurves = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.ModelCurve)).Select(c => (object)c.ToDSType(true)).ToList();
            Print("RalraVel.Curve.RemoveDuplicateCurves", RalraVel.Curve.RemoveDuplicateCurves(modelCurves, new List<string> { "Walls" }, true));
            Print("Revit.Sheets.DuplicateSheets", Revit.Sheets.DuplicateSheets(new[] { (Revit.Elements.Views.Sheet)sheet.ToDSType(true) },
                true, true, 0, "", "A-"));
        }

        /// <summary>
        /// Prints each output of a node; groups of curves are headed by their layer when the node
        /// gives layerKeys.
        /// </summary>
        private static void Print(string node, Dictionary<string, object> outputs)
        {
            Console.WriteLine(node);
            // Throws an InvalidCastException if the node gives layerKeys as anything other than a
            // List<string>.
            var layerKeys = outputs.ContainsKey("layerKeys") ? (List<string>)outputs["layerKeys"] : null;
            foreach (var output in outputs.Where(o => o.Key != "layerKeys"))
            {
                Console.WriteLine("  " + output.Key + ":");
                var items = output.Value as IEnumerable;
                // A string is itself an IEnumerable of chars, so it is wrapped as one item, like
                // any non-sequence value.
                if (items == null || output.Value is string)
                    items = new[] { output.Value };
                // Counts groups only, so the nth group pairs with the nth key. For example, curves
                // [[a, b], [c]] with keys ["A-WALL", "A-DOOR"] print "layer A-WALL" over a and b,
                // then "layer A-DOOR" over c. Fewer keys than groups throws.
                var index = 0;
                foreach (var item in items)
                {
                    var group = item as IEnumerable;
                    if (group == null || item is string)
                    {
                        Console.WriteLine("    " + Describe(item));
                        continue;
                    }
                    Console.WriteLine("    " + (layerKeys != null ? "layer " + layerKeys[index] : "group " + index) + ":");
                    foreach (var member in group)
                        Console.WriteLine("      " + Describe(member));
                    index++;
                }
            }
            Console.WriteLine();
        }

        private static string Describe(object item)
        {
            // Unwraps a Revit.Elements.Element to its Revit element; any other item stays as it
            // is.
            var element = (item as Revit.Elements.Element)?.InternalElement ?? item;
            var curve = item as DSG.Curve;
            var curveElement = element as CurveElement;
            var sheet = element as ViewSheet;
            var view = element as View;
            if (curve != null)
                return curve.GetType().Name + " " + Describe(curve.StartPoint.X, curve.StartPoint.Y, curve.StartPoint.Z) +
                    " to " + Describe(curve.EndPoint.X, curve.EndPoint.Y, curve.EndPoint.Z);
            // Covers both model and detail curves, with their id and line style name.
            if (curveElement != null)
            {
                var start = curveElement.GeometryCurve.GetEndPoint(0);
                var end = curveElement.GeometryCurve.GetEndPoint(1);
                return curveElement.GetType().Name + " " + curveElement.Id.IntegerValue + " (" + curveElement.LineStyle.Name + "): " +
                    curveElement.GeometryCurve.GetType().Name + " " + Describe(start.X, start.Y, start.Z) + " to " + Describe(end.X, end.Y, end.Z);
            }
            // The sheet test comes before the view test because ViewSheet derives from View; in
            // the other order, sheets would print as views.
            if (sheet != null)
                return "sheet " + sheet.SheetNumber + " " + sheet.get_Parameter(BuiltInParameter.SHEET_NAME).AsString();
            if (view != null)
                return view.ViewType + " view " + view.ViewName;
            return item.ToString();
        }

        private static string Describe(double x, double y, double z)
        {
            // Rounds each coordinate to three places, so 3 − √0.5 = 2.29289… prints as 2.293.
            return "(" + Math.Round(x, 3) + ", " + Math.Round(y, 3) + ", " + Math.Round(z, 3) + ")";
        }
    }
}
