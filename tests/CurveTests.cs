/*
 * Checks how RalraVel.Curve.RemoveDuplicateCurves finds curves with the same geometry: a line and
 * its reverse match, but an arc with the same end points does not. In each group it keeps one
 * curve and reports or deletes the rest. The tests read "cleanedCurves", where unique curves come
 * first and kept duplicates after them. For Revit curves, the style list chooses which copy stays
 * and the boolean chooses between deleting and only reporting. Dynamo curves are only listed and
 * counted. The wording of "report" depends on the case.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Revit.Elements;
using Xunit;
using DSG = Autodesk.DesignScript.Geometry;

namespace Tests
{
    public class CurveTests
    {
        /// <summary>
        /// Each test gets its own document, so the collector counts below see only the curves that
        /// test made.
        /// </summary>
        private readonly Document _doc = Model.NewDocument();

        /// <summary>
        /// Model curves on a level, wrapped as Dynamo hands them to a node.
        /// </summary>
        private List<object> NewModelCurves(params Curve[] curves)
        {
            // Makes one level per call, with its own sketch plane for each curve, all in one
            // transaction.
            return Model.Build(_doc, () =>
            {
                var level = Level.Create(_doc, 0);
                return curves.Select(c => (object)_doc.Create.NewModelCurve(c, SketchPlane.Create(_doc, level.Id)).ToDSType(true)).ToList();
            });
        }

        /// <summary>
        /// "Walls" exists only because Model.NewDocument adds it as a subcategory of the Lines
        /// category.
        /// </summary>
        private void SetStyle(object curve, string style)
        {
            var element = (CurveElement)((Revit.Elements.Element)curve).InternalElement;
            element.LineStyle = Model.LineCategory(_doc).SubCategories[style].GetGraphicsStyle(GraphicsStyleType.Projection);
        }

        private static XYZ P(double x, double y)
        {
            return new XYZ(x, y, 0);
        }

        /// <summary>
        /// Compares elements by id, so new wrapper objects for the same element still compare
        /// equal.
        /// </summary>
        private static List<int> Ids(object elements)
        {
            return ((IEnumerable<object>)elements).Cast<Revit.Elements.Element>().Select(e => e.Id).ToList();
        }

        [Fact]
        public void RemoveDuplicateCurvesKeepsOneOfEachGroupAndDeletesTheRest()
        {
            // The four curves are a line, the same line reversed, an arc with the same end points,
            // and a parallel line offset by 3.
            var curves = NewModelCurves(Line.CreateBound(P(0, 0), P(10, 0)), Line.CreateBound(P(10, 0), P(0, 0)),
                Arc.Create(P(0, 0), P(10, 0), P(5, 5)), Line.CreateBound(P(0, 3), P(10, 3)));
            SetStyle(curves[1], "Walls");

            // Passing true deletes the duplicates, which is why "duplicateCurves" comes back
            // empty.
            var result = RalraVel.Curve.RemoveDuplicateCurves(curves, new List<string> { "Walls" }, true);

            // The reversed copy has the style asked for, so it stays and the first line goes; an
            // arc with the same end points is no duplicate.
            Assert.Equal(Ids(new[] { curves[2], curves[3], curves[1] }), Ids(result["cleanedCurves"]));
            Assert.Empty((List<List<Revit.Elements.Element>>)result["duplicateCurves"]);
            Assert.Equal("1 duplicate Revit Curve elements have been deleted from the document", result["report"]);
            // The deleted line can no longer be found in the document.
            Assert.Null(_doc.GetElement(new ElementId(((Revit.Elements.Element)curves[0]).Id)));
            // Three of the four curve elements are left.
            Assert.Equal(3, new FilteredElementCollector(_doc).OfClass(typeof(CurveElement)).ToElements().Count);
        }

        [Fact]
        public void RetainByLineStylesFollowsTheOrderOfTheStylesAndElseKeepsTheFirstFound()
        {
            var curves = NewModelCurves(Line.CreateBound(P(0, 0), P(10, 0)), Line.CreateBound(P(10, 0), P(0, 0)));
            SetStyle(curves[1], "Walls");

            // The group holds the copy found first, then its reference: "Lines" names the
            // reference, so it is kept though "Walls" matches earlier in the group.
            var byStyle = RalraVel.Curve.RemoveDuplicateCurves(curves, new List<string> { "Lines", "Walls" }, false);
            // Both runs pass false, so nothing is deleted and the second run still sees both
            // lines.
            var noMatch = RalraVel.Curve.RemoveDuplicateCurves(curves, new List<string> { "Dashed" }, false);

            Assert.Equal(Ids(new[] { curves[0] }), Ids(byStyle["cleanedCurves"]));
            // When no style in the list matches, the later line stays and the earlier one is
            // reported as its duplicate.
            Assert.Equal(Ids(new[] { curves[1] }), Ids(noMatch["cleanedCurves"]));
            Assert.Equal(Ids(new[] { curves[0] }),
                Ids(((List<List<Revit.Elements.Element>>)noMatch["duplicateCurves"]).Single()));
            Assert.Equal("1 duplicate Revit curves found", noMatch["report"]);
            // Both lines are still in the document after the two runs.
            Assert.Equal(2, new FilteredElementCollector(_doc).OfClass(typeof(CurveElement)).ToElements().Count);
        }

        [Fact]
        public void DynamoCurvesKeepTheFirstOfEachGroupAndAreOnlyCounted()
        {
            var line = DSG.Line.ByStartPointEndPoint(DSG.Point.ByCoordinates(0, 0, 0), DSG.Point.ByCoordinates(10, 0, 0));
            var reversed = DSG.Line.ByStartPointEndPoint(DSG.Point.ByCoordinates(10, 0, 0), DSG.Point.ByCoordinates(0, 0, 0));
            var arc = DSG.Arc.ByThreePoints(DSG.Point.ByCoordinates(0, 0, 0), DSG.Point.ByCoordinates(5, 5, 0), DSG.Point.ByCoordinates(10, 0, 0));

            // Passing true does not delete Dynamo curves; the report only counts them.
            var result = RalraVel.Curve.RemoveDuplicateCurves(new List<object> { line, reversed, arc }, new List<string>(), true);
            var none = RalraVel.Curve.RemoveDuplicateCurves(new List<object> { line, arc }, new List<string>(), true);

            // The cleaned list holds the same objects that were passed in: the unique arc first,
            // then the kept reversed line.
            Assert.Equal(new object[] { arc, reversed }, (List<object>)result["cleanedCurves"]);
            Assert.Equal(new object[] { line }, ((List<List<object>>)result["duplicateCurves"]).Single());
            Assert.Equal("1 duplicate Dynamo curves found", result["report"]);
            Assert.Equal(new object[] { line, arc }, (List<object>)none["cleanedCurves"]);
            // When nothing matches, the input comes back in its original order.
            Assert.Equal("No duplicate Curve elements found", none["report"]);
        }
    }
}
