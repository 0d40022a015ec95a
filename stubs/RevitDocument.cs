// Stand-in for Revit's document model and application (Autodesk.Revit.DB, .ApplicationServices,
// .Creation and .UI), which no registry serves: Revit is a host program that can't run here. The
// document holds its elements in memory and applies every change at once. Only the members the
// library, the example and the tests call are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        /// <summary>
        /// The stand-in reads no template: every new document holds the built-in categories and
        /// the "Lines" line style.
        /// </summary>
        public Document NewProjectDocument(string templateFileName)
        {
            return new Document();
        }
    }
}

namespace Autodesk.Revit.UI
{
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application)
        {
            Application = application;
        }

        public ApplicationServices.Application Application { get; }
    }

    public static class TaskDialog
    {
        /// <summary>
        /// Writes the dialog to the console, as no window can be shown here.
        /// </summary>
        public static void Show(string title, string mainInstruction, TaskDialogCommonButtons buttons)
        {
            Console.WriteLine(title + ": " + mainInstruction);
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        private readonly DB.Document _document;

        internal Document(DB.Document document)
        {
            _document = document;
        }

        /// <summary>
        /// This stub takes any curve and never checks that it lies in the sketch plane, whereas
        /// Revit throws an ArgumentException when the curve is not in that plane.
        /// </summary>
        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            if (sketchPlane == null)
                throw new ArgumentNullException(nameof(sketchPlane));
            return new ModelCurve(_document, geometryCurve, sketchPlane);
        }

        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            return new DetailCurve(_document, geometryCurve, view);
        }
    }
}

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        OST_Dimensions,
        OST_GenericAnnotation,
        OST_IOSDetailGroups,
        OST_Lines,
        OST_Sheets,
        OST_TextNotes,
        OST_TitleBlocks,
        OST_Viewports,
        OST_Views
    }

    public enum BuiltInParameter
    {
        IMPORT_SYMBOL_SKETCH_PLANE,
        SHEET_NAME,
        SHEET_NUMBER,
        VIEW_DEPENDENCY,
        VIEW_NAME,
        VIEWPORT_DETAIL_NUMBER
    }

    public enum GraphicsStyleType
    {
        Projection
    }

    /// <summary>
    /// Equality goes by IntegerValue through Equals only: this stub defines no == or != operator,
    /// so == compares references, whereas Revit's ElementId overloads == to compare the id values.
    /// </summary>
    public class ElementId
    {
        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        public int IntegerValue { get; }

        public override bool Equals(object obj)
        {
            return obj is ElementId other && other.IntegerValue == IntegerValue;
        }

        public override int GetHashCode()
        {
            return IntegerValue;
        }
    }

    /// <summary>
    /// Keeps the storage type of its first value: text, integer or element id.
    /// </summary>
    public class Parameter
    {
        private object _value;

        internal Parameter(object value)
        {
            _value = value;
        }

        public string AsString()
        {
            return Read<string>();
        }

        public int AsInteger()
        {
            return Read<int>();
        }

        public ElementId AsElementId()
        {
            return Read<ElementId>();
        }

        public bool Set(string value)
        {
            return Write(value);
        }

        public bool Set(int value)
        {
            return Write(value);
        }

        public bool Set(ElementId value)
        {
            return Write(value);
        }

        internal Parameter Copy()
        {
            return new Parameter(_value);
        }

        private T Read<T>()
        {
            if (!(_value is T))
                throw new InvalidOperationException("The parameter does not hold a " + typeof(T).Name + ".");
            return (T)_value;
        }

        private bool Write(object value)
        {
            if (value == null || value.GetType() != _value.GetType())
                throw new InvalidOperationException("The parameter holds a " + _value.GetType().Name + ".");
            _value = value;
            return true;
        }
    }

    public class Element
    {
        internal Element(Document document, Category category)
        {
            Document = document;
            Category = category;
            Id = document.Add(this);
        }

        public Document Document { get; }
        public ElementId Id { get; private set; }
        public string Name { get; internal set; }
        public Category Category { get; }
        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
        public bool ViewSpecific => !OwnerViewId.Equals(ElementId.InvalidElementId);
        public Dictionary<string, Parameter> ParametersMap { get; private set; } = new Dictionary<string, Parameter>();

        internal Dictionary<BuiltInParameter, Parameter> Parameters { get; private set; } = new Dictionary<BuiltInParameter, Parameter>();

        /// <summary>
        /// Null when the element has no such parameter.
        /// </summary>
        public virtual Parameter get_Parameter(BuiltInParameter parameterId)
        {
            Parameter parameter;
            return Parameters.TryGetValue(parameterId, out parameter) ? parameter : null;
        }

        /// <summary>
        /// A new element like this one, owned by the given view.
        /// </summary>
        internal Element CopyTo(View view)
        {
            var copy = (Element)MemberwiseClone();
            copy.ParametersMap = ParametersMap.ToDictionary(p => p.Key, p => p.Value.Copy());
            copy.Parameters = Parameters.ToDictionary(p => p.Key, p => p.Value.Copy());
            copy.OwnerViewId = view.Id;
            copy.Id = Document.Add(copy);
            return copy;
        }
    }

    public class GraphicsStyle : Element
    {
        internal GraphicsStyle(Document document, Category category) : base(document, null)
        {
            GraphicsStyleCategory = category;
            Name = category.Name;
        }

        public Category GraphicsStyleCategory { get; }
    }

    public class Category
    {
        private readonly GraphicsStyle _projectionStyle;

        internal Category(Document document, string name, BuiltInCategory? builtInCategory = null)
        {
            Name = name;
            BuiltInCategory = builtInCategory;
            _projectionStyle = new GraphicsStyle(document, this);
        }

        public string Name { get; }
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();

        internal BuiltInCategory? BuiltInCategory { get; }

        public GraphicsStyle GetGraphicsStyle(GraphicsStyleType graphicsStyleType)
        {
            return _projectionStyle;
        }
    }

    public class CategoryNameMap : IEnumerable<Category>
    {
        private readonly List<Category> _categories = new List<Category>();

        public Category this[string name]
        {
            get
            {
                var category = _categories.FirstOrDefault(c => c.Name == name);
                if (category == null)
                    throw new KeyNotFoundException("No subcategory is named " + name + ".");
                return category;
            }
        }

        internal void Add(Category category)
        {
            _categories.Add(category);
        }

        public IEnumerator<Category> GetEnumerator()
        {
            return _categories.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Categories
    {
        private readonly Document _document;
        private readonly Dictionary<BuiltInCategory, Category> _builtIn;

        internal Categories(Document document)
        {
            _document = document;
            _builtIn = Enum.GetValues(typeof(BuiltInCategory)).Cast<BuiltInCategory>()
                .ToDictionary(c => c, c => new Category(document, c.ToString().Replace("OST_", ""), c));
            NewSubcategory(_builtIn[BuiltInCategory.OST_Lines], "Lines");
        }

        public Category get_Item(BuiltInCategory builtInCategory)
        {
            return _builtIn[builtInCategory];
        }

        public Category NewSubcategory(Category parentCategory, string name)
        {
            var subcategory = new Category(_document, name);
            parentCategory.SubCategories.Add(subcategory);
            return subcategory;
        }
    }

    public class Settings
    {
        internal Settings(Document document)
        {
            Categories = new Categories(document);
        }

        public Categories Categories { get; }
    }

    public class Document
    {
        private int _lastId;

        internal Document()
        {
            Create = new Creation.Document(this);
            // A new document comes with its categories, made as if in a transaction of its own.
            IsModifiable = true;
            Settings = new Settings(this);
            IsModifiable = false;
        }

        public Creation.Document Create { get; }
        public Settings Settings { get; }

        /// <summary>
        /// True while a transaction is open; elements are made and deleted only then.
        /// </summary>
        public bool IsModifiable { get; internal set; }

        internal List<Element> Elements { get; } = new List<Element>();

        /// <summary>
        /// Null for an unknown or invalid id.
        /// </summary>
        public Element GetElement(ElementId id)
        {
            return Elements.FirstOrDefault(e => e.Id.Equals(id));
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            CheckModifiable();
            // Only the elements with the ids given are removed, and the ids given are returned
            // even when no element had them; Revit also deletes the elements that depend on them
            // and returns the ids of everything it deleted.
            Elements.RemoveAll(e => elementIds.Contains(e.Id));
            return elementIds;
        }

        /// <summary>
        /// Every change is applied at once, so nothing is left to bring up to date; as in Revit, it
        /// needs an open transaction.
        /// </summary>
        public void Regenerate()
        {
            CheckModifiable();
        }

        /// <summary>
        /// The stand-in reads no family file: it makes a title block type of that name, with the
        /// revision schedule its sheets carry.
        /// </summary>
        public bool LoadFamilySymbol(string filename, string name, out FamilySymbol symbol)
        {
            symbol = new FamilySymbol(this, name);
            return true;
        }

        internal ElementId Add(Element element)
        {
            CheckModifiable();
            Elements.Add(element);
            return new ElementId(++_lastId);
        }

        private void CheckModifiable()
        {
            if (!IsModifiable)
                throw new InvalidOperationException("The document can be changed only inside a transaction.");
        }
    }

    /// <summary>
    /// Holds the elements as they were when it was made; each filter narrows them.
    /// </summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private List<Element> _elements;

        public FilteredElementCollector(Document document)
        {
            _elements = document.Elements.ToList();
        }

        /// <summary>
        /// The elements that the view or sheet owns.
        /// </summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            // Revit's view collector gives the elements visible in the view, model elements
            // included; this stub gives only the elements whose OwnerViewId is that view.
            _elements = document.Elements.Where(e => e.OwnerViewId.Equals(viewId)).ToList();
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            _elements = elementIds.Select(document.GetElement).Where(e => e != null).ToList();
        }

        public FilteredElementCollector OfClass(Type type)
        {
            _elements = _elements.Where(type.IsInstanceOfType).ToList();
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            _elements = _elements.Where(e => e.Category?.BuiltInCategory == category).ToList();
            return this;
        }

        /// <summary>
        /// This stub returns every element it holds even when no filter was applied; Revit throws
        /// on extracting or iterating elements from a collector that has no filter.
        /// </summary>
        public IList<Element> ToElements()
        {
            return _elements.ToList();
        }

        public ICollection<ElementId> ToElementIds()
        {
            return _elements.Select(e => e.Id).ToList();
        }

        public IEnumerator<Element> GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
