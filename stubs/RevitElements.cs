// Stand-in for Revit's elements and views (Autodesk.Revit.DB), which no registry serves: Revit is
// a host program that can't run here. Only the members the library, the example and the tests call
// are here; the few marked "stand-in only" let a host build a model where Revit would read files.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        AreaPlan,
        CeilingPlan,
        Detail,
        DraftingView,
        DrawingSheet,
        Elevation,
        EngineeringPlan,
        FloorPlan,
        Legend,
        Rendering,
        Schedule,
        Section,
        ThreeD
    }

    public enum ViewDuplicateOption
    {
        Duplicate,
        WithDetailing,
        AsDependent
    }

    public class CopyPasteOptions
    {
    }

    public class Level : Element
    {
        private Level(Document document, double elevation) : base(document, null)
        {
            Elevation = elevation;
        }

        public double Elevation { get; }

        public static Level Create(Document document, double elevation)
        {
            return new Level(document, elevation);
        }
    }

    public class SketchPlane : Element
    {
        private readonly Plane _plane;

        private SketchPlane(Document document, Plane plane) : base(document, null)
        {
            _plane = plane;
        }

        public static SketchPlane Create(Document document, Plane plane)
        {
            return new SketchPlane(document, plane);
        }

        /// <summary>
        /// The level's plane; any other id throws.
        /// </summary>
        public static SketchPlane Create(Document document, ElementId levelId)
        {
            var level = document.GetElement(levelId) as Level;
            if (level == null)
                throw new ArgumentException("The id is not that of a level.", nameof(levelId));
            return new SketchPlane(document, new Plane(new XYZ(0, 0, 1), new XYZ(0, 0, level.Elevation)));
        }

        public Plane GetPlane()
        {
            return _plane;
        }
    }

    public class CurveElement : Element
    {
        internal CurveElement(Document document, Curve curve, SketchPlane sketchPlane)
            : base(document, document.Settings.Categories.get_Item(BuiltInCategory.OST_Lines))
        {
            GeometryCurve = curve;
            SketchPlane = sketchPlane;
            LineStyle = Category.SubCategories["Lines"].GetGraphicsStyle(GraphicsStyleType.Projection);
        }

        public Curve GeometryCurve { get; }
        public Element LineStyle { get; set; }
        public SketchPlane SketchPlane { get; }
    }

    public class ModelCurve : CurveElement
    {
        internal ModelCurve(Document document, Curve curve, SketchPlane sketchPlane)
            : base(document, curve, sketchPlane)
        {
        }
    }

    public class DetailCurve : CurveElement
    {
        internal DetailCurve(Document document, Curve curve, View view)
            : base(document, curve, view.SketchPlane)
        {
            OwnerViewId = view.Id;
        }
    }

    public class ImportInstance : Element
    {
        private ImportInstance(Document document, string fileName) : base(document, new Category(document, fileName))
        {
        }

        /// <summary>
        /// Stand-in only: the objects the import holds. Revit reads them from the CAD file.
        /// </summary>
        public List<GeometryObject> Objects { get; } = new List<GeometryObject>();

        /// <summary>
        /// Stand-in only: an import with a category of its own, named after the file, whose
        /// subcategories are its layers. It sits on the level given, or on none for an invalid id,
        /// and belongs to the view given, or to none for an invalid id.
        /// </summary>
        public static ImportInstance Create(Document document, string fileName, ElementId levelId, ElementId ownerViewId)
        {
            var import = new ImportInstance(document, fileName) { OwnerViewId = ownerViewId };
            import.Parameters[BuiltInParameter.IMPORT_SYMBOL_SKETCH_PLANE] = new Parameter(levelId);
            return import;
        }

        public GeometryElement get_Geometry(Options options)
        {
            return new GeometryElement(new[] { new GeometryInstance(new GeometryElement(Objects)) });
        }
    }

    public class View : Element
    {
        private static readonly List<ViewType> TypesWithoutDependents = new List<ViewType>
        {
            ViewType.ThreeD,
            ViewType.DraftingView,
            ViewType.Rendering
        };

        private ElementId _primaryViewId = ElementId.InvalidElementId;

        internal View(Document document, ViewType viewType, string name, BuiltInCategory category)
            : base(document, document.Settings.Categories.get_Item(category))
        {
            ViewType = viewType;
            Parameters[BuiltInParameter.VIEW_NAME] = new Parameter(name);
        }

        public ViewType ViewType { get; }
        public string ViewName => get_Parameter(BuiltInParameter.VIEW_NAME).AsString();
        public SketchPlane SketchPlane { get; private set; }

        /// <summary>
        /// The stand-in has no assemblies, so no view belongs to one.
        /// </summary>
        public ElementId AssociatedAssemblyInstanceId => ElementId.InvalidElementId;

        /// <summary>
        /// Stand-in only: Revit makes each kind of view through a class of its own. A plan gets
        /// the plane of the level given.
        /// </summary>
        public static View Create(Document document, ViewType viewType, string name, ElementId levelId = null)
        {
            var view = new View(document, viewType, name, BuiltInCategory.OST_Views);
            if (levelId != null)
                view.SketchPlane = SketchPlane.Create(document, levelId);
            return view;
        }

        /// <summary>
        /// Invalid for a view that depends on none.
        /// </summary>
        public ElementId GetPrimaryViewId()
        {
            return _primaryViewId;
        }

        /// <summary>
        /// VIEW_DEPENDENCY is read from the views as they are now.
        /// </summary>
        public override Parameter get_Parameter(BuiltInParameter parameterId)
        {
            if (parameterId != BuiltInParameter.VIEW_DEPENDENCY)
                return base.get_Parameter(parameterId);
            var primary = Document.GetElement(_primaryViewId) as View;
            if (primary != null)
                return new Parameter("Dependent on " + primary.ViewName);
            var hasDependents = Document.Elements.OfType<View>().Any(v => v.GetPrimaryViewId().Equals(Id));
            return new Parameter(hasDependents ? "Primary" : "Independent");
        }

        /// <summary>
        /// A new view of the same type with a new unique name. WithDetailing also copies the
        /// view's own annotations; AsDependent makes the new view depend on this one.
        /// </summary>
        public ElementId Duplicate(ViewDuplicateOption duplicateOption)
        {
            if (duplicateOption == ViewDuplicateOption.AsDependent && TypesWithoutDependents.Contains(ViewType))
                throw new InvalidOperationException("A " + ViewType + " view cannot have dependent views.");

            var number = 1;
            while (Document.Elements.OfType<View>().Any(v => v.ViewName == ViewName + " Copy " + number))
                number++;
            var copy = new View(Document, ViewType, ViewName + " Copy " + number, BuiltInCategory.OST_Views)
            {
                SketchPlane = SketchPlane
            };

            if (duplicateOption == ViewDuplicateOption.AsDependent)
                copy._primaryViewId = Id;
            if (duplicateOption == ViewDuplicateOption.WithDetailing)
                foreach (var annotation in Document.Elements.Where(e => e.OwnerViewId.Equals(Id)).ToList())
                    annotation.CopyTo(copy);
            return copy.Id;
        }
    }

    public class FamilySymbol : Element
    {
        internal FamilySymbol(Document document, string name)
            : base(document, document.Settings.Categories.get_Item(BuiltInCategory.OST_TitleBlocks))
        {
            Name = name;
            RevisionScheduleId = new View(document, ViewType.Schedule, name + " Revisions", BuiltInCategory.OST_Views).Id;
        }

        internal ElementId RevisionScheduleId { get; }
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(FamilySymbol symbol, ElementId ownerViewId) : base(symbol.Document, symbol.Category)
        {
            Symbol = symbol;
            OwnerViewId = ownerViewId;
        }

        public FamilySymbol Symbol { get; }
    }

    public class ViewSheet : View
    {
        private ViewSheet(Document document) : base(document, ViewType.DrawingSheet, "", BuiltInCategory.OST_Sheets)
        {
            Parameters[BuiltInParameter.SHEET_NUMBER] = new Parameter(Id.IntegerValue.ToString());
            Parameters[BuiltInParameter.SHEET_NAME] = new Parameter("Unnamed");
        }

        public string SheetNumber => get_Parameter(BuiltInParameter.SHEET_NUMBER).AsString();

        /// <summary>
        /// A sheet with a title block of the type given, and the title block's revision schedule.
        /// </summary>
        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            var sheet = new ViewSheet(document);
            var symbol = (FamilySymbol)document.GetElement(titleBlockTypeId);
            new FamilyInstance(symbol, sheet.Id);
            new ScheduleSheetInstance(document, sheet.Id, symbol.RevisionScheduleId, new XYZ(0, 0, 0), true);
            return sheet;
        }
    }

    public class Viewport : Element
    {
        private readonly XYZ _boxCenter;

        private Viewport(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
            : base(document, document.Settings.Categories.get_Item(BuiltInCategory.OST_Viewports))
        {
            OwnerViewId = viewSheetId;
            ViewId = viewId;
            _boxCenter = point;
        }

        public ElementId ViewId { get; }

        /// <summary>
        /// A view other than a legend goes on one sheet only. The new viewport takes the next
        /// detail number on its sheet.
        /// </summary>
        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            if (!CanAddViewToSheet(document, viewSheetId, viewId))
                throw new ArgumentException("The view is already on a sheet.", nameof(viewId));

            var viewports = document.Elements.OfType<Viewport>().ToList();
            var viewport = new Viewport(document, viewSheetId, viewId, point);
            foreach (var name in new[] { "Crop View", "Crop Region Visible", "Annotation Crop" })
                viewport.ParametersMap[name] = new Parameter(0);
            var detailNumber = viewports.Count(v => v.OwnerViewId.Equals(viewSheetId)) + 1;
            viewport.Parameters[BuiltInParameter.VIEWPORT_DETAIL_NUMBER] = new Parameter(detailNumber.ToString());
            return viewport;
        }

        /// <summary>
        /// False for a view other than a legend that is already on a sheet.
        /// </summary>
        public static bool CanAddViewToSheet(Document document, ElementId viewSheetId, ElementId viewId)
        {
            var view = (View)document.GetElement(viewId);
            return view.ViewType == ViewType.Legend || !document.Elements.OfType<Viewport>().Any(v => v.ViewId.Equals(viewId));
        }

        public XYZ GetBoxCenter()
        {
            return _boxCenter;
        }
    }

    public class ScheduleSheetInstance : Element
    {
        internal ScheduleSheetInstance(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin, bool isTitleblockRevisionSchedule)
            : base(document, null)
        {
            OwnerViewId = viewSheetId;
            ScheduleId = scheduleId;
            Point = origin;
            IsTitleblockRevisionSchedule = isTitleblockRevisionSchedule;
        }

        public ElementId ScheduleId { get; }
        public XYZ Point { get; }
        public bool IsTitleblockRevisionSchedule { get; }

        public static ScheduleSheetInstance Create(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin)
        {
            return new ScheduleSheetInstance(document, viewSheetId, scheduleId, origin, false);
        }
    }

    public class TextNote : Element
    {
        private TextNote(Document document, ElementId viewId, string text)
            : base(document, document.Settings.Categories.get_Item(BuiltInCategory.OST_TextNotes))
        {
            OwnerViewId = viewId;
            Text = text;
        }

        public string Text { get; }

        /// <summary>
        /// The stand-in keeps the text and its view only: it has no placement or text types.
        /// </summary>
        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, ElementId typeId)
        {
            return new TextNote(document, viewId, text);
        }
    }

    public static class ElementTransformUtils
    {
        /// <summary>
        /// Copies the elements onto the other view, in the same place.
        /// </summary>
        public static ICollection<ElementId> CopyElements(View sourceView, ICollection<ElementId> elementsToCopy, View destinationView,
            Transform additionalTransform, CopyPasteOptions options)
        {
            return elementsToCopy.Select(id => sourceView.Document.GetElement(id).CopyTo(destinationView).Id).ToList();
        }
    }
}
