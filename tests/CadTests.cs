/*
 * Checks how the CAD nodes turn the layers of an import into Dynamo curves, model curves or detail
 * curves. Each test builds one import through NewImport, with known geometry on five layers, and
 * then calls CAD.CurvesFromCADLayers or CAD.DetailLinesFromCADLayers. It reads the result's
 * "layerKeys" list beside the "Curves" or "DetailLines" list, which holds one list of curves for
 * each key at the same index. Tests that must make nothing compare Model.ElementCount before and
 * after the call. Tests that make elements inspect them through CurveElements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModelCurve = Autodesk.Revit.DB.ModelCurve;
using Revit.Elements;
using Xunit;
using DSG = Autodesk.DesignScript.Geometry;

namespace Tests
{
    public class CadTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh document, and that
        /// document becomes the current one the nodes work on.
        /// </summary>
        private readonly Document _doc = Model.NewDocument();

        /// <summary>
        /// Every point has z = 0, so all the curves lie flat in the XY plane, and the placement
        /// tests need only check the Z of the sketch plane's origin.
        /// </summary>
        private static XYZ P(double x, double y)
        {
            return new XYZ(x, y, 0);
        }

        /// <summary>
        /// Returns the same object it was given, so the layer can be set inline inside an
        /// Objects.Add call.
        /// </summary>
        private static T OnLayer<T>(T geometry, ElementId layer) where T : GeometryObject
        {
            geometry.GraphicsStyleId = layer;
            return geometry;
        }

        /// <summary>
        /// Layers: A-WALL, a line and a polyline of four points; A-DOOR, an arc; A-SPLINE, a
        /// Hermite spline; S-GRID and S-AXIS, the edges of a solid without volume.
        /// </summary>
        private Revit.Elements.Element NewImport(ElementId levelId, ElementId ownerViewId)
        {
            // Build wraps the lambda in one transaction, so the import, its subcategories and its
            // objects are all made together.
            return Model.Build(_doc, () =>
            {
                // Tests pass a level, an owner view, or neither of the two, and the node chooses
                // where the model curves go from these.
                var import = ImportInstance.Create(_doc, "site.dwg", levelId, ownerViewId);
                // Each layer is a new subcategory of the import's category, and the geometry
                // carries that subcategory's projection graphics style id.
                Func<string, ElementId> layer = name => _doc.Settings.Categories.NewSubcategory(import.Category, name)
                    .GetGraphicsStyle(GraphicsStyleType.Projection).Id;
                // A-WALL's objects are added first, so A-WALL is the first layer the import holds.
                // The polyline's four points give three segments.
                var wall = layer("A-WALL");
                import.Objects.Add(OnLayer(Line.CreateBound(P(0, 0), P(10, 0)), wall));
                import.Objects.Add(OnLayer(PolyLine.Create(new[] { P(10, 0), P(10, 8), P(0, 8), P(0, 0) }), wall));
                import.Objects.Add(OnLayer(Arc.Create(P(2, 0), P(4, 0), P(3, 1)), layer("A-DOOR")));
                import.Objects.Add(OnLayer(HermiteSpline.Create(new[] { P(0, 9), P(5, 10), P(10, 9) }, false), layer("A-SPLINE")));
                import.Objects.Add(new Solid(new[]
                {
                    OnLayer(new Edge(Line.CreateBound(P(5, -2), P(5, 10))), layer("S-GRID")),
                    OnLayer(new Edge(Line.CreateBound(P(-2, 4), P(12, 4))), layer("S-AXIS"))
                }));
                // The import is wrapped as a Dynamo element, because that is how the nodes take
                // it.
                return import.ToDSType(true);
            });
        }

        private Level NewLevel(double elevation)
        {
            return Model.Build(_doc, () => Level.Create(_doc, elevation));
        }

        /// <summary>
        /// Works only on results whose entries are Dynamo elements wrapping Revit curve elements. A
        /// run that returns Dynamo geometry fails on the cast. The layer argument indexes into the
        /// same order as "layerKeys".
        /// </summary>
        private static List<CurveElement> CurveElements(Dictionary<string, object> result, string output, int layer)
        {
            var groups = (List<List<object>>)result[output];
            return groups[layer].Select(c => (CurveElement)((Revit.Elements.Element)c).InternalElement).ToList();
        }

        [Fact]
        public void CurvesFromCADLayersGivesTheCurvesOfTheLayersAskedFor()
        {
            // Passing an invalid owner view makes the import belong to the level rather than to
            // one view.
            var import = NewImport(NewLevel(0).Id, ElementId.InvalidElementId);
            var before = Model.ElementCount(_doc);

            // Passing false asks for Dynamo geometry only, and the final assertion checks that
            // nothing was added to the document.
            var result = CAD.CurvesFromCADLayers(import, new List<string> { "A-DOOR", "A-WALL" }, false, new List<string>());

            // The layers were asked for as A-DOOR then A-WALL, yet the keys come back in the order
            // the import holds the layers.
            Assert.Equal(new List<string> { "A-WALL", "A-DOOR" }, result["layerKeys"]);
            var curves = (List<List<object>>)result["Curves"];
            // The line, then the polyline's four points as three lines.
            Assert.Equal(4, curves[0].OfType<DSG.Line>().Count());
            // The line ends at (10,0). The polyline's segments end at (10,8), (0,8) and (0,0), so
            // the end X values are 10, 10, 0, 0.
            Assert.Equal(new[] { 10.0, 10, 0, 0 }, curves[0].Cast<DSG.Curve>().Select(c => c.EndPoint.X));
            var arc = Assert.IsType<DSG.Arc>(Assert.Single(curves[1]));
            // The arc through (2,0), (4,0) and (3,1) is a half circle with centre (3,0) and radius
            // 1. Its mid parameter therefore lands on the top point, where Y is 1 (checked to 9
            // places).
            Assert.Equal(1, arc.PointAtParameter(0.5).Y, 9);
            Assert.Equal(before, Model.ElementCount(_doc));
        }

        [Fact]
        public void AnEmptyLayerListTakesEveryLayerAndTheSolidsEdgesTheirOwn()
        {
            var import = NewImport(NewLevel(0).Id, ElementId.InvalidElementId);

            var result = CAD.CurvesFromCADLayers(import, new List<string>(), false, new List<string>());

            var keys = (List<string>)result["layerKeys"];
            // The keys are sorted before comparing, because this test does not fix the order an
            // empty request returns.
            Assert.Equal(new[] { "A-DOOR", "A-SPLINE", "A-WALL", "S-AXIS", "S-GRID" }, keys.OrderBy(k => k));
            var curves = (List<List<object>>)result["Curves"];
            // Each of the solid's edges shows up under its own layer's key, not under one key for
            // the whole solid. The grid edge starts at X 5 and the axis edge at Y 4.
            var grid = (DSG.Curve)Assert.Single(curves[keys.IndexOf("S-GRID")]);
            var axis = (DSG.Curve)Assert.Single(curves[keys.IndexOf("S-AXIS")]);
            Assert.Equal(5, grid.StartPoint.X);
            Assert.Equal(4, axis.StartPoint.Y);
        }

        [Fact]
        public void ModelLinesSitOnTheImportsLevelWithTheStyleOfTheirLayer()
        {
            var import = NewImport(NewLevel(3).Id, ElementId.InvalidElementId);
            // The style map pairs with the layer list by index: A-WALL takes "No such style",
            // A-DOOR takes "Walls", and A-SPLINE has no entry.
            var styleMap = new List<string> { "No such style", "Walls" };

            var result = CAD.CurvesFromCADLayers(import, new List<string> { "A-WALL", "A-DOOR", "A-SPLINE" }, true, styleMap);

            // An unknown style falls back to "Lines"; the short map is padded with its last style.
            Assert.Equal(new[] { "Lines", "Walls", "Walls" }, Enumerable.Range(0, 3).Select(i => CurveElements(result, "Curves", i)
                .Select(c => c.LineStyle.Name).Distinct().Single()));
            var modelCurves = Enumerable.Range(0, 3).SelectMany(i => CurveElements(result, "Curves", i)).ToList();
            // Six curves in all: four from A-WALL (the line plus three polyline segments), one arc
            // and one spline.
            Assert.Equal(6, modelCurves.OfType<ModelCurve>().Count());
            // The import sits on the level at elevation 3, so every sketch plane must pass through
            // Z = 3.
            Assert.All(modelCurves, c => Assert.Equal(3, c.SketchPlane.GetPlane().Origin.Z));
        }

        [Fact]
        public void AViewSpecificImportInAPlanDrawsOnThePlansPlane()
        {
            var level = NewLevel(5);
            // The plan belongs to the level at elevation 5. The import has no level but is owned
            // by the plan, so the curves must take the plan's plane.
            var plan = Model.Build(_doc, () => View.Create(_doc, ViewType.FloorPlan, "Level 5", level.Id));
            var import = NewImport(ElementId.InvalidElementId, plan.Id);

            var result = CAD.CurvesFromCADLayers(import, new List<string> { "A-WALL" }, true, new List<string>());

            Assert.All(CurveElements(result, "Curves", 0), c => Assert.Equal(5, c.SketchPlane.GetPlane().Origin.Z));
        }

        [Fact]
        public void AnImportWithoutASketchPlaneStillGetsModelCurvesAndNoTemporaryOne()
        {
            var import = NewImport(ElementId.InvalidElementId, ElementId.InvalidElementId);

            var result = CAD.CurvesFromCADLayers(import, new List<string> { "A-WALL", "A-DOOR" }, true, new List<string>());

            var made = CurveElements(result, "Curves", 0).Concat(CurveElements(result, "Curves", 1)).ToList();
            // Five curves: four on A-WALL and the one door arc.
            Assert.Equal(5, made.Count);
            // The collector must find exactly the created curves, in the same order, so the run
            // leaves no other model curve behind.
            Assert.Equal(made.Select(c => c.Id), new FilteredElementCollector(_doc).OfClass(typeof(ModelCurve)).ToElementIds());
        }

        [Fact]
        public void DetailLinesFromCADLayersDrawsInTheViewGiven()
        {
            var level = NewLevel(0);
            var plan = Model.Build(_doc, () => View.Create(_doc, ViewType.FloorPlan, "Level 0", level.Id));
            var import = NewImport(level.Id, ElementId.InvalidElementId);

            // The single "Walls" entry in the style map is used for both layers, as the style
            // assertion below shows.
            var result = CAD.DetailLinesFromCADLayers(import, (Revit.Elements.Views.View)plan.ToDSType(true),
                new List<string> { "A-WALL", "A-SPLINE" }, new List<string> { "Walls" });

            Assert.Equal(new List<string> { "A-WALL", "A-SPLINE" }, result["layerKeys"]);
            var lines = CurveElements(result, "DetailLines", 0);
            var spline = Assert.Single(CurveElements(result, "DetailLines", 1));
            Assert.Equal(4, lines.Count);
            Assert.All(lines.Append(spline), c => Assert.Equal(plan.Id, c.OwnerViewId));
            Assert.All(lines.Append(spline), c => Assert.IsType<DetailCurve>(c));
            Assert.All(lines.Append(spline), c => Assert.Equal("Walls", c.LineStyle.Name));
            // The Hermite spline through (0,9), (5,10) and (10,9) comes back as a NURBS curve. Its
            // control points have X values 0, 5 and 10, and its weights are all 1.
            var nurbs = Assert.IsType<NurbSpline>(spline.GeometryCurve);
            Assert.Equal(new[] { 0.0, 5, 10 }, nurbs.CtrlPoints.Select(p => p.X));
            Assert.Equal(new[] { 1.0, 1, 1 }, nurbs.Weights);
        }

        [Fact]
        public void ViewsThatCannotTakeTheLinesAreRefusedAndDraftingViewsTakeDetailLines()
        {
            // The drafting view has no level, and the import is owned by that view.
            var drafting = Model.Build(_doc, () => View.Create(_doc, ViewType.DraftingView, "Details"));
            var draftingImport = NewImport(ElementId.InvalidElementId, drafting.Id);
            var threeD = Model.Build(_doc, () => View.Create(_doc, ViewType.ThreeD, "{3D}"));
            var import = NewImport(NewLevel(0).Id, ElementId.InvalidElementId);
            var before = Model.ElementCount(_doc);

            // An import owned by a drafting view cannot take model curves, and a 3D view cannot
            // take detail lines. Both calls throw ArgumentException.
            Assert.Throws<ArgumentException>(() =>
                CAD.CurvesFromCADLayers(draftingImport, new List<string>(), true, new List<string>()));
            Assert.Throws<ArgumentException>(() => CAD.DetailLinesFromCADLayers(import,
                (Revit.Elements.Views.View)threeD.ToDSType(true), new List<string>(), new List<string>()));
            // The element count is unchanged, so both refusals happen before any element is made.
            Assert.Equal(before, Model.ElementCount(_doc));

            // The drafting import goes in as detail lines, as the refusal advises.
            var detail = CAD.DetailLinesFromCADLayers(draftingImport, (Revit.Elements.Views.View)drafting.ToDSType(true),
                new List<string> { "A-DOOR" }, new List<string>());
            Assert.Equal(drafting.Id, Assert.Single(CurveElements(detail, "DetailLines", 0)).OwnerViewId);
        }
    }
}
