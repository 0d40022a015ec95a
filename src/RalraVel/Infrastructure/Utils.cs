/*
 * Unwraps a Dynamo element to its Revit element, and turns a single value or a list into a list.
 */
using System.Collections.Generic;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Revit.Elements;

namespace RalraVel.Infrastructure
{
    [IsVisibleInDynamoLibrary(false)]
    public static class Utils
    {
        public static Autodesk.Revit.DB.Element UnwrapElement(Revit.Elements.Element e) => e.InternalElement;
        
        public static IList<T> WrapToList<T>(object obj)
        {
            // A Sheet[] array passes the cast because arrays implement IList<T>.
            return obj is T ? new List<T> {(T) obj} : (IList<T>) obj;
        }
    }
}
