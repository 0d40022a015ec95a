/*
 * Checks Revit.Sheets.DuplicateSheets against sheets built in a fresh document. Each document has
 * one level and a loaded A1 title block, and views are placed on sheets as viewports. Every test
 * goes through Duplicate and reads the result's "report" list of messages, its "Sheets" list of
 * new sheets, and "Views", which holds one list of views per duplicated sheet. The cases cover
 * copying with a prefix, runs refused before they start, sheets that are skipped, the option to
 * leave views out, and the duplicate options 0 and 2, including dependent views.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Revit.Elements;
using Element = Autodesk.Revit.DB.Element;
using Xunit;

namespace Tests
{
    public class SheetsTests
    {
        // Each test has a document of its own, as a user has who opens another project between runs.
        private readonly Document _doc = Model.NewDocument();
        /// <summary>
        /// Floor plans are made on this level.
        /// </summary>
        private readonly Level _level;
        /// <summary>
        /// Every sheet the tests make uses this title block.
        /// </summary>
        private readonly FamilySymbol _titleBlock;

        /// <summary>
        /// Both models are built before each test, inside the document that the field initializer
        /// just made current.
        /// </summary>
        public SheetsTests()
        {
            _level = Model.Build(_doc, () => Level.Create(_doc, 0));
            _titleBlock = Model.Build(_doc, () =>
            {
                FamilySymbol symbol;
                _doc.LoadFamilySymbol("A1 Title Block.rfa", "A1", out symbol);
                return symbol;
            });
        }

        private View NewView(ViewType viewType, string name)
        {
            // Only floor plans get the level; every other view type is given null.
            return Model.Build(_doc, () => View.Create(_doc, viewType, name, viewType == ViewType.FloorPlan ? _level.Id : null));
        }

        /// <summary>
        /// Each sheet is named "Sheet " plus its number, and all its views are placed at the same
        /// point (1,1).
        /// </summary>
        private ViewSheet NewSheet(string number, params View[] views)
        {
            return Model.Build(_doc, () =>
            {
                var sheet = ViewSheet.Create(_doc, _titleBlock.Id);
                sheet.get_Parameter(BuiltInParameter.SHEET_NUMBER).Set(number);
                sheet.get_Parameter(BuiltInParameter.SHEET_NAME).Set("Sheet " + number);
                foreach (var view in views)
                    Viewport.Create(_doc, sheet.Id, view.Id, new XYZ(1, 1, 0));
                return sheet;
            });
        }

        /// <summary>
        /// The text argument before the prefix is always empty, so the tests vary only the prefix.
        /// </summary>
        private static Dictionary<string, object> Duplicate(ViewSheet[] sheets, bool run, bool duplicateWithViews, int duplicateOption, string prefix)
        {
            var inputs = sheets.Select(s => (Revit.Elements.Views.Sheet)s.ToDSType(true)).ToArray();
            return Revit.Sheets.DuplicateSheets(inputs, run, duplicateWithViews, duplicateOption, "", prefix);
        }

        /// <summary>
        /// Collecting in the sheet's view finds what sits on it: viewports, schedule instances,
        /// text notes and the title block.
        /// </summary>
        private List<Element> OnSheet(Element sheet)
        {
            return new FilteredElementCollector(_doc, sheet.Id).ToElements().ToList();
        }

        /// <summary>
        /// Fails unless exactly one sheet was duplicated with its views.
        /// </summary>
        private static List<View> ViewsOfOnlySheet(Dictionary<string, object> result)
        {
            return ((List<List<View>>)result["Views"]).Single();
        }

        [Fact]
        public void DuplicateSheetsCopiesTheSheetWithItsViewsSchedulesAndNotes()
        {
            var plan = NewView(ViewType.FloorPlan, "Level 1");
            var legend = NewView(ViewType.Legend, "Wall Legend");
            var schedule = NewView(ViewType.Schedule, "Door Schedule");
            var sheet = NewSheet("101", plan, legend);
            // The first viewport belongs to the plan, because it was placed first. It is given
            // crop settings and detail number 7, which the copy must keep.
            Model.Build(_doc, () =>
            {
                ScheduleSheetInstance.Create(_doc, sheet.Id, schedule.Id, new XYZ(2, 2, 0));
                TextNote.Create(_doc, sheet.Id, new XYZ(0, 0, 0), "Issued for review", ElementId.InvalidElementId);
                var viewport = OnSheet(sheet).OfType<Viewport>().First();
                foreach (var crop in new[] { "Crop View", "Crop Region Visible", "Annotation Crop" })
                    viewport.ParametersMap[crop].Set(1);
                // The Set result is returned only because Build needs a value.
                return viewport.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).Set("7");
            });

            // Option 0 with views included, and prefix "A-".
            var result = Duplicate(new[] { sheet }, true, true, 0, "A-");

            Assert.Equal(new List<string> { "Duplication process successful" }, result["report"]);
            var newSheet = (ViewSheet)Assert.Single((List<Element>)result["Sheets"]);
            Assert.Equal("A-101", newSheet.SheetNumber);
            Assert.Equal("Sheet 101", newSheet.get_Parameter(BuiltInParameter.SHEET_NAME).AsString());
            var views = ViewsOfOnlySheet(result);
            // The schedule comes first, then the plan, then the legend. Only the plan is copied
            // under a prefixed name; the schedule and legend are placed again under their original
            // ids.
            Assert.Equal(new[] { "Door Schedule", "A-Level 1", "Wall Legend" }, views.Select(v => v.ViewName));
            Assert.Equal(new[] { schedule.Id, legend.Id }, new[] { views[0].Id, views[2].Id });
            Assert.NotEqual(plan.Id, views[1].Id);

            var onSheet = OnSheet(newSheet);
            var planViewport = onSheet.OfType<Viewport>().Single(v => v.ViewId.Equals(views[1].Id));
            Assert.All(new[] { "Crop View", "Crop Region Visible", "Annotation Crop" },
                crop => Assert.Equal(1, planViewport.ParametersMap[crop].AsInteger()));
            Assert.Equal("7", planViewport.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).AsString());
            Assert.Contains(onSheet.OfType<Viewport>(), v => v.ViewId.Equals(legend.Id));
            // The new sheet's title block brings its own revision schedule; the source's is not
            // placed again.
            Assert.Single(onSheet.OfType<ScheduleSheetInstance>(), s => s.IsTitleblockRevisionSchedule);
            Assert.Equal(schedule.Id, onSheet.OfType<ScheduleSheetInstance>().Single(s => !s.IsTitleblockRevisionSchedule).ScheduleId);
            Assert.Equal("Issued for review", onSheet.OfType<TextNote>().Single().Text);
        }

        /// <summary>
        /// A run that is not enabled, a missing prefix, and prefixes containing "\\" or ":" are
        /// each refused with a report of their own.
        /// </summary>
        [Fact]
        public void ARunThatCannotStartMakesNothingAndSaysWhy()
        {
            var sheets = new[] { NewSheet("110", NewView(ViewType.FloorPlan, "Level 10")) };
            var before = Model.ElementCount(_doc);

            Assert.Equal(new List<string> { "Duplicate run not enabled. Canceling run!" },
                Duplicate(sheets, false, true, 0, "A-")["report"]);
            Assert.Equal(new List<string> { "Duplication process terminated - enter an suffix and/or affix" },
                Duplicate(sheets, true, true, 0, "")["report"]);
            foreach (var refused in new[] { "A\\", "A:" })
                Assert.Equal(new List<string> { "Duplication process terminated - invalid characters input for suffix and/or affix" },
                    Duplicate(sheets, true, true, 0, refused)["report"]);
            // None of the refused runs added an element.
            Assert.Equal(before, Model.ElementCount(_doc));
        }

        [Fact]
        public void SheetsThatCannotBeCopiedAreSkippedAndViewsCanBeLeftOut()
        {
            // This sheet's new number, B-120, is already taken by the sheet made below, so it is
            // skipped.
            var taken = NewSheet("120", NewView(ViewType.FloorPlan, "Level 20"));
            var bare = NewSheet("122");
            // Deleting the bare sheet's title block gives the case of a sheet with no title block.
            Model.Build(_doc, () => _doc.Delete(OnSheet(bare).OfType<FamilyInstance>().Select(t => t.Id).ToList()));
            var free = NewSheet("121", NewView(ViewType.FloorPlan, "Level 21"));
            NewSheet("B-120");

            // Passing false for views makes sheets with no viewports, and "Views" gets no entry at
            // all.
            var result = Duplicate(new[] { taken, bare, free }, true, false, 0, "B-");

            // The skip messages appear in the order the sheets were given.
            Assert.Equal(new List<string>
            {
                "Sheet B-120 exists in the document and cannot be duplicated",
                "Sheet 122 has no title block and cannot be duplicated"
            }, result["report"]);
            var made = (ViewSheet)Assert.Single((List<Element>)result["Sheets"]);
            Assert.Equal("B-121", made.SheetNumber);
            Assert.Empty(OnSheet(made).OfType<Viewport>());
            Assert.Empty((List<List<View>>)result["Views"]);
        }

        [Fact]
        public void AsDependentGivesEachPlanADependentAndA3DViewADetailedCopy()
        {
            var plan = NewView(ViewType.FloorPlan, "Level 30");
            var sheet = NewSheet("130", plan, NewView(ViewType.ThreeD, "Axon 30"));

            // Option 2 asks for dependent views. This test expects the plan's copy to depend on
            // the original, while the 3D view falls back to a detailed copy.
            var result = Duplicate(new[] { sheet }, true, true, 2, "D-");

            var views = ViewsOfOnlySheet(result);
            Assert.Equal(new[] { "D-Level 30", "D-Axon 30" }, views.Select(v => v.ViewName));
            Assert.Equal(plan.Id, views[0].GetPrimaryViewId());
            Assert.Equal(ElementId.InvalidElementId, views[1].GetPrimaryViewId());
            // The fallback note is the only message; no success line is added beside it.
            Assert.Equal(new List<string>
            {
                "View: D-Axon 30, on Sheet: D-130, defaulted to DuplicateWithDetailing as its ViewType cannot be duplicated as a dependent"
            }, result["report"]);
        }

        [Fact]
        public void DependentViewsGetOneNewPrimaryNamedFromTheirPrimary()
        {
            var primary = NewView(ViewType.FloorPlan, "Level 40");
            // Two dependents are made from one primary plan.
            var dependents = Enumerable.Range(0, 2)
                .Select(i => Model.Build(_doc, () => (View)_doc.GetElement(primary.Duplicate(ViewDuplicateOption.AsDependent)))).ToArray();
            // The primary is placed after its dependents.
            var sheet = NewSheet("140", dependents.Append(primary).ToArray());

            var result = Duplicate(new[] { sheet }, true, true, 0, "C-");

            Assert.Equal(new List<string> { "Duplication process successful" }, result["report"]);
            var views = ViewsOfOnlySheet(result);
            var newPrimary = (View)_doc.GetElement(views[0].GetPrimaryViewId());
            Assert.Equal("C-Level 40", newPrimary.ViewName);
            Assert.NotEqual(primary.Id, newPrimary.Id);
            // Both new dependents point to one new primary. That primary is the third view on the
            // new sheet, copied from the original primary and not made a second time.
            Assert.Equal(new[] { newPrimary.Id, newPrimary.Id, ElementId.InvalidElementId }, views.Select(v => v.GetPrimaryViewId()));
            Assert.Equal(newPrimary.Id, views[2].Id);
            // Each dependent copy is named with the prefix followed by its source's name.
            Assert.Equal(dependents.Select(d => "C-" + d.ViewName), views.Take(2).Select(v => v.ViewName));
        }
    }
}
