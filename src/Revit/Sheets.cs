/*
 * Duplicates Revit sheets for Dynamo under new sheet numbers built as prefix + number + suffix,
 * and can also copy their annotations, schedules and views. The private DuplicateSheets checks its
 * inputs, opens one transaction, and snapshots the existing sheet numbers and view names. For each
 * input sheet it creates the new sheet, copies annotations and schedules, then duplicates each
 * viewport's view by its hierarchy and places it at the same center. A shared dictionary, keyed by
 * view type and cleaned parent name, lets primaries and their dependents reuse one new parent copy
 * across the whole run. Problems are collected in a report rather than thrown, and the public
 * overload maps an integer to a duplicate option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalraVel.Infrastructure;
using RevitServices.Persistence;
using RevitServices.Transactions;

namespace Revit
{
    public class Sheets
    {
        //DS API stuffs
        private static Autodesk.Revit.DB.Document Doc => DocumentManager.Instance.CurrentDBDocument;
        /// <summary>
        /// Captured once when the type initializes, unlike Doc, which is re-read from the document
        /// manager on every access.
        /// </summary>
        private static readonly UIApplication Uiapp = DocumentManager.Instance.CurrentUIApplication;
        private static readonly Autodesk.Revit.ApplicationServices.Application App = Uiapp.Application;
        /// <summary>
        /// Matches the characters that the affix dialog below lists as invalid; it is used both to
        /// reject affix input and to strip those characters from view names and dictionary keys.
        /// </summary>
        private static readonly Regex CleanExpression = new Regex("[][\\\\:{}|;<>?`~]");

        /// <summary>
        /// No instances are created; all work goes through the static DuplicateSheets methods.
        /// </summary>
        private Sheets()
        {
        }

        /// <summary>
        /// Returns the new copy of a primary view and creates it at most once per run. The key is
        /// the view type plus the cleaned view name, e.g. a FloorPlan named "Level 1" keys as
        /// "FloorPlan Level 1". CreateDependentOfParent builds the same key from a dependent's
        /// parent name, so whichever of the two runs first makes the parent copy and the other
        /// reuses it.
        /// </summary>
        private static Autodesk.Revit.DB.View CreateParentDictionary(Autodesk.Revit.DB.Document doc,
            IDictionary<string, Autodesk.Revit.DB.View> dependentViewDict, List<string> report, ViewType viewType, Regex cleanExpression, Autodesk.Revit.DB.View getView, string newSheetNumberString, string affix, string suffix, ViewDuplicateOption overrideDuplicateOption)
        {
            var schemeViewTypeName = $"{viewType} {cleanExpression.Replace(getView.ViewName, "")}";
            if (dependentViewDict.ContainsKey(schemeViewTypeName))
                return dependentViewDict[schemeViewTypeName];

            // The copy is named affix + original name + suffix with invalid characters removed,
            // and is recorded so later dependents are duplicated from it.
            var newViewId = getView.Duplicate(overrideDuplicateOption);
            var newViewName = ValidateNewViewName(report, getView.ViewName, affix, suffix,
                newSheetNumberString ,cleanExpression);
            var newView = CreateNewViewElement(doc, newViewId, newViewName);
            dependentViewDict[schemeViewTypeName] = newView;
            return newView;
        }

        /// <summary>
        /// Returns the id of a new dependent under the new copy of the source's parent;
        /// viewHierarchy holds the parent's name as returned by GetViewHierarchyStatus. A parent
        /// copy already in the dictionary is reused directly. Otherwise a view of the same type
        /// already carrying the new parent name is looked up in allViewNamesAndTypes (rows are
        /// {view, name, type}). Only when none exists is the source's primary duplicated with the
        /// caller's option and renamed.
        /// </summary>
        private static ElementId CreateDependentOfParent(Autodesk.Revit.DB.Document doc, IDictionary<string,Autodesk.Revit.DB.View> dependentViewDict, 
            ICollection<List<object>> allViewNamesAndTypes, List<string> report, Autodesk.Revit.DB.View getView, ViewType viewType, 
            Regex cleanExpression, ViewDuplicateOption overrideDuplicateOption, string newSheetNumberString, string viewHierarchy, string affix, string suffix)
        {
            var viewHierarchyFormatted = cleanExpression.Replace(viewHierarchy, "");
            var schemeViewTypeName = $"{viewType} {viewHierarchyFormatted}";
            if (dependentViewDict.ContainsKey(schemeViewTypeName))                            
                return dependentViewDict[schemeViewTypeName].Duplicate(ViewDuplicateOption.AsDependent);

            var newViewName = ValidateNewViewName(report,
                viewHierarchyFormatted, affix, suffix, newSheetNumberString, cleanExpression);
            var viewNameSearch = allViewNamesAndTypes.FirstOrDefault(vt =>
                    newViewName.Equals(vt[1]) && viewType.Equals(vt[2]));
            var noDependent = viewNameSearch == null;
            Autodesk.Revit.DB.View dependentNoParentView = (Autodesk.Revit.DB.View) viewNameSearch?[0];
            
            if (noDependent)
            {
                var parentViewId = getView.GetPrimaryViewId();
                var parentView = (Autodesk.Revit.DB.View) doc.GetElement(parentViewId);
                var dependentNoParentViewId = parentView.Duplicate(overrideDuplicateOption);
                dependentNoParentView = CreateNewViewElement(doc, dependentNoParentViewId,
                    newViewName);
                // Recording the new parent keeps later name searches, and the caller's
                // duplicate-name check, aware of it.
                allViewNamesAndTypes.Add(new List<object>
                    {dependentNoParentView, newViewName, dependentNoParentView.ViewType});
            }
            // Once cached under this key, every further dependent of the same parent in this run,
            // on any sheet, hangs off this one view.
            dependentViewDict[schemeViewTypeName] =
                dependentNoParentView;

            // The returned dependent is renamed afterwards by the caller through
            // CreateNewViewElement.
            return dependentNoParentView.Duplicate(ViewDuplicateOption.AsDependent);
        }

        /// <summary>
        /// Reads the view's dependency text and strips the "Dependent on " lead, so a dependent
        /// yields its parent's name while the values the caller tests for, "Primary" and
        /// "Independent", pass through unchanged.
        /// </summary>
        private static string GetViewHierarchyStatus(Autodesk.Revit.DB.View getView)
        {
            Parameter viewHierarchy = getView.get_Parameter(BuiltInParameter.VIEW_DEPENDENCY);
            return viewHierarchy.AsString().Replace("Dependent on ", string.Empty);
        }

        /// <summary>
        /// Places newViewId on newSheet at the given point, then copies crop settings by parameter
        /// name and the detail number from the source viewport.
        /// </summary>
        private static void PopulateSheetViews(Autodesk.Revit.DB.ViewSheet newSheet, ElementId newViewId,
            Autodesk.Revit.DB.Viewport currentViewport, XYZ ptXys)
        {
            // The sheet id is taken from its Dynamo wrapper and rebuilt as a Revit ElementId.
            var newViewPort = Autodesk.Revit.DB.Viewport.Create(Doc, new ElementId(Revit.Elements.ElementWrapper.ToDSType(newSheet, true).Id),
                newViewId, ptXys);

            var parameters = new List<string>
            {
                "Crop View",
                "Crop Region Visible",
                "Annotation Crop"
            };

            // Each parameter name is tried separately: an exception in one iteration is caught and
            // ignored, and the loop moves on, so only that iteration's settings stay uncopied.
            foreach (var param in parameters)
                try
                {
                    var current = currentViewport.ParametersMap[param].AsInteger();
                    var vpp = newViewPort.ParametersMap[param];
                    vpp.Set(current);

                    // The detail number is copied inside the loop, so it is set up to three times
                    // with the same value; any one pass that reaches here is enough.
                    var cvld = currentViewport.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER);
                    var vplp = newViewPort.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER);
                    vplp.Set(cvld.AsString());
                }
                catch (Exception)
                {
                }
        }

        /// <summary>
        /// Places every schedule from the source sheet at the same point on the new sheet and adds
        /// each schedule view to the sheet's view list; title block revision schedules are skipped.
        /// </summary>
        private static void PopulateSheetSchedules(ICollection<Autodesk.Revit.DB.View> viewsSubList,
            IEnumerable<ScheduleSheetInstance> scheduleViews, Autodesk.Revit.DB.ViewSheet newSheet)
        {
            foreach (ScheduleSheetInstance subView in scheduleViews)
            {
                if (subView.IsTitleblockRevisionSchedule) continue;
                var viewPlacement = subView.Point;
                ScheduleSheetInstance.Create(Doc, new ElementId(Revit.Elements.ElementWrapper.ToDSType(newSheet, true).Id),
                    subView.ScheduleId, viewPlacement);
                viewsSubList.Add((Autodesk.Revit.DB.View) Doc.GetElement(subView.ScheduleId));
            }
        }

        /// <summary>
        /// Fetches the view behind a new id, sets its name and returns it; every duplicated view in
        /// this class is named through here.
        /// </summary>
        private static Autodesk.Revit.DB.View CreateNewViewElement(Autodesk.Revit.DB.Document doc, ElementId newViewId,
            string newViewName)
        {
            var newView = (Autodesk.Revit.DB.View) doc.GetElement(newViewId);
            var viewNameParameter = newView.get_Parameter(BuiltInParameter.VIEW_NAME);
            viewNameParameter.Set(newViewName);
            return newView;
        }

        /// <summary>
        /// Copies detail groups, dimensions, generic annotations, lines and text notes from the
        /// source sheet to the new sheet; using the sheet's id as the collector's view limits
        /// results to elements in that view.
        /// </summary>
        private static void DuplicateSheetAnnotations(Revit.Elements.Element fromView, Autodesk.Revit.DB.View unWrapFromView, Autodesk.Revit.DB.View toView)
        {
            var copySheetAnnotations = new List<BuiltInCategory>
            {
                BuiltInCategory.OST_IOSDetailGroups,
                BuiltInCategory.OST_Dimensions,
                BuiltInCategory.OST_GenericAnnotation,
                BuiltInCategory.OST_Lines,
                BuiltInCategory.OST_TextNotes
            };

            var copyElementIds = new List<ElementId>();
            foreach (var category in copySheetAnnotations)
                copyElementIds.AddRange(new FilteredElementCollector(Doc, new ElementId(fromView.Id))
                    .OfCategory(category).ToElementIds());

            // CopyElements runs only when something was found; the null transform keeps the copies
            // at their original sheet coordinates.
            if (copyElementIds.Any())
                ElementTransformUtils.CopyElements(unWrapFromView, copyElementIds, toView,
                    null, null);
        }

        /// <summary>
        /// An unassociated view has the invalid element id, whose integer value is -1, so any value
        /// above -1 marks an assembly view.
        /// </summary>
        private static bool CheckIfAssemblyView(Autodesk.Revit.DB.View getView)
        {
            var assemblyViewId = getView.AssociatedAssemblyInstanceId.IntegerValue;
            return assemblyViewId > -1;
        }

        /// <summary>
        /// Builds affix + name + suffix and strips invalid characters, adding a report line only
        /// when something was removed; for example "A-" + "Plan [1]" + "" becomes "A-Plan 1".
        /// </summary>
        private static string ValidateNewViewName(List<string> report, string viewName, string affix, string suffix, string newSheetNumberString, Regex cleanExpression)
        {
            var newViewName = affix + viewName + suffix;
            var validateNewViewName = cleanExpression.Replace(newViewName, "");
            if (validateNewViewName.Length < newViewName.Length)
                report.Add("View name: " + newViewName + ", on Sheet: " + newSheetNumberString + ", contained invalid characters and was renamed: " + validateNewViewName);
            return validateNewViewName;
        }

        /// <summary>
        /// True when the suffix or the affix is non-empty and contains a character the clean
        /// expression matches; empty strings always pass.
        /// </summary>
        private static bool ValidateAffixPrefix(string suffix, string affix, Regex cleanExpression)
        {
            var validateAffixPrefix = new[] { suffix, affix };
            return validateAffixPrefix.Any(fix => fix.Length > 0 && cleanExpression.IsMatch(fix));
        }

        /// <summary>
        /// Holds the three outputs and exposes them through Dictionary under the same keys that the
        /// public method's MultiReturn attribute declares; early exits leave Sheets and Views null.
        /// </summary>
        private class DuplicationResult
        {
            private DuplicationResult(List<Element> newSheetList, List<List<Autodesk.Revit.DB.View>> newViewList)
            {
                this.Sheets = newSheetList;
                Views = newViewList;
            }

            /// <summary>
            /// Single-message form, used for cancellations and for the success message.
            /// </summary>
            public DuplicationResult(string report, List<Element> newSheetList = null,
                List<List<Autodesk.Revit.DB.View>> newViewList = null) : this(newSheetList, newViewList)
            {
                Report = new List<string> {report};
            }
            
            public DuplicationResult(List<string> report, List<Element> newSheetList = null,
                List<List<Autodesk.Revit.DB.View>> newViewList = null) : this(newSheetList, newViewList)
            {
                Report = report;
            }

            public List<string> Report { get; private set; }
            public List<Element> Sheets { get; private set; }
            public List<List<Autodesk.Revit.DB.View>> Views { get; private set; }
            /// <summary>
            /// A new dictionary is built on each read.
            /// </summary>
            public Dictionary<string, object> Dictionary => new Dictionary<string, object> { {"report", Report}, {nameof(Sheets), Sheets}, { nameof(Views), Views}};
        }

        /// <summary>
        /// The run flag and the affix checks return before the transaction is opened, so a
        /// cancelled call creates nothing in the document.
        /// </summary>
        private static Dictionary<string, object> DuplicateSheets(Revit.Elements.Views.Sheet[] sheets, bool run, bool duplicateWithViews, ViewDuplicateOption duplicateOption, string suffix, string affix)
        {
            //wrap to list
            var wrappedSheetInputs = Utils.WrapToList<Revit.Elements.Views.Sheet>(sheets);
                
            //exit conditions
            if(!run) return new DuplicationResult("Duplicate run not enabled. Canceling run!")
                .Dictionary;
            // At least one affix is required; without one the new number equals the source number,
            // which is already in the document.
            if (string.IsNullOrEmpty(suffix) && string.IsNullOrEmpty(affix))
            {
                TaskDialog.Show("Obtalio.DuplicateSheets",
                    "Obtalio.DuplicateSheets process terminated:\nNo suffix or affix input - please input an suffix and/or affix and try again",
                    TaskDialogCommonButtons.Ok);
                return new DuplicationResult("Duplication process terminated - enter an suffix and/or affix").Dictionary;
            }
            if (ValidateAffixPrefix(suffix, affix, CleanExpression))
            {
                TaskDialog.Show("",
                    "obtalio.DuplicateSheets process terminated:\nAffix and\\or suffix input cannot contain " +
                    "any of the following characters: \\ : {} [] | ; < > ? ` ~\nEnter valid characters and try again",
                    TaskDialogCommonButtons.Ok);
                return new DuplicationResult("Duplication process terminated - invalid characters input for suffix and/or affix").Dictionary;
            }

            // All creation below happens inside one transaction obtained from the Dynamo
            // transaction manager and released by TransactionTaskDone after the loop.
            TransactionManager.Instance.EnsureInTransaction(Doc);
            var allSheets = new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_Sheets).Cast<Autodesk.Revit.DB.ViewSheet>().ToList();
            // New numbers are appended as sheets are created, so the same sheet given twice yields
            // only one copy and a report line.
            var allSheetNumbers = allSheets.Select(s => s.SheetNumber).ToList();
            var allViews = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Views).Cast<Autodesk.Revit.DB.View>();
            // Rows are {view, name, type}; a row is added for each view this run creates, so later
            // name checks see it.
            var allViewNamesAndTypes = allViews.Select(v => new List<object> {v, v.ViewName, v.ViewType}).ToList();
            // Views that existed before the run, used to tell parent copies made in this run apart
            // from existing views.
            var viewsBeforeRun = allViewNamesAndTypes.Select(vnt => vnt[0]).ToList();

            var report = new List<string>();
            var newSheetsAdded = new List<Element>();
            var viewsAddedToSheets = new List<List<Autodesk.Revit.DB.View>>();
            var dependentViewDict = new Dictionary<string, Autodesk.Revit.DB.View>();

            foreach (var sheet in wrappedSheetInputs)
            {
                // Regenerating before each sheet lets the model reflect the elements created for
                // the previous sheet.
                Doc.Regenerate();

                var unWrapSheet = Utils.UnwrapElement(sheet);
                var getTitleBlocks = new FilteredElementCollector(Doc, new ElementId(sheet.Id))
                    .OfCategory(BuiltInCategory.OST_TitleBlocks).Cast<FamilyInstance>().ToList();
                // A sheet without a title block is reported and skipped; otherwise the new sheet
                // uses the first title block type found.
                if (!getTitleBlocks.Any())
                {
                    report.Add("Sheet " + sheet.SheetNumber + " has no title block and cannot be duplicated");
                    continue;
                }
                var getFirstTitleBlock = getTitleBlocks.First().Symbol;
                var sheetNumber = sheet.SheetNumber;
                var sheetName = unWrapSheet.get_Parameter(BuiltInParameter.SHEET_NAME).AsString();
                // For example prefix "X-", number "A101" and suffix "-B" give "X-A101-B".
                var newTitle = affix + sheetNumber + suffix;

                //skips creation if the new sheet number already exists
                if (allSheetNumbers.Contains(newTitle))
                {
                    report.Add("Sheet " + newTitle + " exists in the document and cannot be duplicated");
                    continue;
                }
                // The new sheet uses the first title block's type, passed as an id rebuilt from
                // its Dynamo wrapper.
                var newSheet = Autodesk.Revit.DB.ViewSheet.Create(Doc, new ElementId(Revit.Elements.ElementWrapper.ToDSType(getFirstTitleBlock, true).Id));
                var newSheetNumber = newSheet.get_Parameter(BuiltInParameter.SHEET_NUMBER);
                newSheetNumber.Set(newTitle);
                allSheetNumbers.Add(newTitle);
                var newSheetName = newSheet.get_Parameter(BuiltInParameter.SHEET_NAME);
                // The name is copied unchanged; only the number carries the affixes.
                newSheetName.Set(sheetName);
                var unWrapSheetView = Doc.GetElement(newSheet.Id);
                newSheetsAdded.Add(unWrapSheetView);
                Doc.Regenerate();
                // Without views requested the loop ends here, so Views stays empty while Sheets
                // still lists every new sheet.
                if (!duplicateWithViews) continue;
                // The source sheet is passed both wrapped, for its id, and unwrapped, as the view
                // to copy from.
                DuplicateSheetAnnotations(sheet, (Autodesk.Revit.DB.View) unWrapSheet, (Autodesk.Revit.DB.View) unWrapSheetView);
                
                var viewsOnSheetsSubList = new List<Autodesk.Revit.DB.View>();
                var viewportCollector = new FilteredElementCollector(Doc, new ElementId(sheet.Id))
                    .OfCategory(BuiltInCategory.OST_Viewports).Cast<Autodesk.Revit.DB.Viewport>();

                var getScheduleViews = new FilteredElementCollector(Doc, new ElementId(sheet.Id))
                    .OfClass(typeof(ScheduleSheetInstance)).Cast<ScheduleSheetInstance>().ToList();
                // Schedules are placed before viewports, so they come first in this sheet's view
                // list.
                PopulateSheetSchedules(viewsOnSheetsSubList, getScheduleViews, newSheet);

                foreach (var viewport in viewportCollector)
                {
                    var centerOfViewPort = viewport.GetBoxCenter();
                    var getView = (Autodesk.Revit.DB.View) Doc.GetElement(viewport.ViewId);
                    var viewType = getView.ViewType;
                    // Computed up front for the duplicate-name check, and used as the final name
                    // for independent, dependent and AsDependent copies.
                    var newViewName = ValidateNewViewName(report,
                        getView.ViewName, affix, suffix, newTitle, CleanExpression);
                    var viewHierarchy = GetViewHierarchyStatus(getView);

                    // A primary whose new copy was made earlier in this run as the parent of its
                    // dependents, and is on no sheet yet, is placed below instead of reported.
                    var parentKey = $"{viewType} {CleanExpression.Replace(getView.ViewName, "")}";
                    var unplacedNewParent = viewHierarchy == "Primary" && dependentViewDict.ContainsKey(parentKey) &&
                        !viewsBeforeRun.Contains(dependentViewDict[parentKey]) &&
                        Autodesk.Revit.DB.Viewport.CanAddViewToSheet(Doc, newSheet.Id, dependentViewDict[parentKey].Id);

                    // Any other view whose new name already exists with the same type is reported
                    // and not placed; a rerun with the same affixes therefore skips its views.
                    if (!unplacedNewParent && allViewNamesAndTypes.Any(vnt =>
                        vnt[1].Equals(newViewName) && vnt[2].Equals(viewType)))
                    {
                        report.Add("View: " + newViewName + ", on Sheet: " + newTitle +
                                    ", exists in the document and cannot be duplicated");
                        continue;
                    }

                    // A legend is placed on the new sheet as the same view rather than as a copy.
                    if (viewType == ViewType.Legend)
                    {
                        PopulateSheetViews(newSheet, getView.Id, viewport , centerOfViewPort);
                        viewsOnSheetsSubList.Add(getView);
                    }
                    else
                    {
                        // These types and assembly views cannot be duplicated as dependents, so an
                        // AsDependent request falls back to WithDetailing for them and is
                        // reported.
                        var typesWithoutDependents = new List<ViewType>
                        {
                            ViewType.ThreeD,
                            ViewType.DraftingView,
                            ViewType.Rendering
                        };

                        var overrideDuplicateOption = duplicateOption;
                        var viewDuplicateConditional = duplicateOption == ViewDuplicateOption.AsDependent;
                        var checkIfAssemblyView = CheckIfAssemblyView(getView);

                        if ((typesWithoutDependents.Contains(viewType) || checkIfAssemblyView) && viewDuplicateConditional)
                        {
                            overrideDuplicateOption = ViewDuplicateOption.WithDetailing;
                            report.Add("View: " + newViewName + ", on Sheet: " + newTitle +
                                        ", defaulted to DuplicateWithDetailing as its ViewType cannot be duplicated as a dependent");
                        }
                        
                        ElementId newViewId;
                        Autodesk.Revit.DB.View newView;
                        // When AsDependent was requested, each view is duplicated directly from
                        // its source with the possibly overridden option, bypassing the parent
                        // dictionary; otherwise the view's hierarchy decides.
                        if (viewDuplicateConditional)
                        {
                            newViewId = getView.Duplicate(overrideDuplicateOption);
                            newView = CreateNewViewElement(Doc, newViewId, newViewName);
                        }

                        else if (viewHierarchy == "Independent")
                        {
                            newViewId = getView.Duplicate(overrideDuplicateOption);
                            newView = CreateNewViewElement(Doc, newViewId, newViewName);
                        }

                        else if (viewHierarchy == "Primary")
                        {
                            // A primary reuses the parent copy that its dependents may already
                            // have made, or creates it for them; its name comes from
                            // CreateParentDictionary, not from newViewName.
                            newView = CreateParentDictionary(Doc, dependentViewDict, report, viewType, CleanExpression, getView,
                                newTitle, affix, suffix, overrideDuplicateOption);
                            newViewId = newView.Id;
                        }
                        
                        else
                        {
                            // Any other hierarchy text is a parent's name: a dependent is made
                            // under the new parent copy and then renamed to newViewName.
                            newViewId = CreateDependentOfParent(Doc, dependentViewDict, allViewNamesAndTypes, report, getView, viewType,
                                CleanExpression, overrideDuplicateOption, newTitle, viewHierarchy, affix, suffix);
                            newView = CreateNewViewElement(Doc, newViewId, newViewName);
                        }

                        // Each duplicated view is placed at the source viewport's box center and
                        // recorded in allViewNamesAndTypes for later name checks.
                        PopulateSheetViews(newSheet, newViewId, viewport, centerOfViewPort);
                        viewsOnSheetsSubList.Add(newView);
                        allViewNamesAndTypes.Add(new List<object> {newView, newViewName, newView.ViewType});
                    }
                }
                // Reached only when views were requested, giving one list per new sheet in that
                // case.
                viewsAddedToSheets.Add(viewsOnSheetsSubList);
            }
            // Marks the transaction task done after all sheets are processed.
            TransactionManager.Instance.TransactionTaskDone();
            // Any report line, warnings included, replaces the success message; the created sheets
            // and views are returned either way.
            return report.Any() ?
                new DuplicationResult(report, newSheetsAdded, viewsAddedToSheets).Dictionary :
                new DuplicationResult("Duplication process successful", newSheetsAdded, viewsAddedToSheets).Dictionary;
        }

        /// <summary>
        /// Dynamo node entry: duplicateOption 1 selects WithDetailing, 2 selects AsDependent, and 0
        /// or any other value selects plain Duplicate. prefix is passed into the affix slot, so new
        /// numbers read prefix + number + suffix.
        /// </summary>
        [MultiReturn(new[] { "report", "Sheets", "Views"})]
        public static Dictionary<string, object> 
            DuplicateSheets(Revit.Elements.Views.Sheet[] sheets, bool run, bool duplicateWithViews, int duplicateOption = 0, 
                string suffix = "", string prefix = "")
        {
            var viewDupOption = ViewDuplicateOption.Duplicate;
            switch (duplicateOption)
            {
                case 1:
                    viewDupOption = ViewDuplicateOption.WithDetailing;
                    break;
                case 2:
                    viewDupOption = ViewDuplicateOption.AsDependent;
                    break;
            }
            return DuplicateSheets(sheets, run, duplicateWithViews, viewDupOption, suffix, prefix);
        }
    }
}
