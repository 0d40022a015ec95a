using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Xunit;

// The nodes share DocumentManager's document, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Builds models in stand-in documents, as a host does before it runs the nodes.
    /// </summary>
    internal static class Model
    {
        /// <summary>
        /// A new document, made the current one, with a "Walls" line style beside "Lines".
        /// </summary>
        internal static Document NewDocument()
        {
            var app = new Application();
            var doc = app.NewProjectDocument("Default.rte");
            DocumentManager.Instance.CurrentDBDocument = doc;
            DocumentManager.Instance.CurrentUIApplication = new UIApplication(app);
            Build(doc, () => doc.Settings.Categories.NewSubcategory(LineCategory(doc), "Walls"));
            return doc;
        }

        internal static T Build<T>(Document doc, Func<T> build)
        {
            TransactionManager.Instance.EnsureInTransaction(doc);
            var built = build();
            TransactionManager.Instance.TransactionTaskDone();
            return built;
        }

        internal static Category LineCategory(Document doc)
        {
            return doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines);
        }

        internal static int ElementCount(Document doc)
        {
            return new FilteredElementCollector(doc).ToElements().Count;
        }
    }
}
