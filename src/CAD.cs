/*
 * Extracts curve geometry from a CAD import in a Revit document, grouped by layer (subcategory)
 * name, and returns it as Dynamo geometry, as model curves, or as detail curves with mapped line
 * styles. Both public entry points open a transaction, work out which layers to read, build a
 * layer-to-line-style map, and collect curves per layer from the import's instance geometry. They
 * then convert each curve through curveProcessor and curveConversion. The returned layerKeys line
 * up with the outer list of curves because both come from the same dictionary's Keys and Values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using DynamoServices;
using RevitServices.Persistence;
using RevitServices.Transactions;
using GeometryConversion = Revit.GeometryConversion;

/// <summary>
/// Wraps a layer-to-curves dictionary; the static methods below pass their dictionaries to each
/// other as arguments rather than using an instance.
/// </summary>
public class CAD
{
	private Dictionary<string, List<object>> _crvListDict;

	internal CAD(Dictionary<string,List<object>> crvListDict)
	{
		_crvListDict = crvListDict;
	}

	internal Dictionary<string, List<object>> CurveListDict
	{
		get { return _crvListDict; }
	}

	/// <summary>
	/// Appends the object to the list for its layer, creating a one-element list the first time a
	/// layer is seen. The same dictionary is mutated and returned, so callers that reassign the
	/// result keep the same reference.
	/// </summary>
	internal static Dictionary<string,List<object>> addToDictionary(Dictionary<string,List<object>> crvListDict, string eleGraphicStyleName, GeometryObject e)
	{
		if (crvListDict.ContainsKey(eleGraphicStyleName))
			crvListDict[eleGraphicStyleName].Add(e);
		else
		{
			crvListDict.Add(eleGraphicStyleName, new List<object> { e });
		}
		return crvListDict;
	}

	/// <summary>
	/// Reads the import's sketch plane parameter and creates a sketch plane from that element id.
	/// Any exception, including a null parameter from get_Parameter, makes the method return null.
	/// </summary>
	internal static SketchPlane supportPlaneFromCADImport(Document doc, ImportInstance importDWG)
	{

		BuiltInParameter p = BuiltInParameter.IMPORT_SYMBOL_SKETCH_PLANE;

		try
		{
			ElementId supportPlaneID = importDWG.get_Parameter(p).AsElementId();
			return SketchPlane.Create(doc, supportPlaneID);
		}
		catch
		{
			return null;
		}

	}

	/// <summary>
	/// Model curves take precedence over detail curves; when neither flag is set, the curve is only
	/// converted to Dynamo geometry and the document is not changed. dk is the layer key used to
	/// look up the line style, so a missing key throws, and curveProcessor catches that.
	/// </summary>
	internal static object curveConversion(Document doc, ImportInstance importDWG, object crvObject, Dictionary<string, GraphicsStyle> lineStyleLibrary, View view, Boolean createModelLines, Boolean createDetailLines, Boolean viewSpecific, string dk){

		if (createModelLines)
		{
			try
			{
				SketchPlane supportPlane = supportPlaneFromCADImport(doc, importDWG);

				// For view-specific imports in these plan view types, the view's own sketch plane
				// replaces the import's plane.
				List<ViewType> viewsWithSupportPlanes = new List<ViewType>
				{
					ViewType.AreaPlan,
					ViewType.CeilingPlan,
					ViewType.EngineeringPlan,
					ViewType.FloorPlan
				};

				if (viewSpecific && viewsWithSupportPlanes.Contains(view.ViewType))
				{
					var sketchP = view.SketchPlane;
					supportPlane = SketchPlane.Create(doc, sketchP.GetPlane());
				}

				var crv = (Curve)crvObject;
				// A null supportPlane, or a curve that does not lie on it, makes this throw, and
				// the catch below retries with another plane.
				var lin = doc.Create.NewModelCurve(crv, supportPlane);
				lin.LineStyle = lineStyleLibrary[dk];
				return Revit.Elements.ElementWrapper.ToDSType(lin, false);

			}
			catch
			{
				// Fallback path: Dynamo's ModelCurve.ByCurve supplies a sketch plane for this
				// curve. A new Revit model curve is made on that plane, and then the temporary
				// Dynamo element is disposed.
				var crv = (Curve)crvObject;
				var crv2 = GeometryConversion.RevitToProtoCurve.ToProtoType(crv);
				var modelLine = Revit.Elements.ModelCurve.ByCurve(crv2);
				var modelCurve = (CurveElement)modelLine.InternalElement;
				var lin = doc.Create.NewModelCurve(crv, modelCurve.SketchPlane);

				lin.LineStyle = lineStyleLibrary[dk];

				modelLine.Dispose();
				return Revit.Elements.ElementWrapper.ToDSType(lin, false);

			}
		}
		else if (createDetailLines)
		{
			var crv = (Curve)crvObject;
			// The detail curve is placed in the given view.
			DetailCurve lin = doc.Create.NewDetailCurve(view, crv);
			lin.LineStyle = lineStyleLibrary[ dk];
			return Revit.Elements.ElementWrapper.ToDSType(lin, false);
		}
		else
		{
			var crv = (Curve)crvObject;
			return GeometryConversion.RevitToProtoCurve.ToProtoType(crv);
		}
	}

	/// <summary>
	/// When layerNames is null or empty, the names of all subcategories of the import's category
	/// are returned. Otherwise the caller's list is returned unchanged, with no check that each
	/// name exists.
	/// </summary>
	internal static List<string> processLayersToImport(ImportInstance importDWG, List<string> layerNames)
	{
		// layer name procesing
		if((layerNames == null) || (layerNames.Count ==0))
		{
			var graphicStyles = importDWG.Category.SubCategories;
			var e = graphicStyles.GetEnumerator();
			var lsn = new List<string>();
			while (e.MoveNext())
			{

				var c = e.Current as Category;
				lsn.Add(c.Name);

			}
			return lsn;
		}
		else
		{
			return layerNames;
		}
	}

	/// <summary>
	/// Maps each layer to a projection graphics style from the Lines subcategories. A short style
	/// list is padded with its last entry: for layers [A,B,C] and map ["Dashed"], each layer gets
	/// "Dashed". An empty or null map gives "Lines" for every layer.
	/// </summary>
	internal static Dictionary<string, GraphicsStyle> processLineStyleNames(Document doc, List<string> layersToImport, List<string>lineStyleMap)
	{
		var categories = doc.Settings.Categories;
		var lineCategory = categories.get_Item(BuiltInCategory.OST_Lines);
		var graphicStyles = lineCategory.SubCategories;
		// lingStyle name proc

		Int32 nLayers = layersToImport.Count;
		Int32 nLineStyles = lineStyleMap == null ? 0 : lineStyleMap.Count;
		// if styleMap is empty default to line style
		if ((lineStyleMap == null) || (lineStyleMap.Count == 0))
		{
			lineStyleMap = Enumerable.Repeat("Lines", nLayers).ToList();
		}
		else if (nLineStyles < nLayers)
		{
			Int32 lineStyleRep = nLayers - nLineStyles;
			List<string> lastDefault = Enumerable.Repeat(lineStyleMap[lineStyleMap.Count - 1], lineStyleRep).ToList();
			// AddRange extends the caller's list in place, and entries beyond nLayers are ignored.
			lineStyleMap.AddRange(lastDefault);
		}

		var lineStyleLibrary = new Dictionary<string, GraphicsStyle>();
		for (int i = 0; i<nLayers; i++)
		{
			try
			{
				// An unknown style name falls back to "Lines". A duplicated layer name makes both
				// Add calls throw, so the exception propagates to the caller.
				lineStyleLibrary.Add(layersToImport[i], graphicStyles[lineStyleMap[i]].GetGraphicsStyle(GraphicsStyleType.Projection));
			}
			catch
			{
				lineStyleLibrary.Add(layersToImport[i], graphicStyles[ "Lines" ].GetGraphicsStyle(GraphicsStyleType.Projection));
			}
		}
		return lineStyleLibrary;
	}

	/// <summary>
	/// Each top-level geometry item is cast to GeometryInstance, outside any try. Inside each
	/// instance, an item is kept only if its graphics style's category name is one of the requested
	/// layers.
	/// </summary>
	internal static Dictionary<string, List<object>> extractCurvesFromCADImports(Document doc, ImportInstance importDWG, List<string> layerNames, List<string> lineStyleMap)
	{

		var geometryElement = importDWG.get_Geometry(new Options());
		var en = geometryElement.GetEnumerator();
		var crvListDict = new Dictionary<string, List<object>>();
		var incompatibleGeo =new List<object>();

		while (en.MoveNext())
		{
			var ge = (GeometryInstance)en.Current;
			var gi = ge.GetInstanceGeometry();
			var eno = gi.GetEnumerator();

			while (eno.MoveNext())
			{
				var e = eno.Current;

				try
				{
					var gId = e.GraphicsStyleId;
					// If the style lookup or the name access throws, for example on a null style,
					// control moves to the solid handling in the catch.
					var graphSt = (GraphicsStyle)doc.GetElement(gId);
					

					// filter by layer name
					string eleGraphicStyleName = graphSt.GraphicsStyleCategory.Name;

					if (layerNames.Contains(eleGraphicStyleName))
					{
						crvListDict = addToDictionary(crvListDict, eleGraphicStyleName, e);
						
					}

					

				}
				catch
				{
					try
					{
						// A zero-volume solid is treated as a set of edges. Each edge whose style
						// is on a requested layer is stored as a curve. Anything that fails here
						// is recorded in incompatibleGeo.
						var solid = (Solid)e;
						var volume = solid.Volume;
						if (volume == 0)
						{
							var edgs = solid.Edges;
							var edgesEn = edgs.GetEnumerator();
							while(edgesEn.MoveNext())
							{
								var edg = (Edge)edgesEn.Current;
								
								var gId = edg.GraphicsStyleId;
								var graphSt = (GraphicsStyle)doc.GetElement(gId);
								
								// filter by layer name
								string eleGraphicStyleName = graphSt.GraphicsStyleCategory.Name;

								if (layerNames.Contains(eleGraphicStyleName))
								{
									crvListDict = addToDictionary(crvListDict, eleGraphicStyleName, edg.AsCurve());

								}
							}
						}
					}
					catch
					{ incompatibleGeo.Add(e); }
				}
				

			}
		}
		return crvListDict;
	}

	/// <summary>
	/// Outer index i pairs crvListDict[i] with dictKeys[i], so both lists must come from the same
	/// dictionary. When an item fails, it is caught and skipped, so an inner list can be shorter
	/// than its input.
	/// </summary>
	internal static List<List<object>> curveProcessor(Document doc, ImportInstance importDWG, List<List<object>> crvListDict, Dictionary<string, GraphicsStyle> lineStyleLibrary, List<string> dictKeys, View view, Boolean createModelLines, Boolean detailLines, Boolean viewSpecific)
	{

		var incompatibleGeo = new List<object>();
		var finalCrvs = new List<List<object>>();
		for (var i = 0; i < crvListDict.Count; i++)
		{
			var key = dictKeys[i];
			var innerList = new List<object>();
			for (var j = 0; j < crvListDict[i].Count; j++)

			{
				var ex = (GeometryObject)crvListDict[i][j];
				try
				{
					if (ex.GetType() == typeof(PolyLine))
					{
						var polyCrv = (PolyLine)crvListDict[i][j];
						var polyCrvCoord = polyCrv.GetCoordinates().ToList();
						var crvs = polyCrv.NumberOfCoordinates;
						// A polyline with n coordinates gives n-1 bound lines; for example, 4
						// points give 3 segments, and 0 or 1 points give none. Two equal
						// consecutive points make CreateBound throw, which skips the rest of that
						// polyline.
						for (var k = 0; k < crvs - 1; k++)
						{
							var lin = Line.CreateBound(polyCrvCoord[k], polyCrvCoord[k + 1]);
							innerList.Add(curveConversion(doc, importDWG, lin, lineStyleLibrary, view, createModelLines, detailLines, viewSpecific, key));
						}

					}
					else if (ex.GetType() == typeof(HermiteSpline) & detailLines)
					{
						// just for splines in Detail lines
						// vector and tangencies not supported in TRUE revit import
						var htspline = (HermiteSpline)crvListDict[i][j];
						var pls = htspline.ControlPoints.ToList();
						// Every weight is 1.0, one per control point; for example, 5 control
						// points give five weights.
						var weights = Enumerable.Repeat(1.0, pls.Count).ToList();
						var nurb = NurbSpline.Create(pls, weights);
						innerList.Add(curveConversion(doc, importDWG, nurb, lineStyleLibrary, view, createModelLines, detailLines, viewSpecific, key));
					}
					else
					{
						// Objects that are not curves fail the Curve cast in curveConversion and
						// end up in incompatibleGeo.
						innerList.Add(curveConversion(doc, importDWG, crvListDict[i][j], lineStyleLibrary, view, createModelLines, detailLines, viewSpecific, key));
					}

				}
				catch
				{
					incompatibleGeo.Add(crvListDict[i][j]);
				}
			}
			finalCrvs.Add(innerList);
		}
		return finalCrvs;
	}



	/// <summary>
	/// Imports Curves from CAD IMPORTS
	/// </summary>
	/// <param name="importInstance"> Element (ImportInstance) to be imported.</param>
	/// <param name="layerNames"> List of layers to be imported.</param>
	/// <param name="createModelLines"> Boolean deciding whether a ModelCurve is created or to return the curve as is along the CAD elements. Default state is <c>False</c>which returns the curve as is without creating a ModelCurve </param>
	/// <param name="lineStyleMap"> Optional list (matching lenght one to one with layerNames) containing the name of the desired line style within Revit.</param>
	/// <returns Name="Curves">Dynamo Geometry corresponding to the layer from a CAD Import.</returns>
	/// <returns Name="layerKeys">Original layers from CAD Importd.</returns>
	[RegisterForTrace]
	[MultiReturn(new[] { "Curves", "layerKeys" })]
	public static Dictionary<string, Object> CurvesFromCADLayers(
		 Revit.Elements.Element importInstance,
		 [DefaultArgument("{}")] List<string> layerNames,
		 [DefaultArgument("false")] bool createModelLines,
		 [DefaultArgument("{}")] List<string> lineStyleMap
		)

	{
		// The import's owner view is used as the view. For imports that are not view-specific it
		// may be null, which is harmless because curveConversion reads it only when viewSpecific
		// is true.
		Document doc = DocumentManager.Instance.CurrentDBDocument;
		TransactionManager.Instance.EnsureInTransaction(doc);

		ImportInstance importDWG = (ImportInstance)importInstance.InternalElement;

		var viewSpecific = importDWG.ViewSpecific;
		var view = doc.GetElement(importDWG.OwnerViewId) as View;

		// Model lines can't be made from an import in a drafting view, so this case is rejected
		// before any geometry is read.
		if (viewSpecific & createModelLines)
        {
			if (view.ViewType == ViewType.DraftingView)
				throw new System.ArgumentException("Warning: obtalio.CurvesFromCADLayers operation failed. ImportInstance in Drafting Views can't be converted to Revit Model Lines. Try using obtalio.DetailLinesFromCADLayers.");
		}

		var layersToImport = processLayersToImport(importDWG, layerNames);
		var lineStyleLibrary = processLineStyleNames(doc, layersToImport, lineStyleMap);
		var cv = extractCurvesFromCADImports(doc, importDWG, layersToImport, lineStyleMap);

		var crvListDict = cv.Values.ToList();
		var dictKeys = cv.Keys.ToList();

		// detailLines is passed as false, so the result is either model curves or plain Dynamo
		// geometry.
		var curves = curveProcessor(doc, importDWG, crvListDict, lineStyleLibrary, dictKeys, view, createModelLines, false, viewSpecific);

		TransactionManager.Instance.TransactionTaskDone();

		// Curves[i] holds the converted items for layerKeys[i]. Layers with no matching geometry
		// are left out of both.
		return new Dictionary<string, Object> { { "Curves", curves }, { "layerKeys", dictKeys } };
	
	}

	/// <summary>
	/// Imports Curves as Detail Lines from CAD IMPORTS
	/// </summary>
	/// <param name="importInstance"> Element (ImportInstance) to be imported.</param>
	/// <param name="layerNames"> List of layers to be imported.</param>
	/// <param name="lineStyleMap"> Optional list (matching lenght one to one with layerNames) containing the name of the desired line style within Revit.</param>
	/// <returns Name="Curves">Dynamo Geometry corresponding to the layer from a CAD Import.</returns>
	/// <returns Name="layerKeys">Original layers from CAD Importd.</returns>
	[RegisterForTrace]
	[MultiReturn(new[] { "DetailLines", "layerKeys" })]
	public static Dictionary<string, Object> DetailLinesFromCADLayers(
	 Revit.Elements.Element importInstance,
	Revit.Elements.Views.View view,
	[DefaultArgument("{}")] List<string> layerNames,
	[DefaultArgument("{}")] List<string> lineStyleMap
	)
	{
		// The view type is checked before the transaction opens, so an invalid view throws before
		// the document is touched.
		var rv = (View)view.InternalElement;
		var viewType = rv.ViewType;
		// Creating DetailLines not available for 3d views
		var viewsDetailLines = new List<ViewType>
		{
		   ViewType.AreaPlan,
		   ViewType.CeilingPlan,
		   ViewType.Detail,
		   ViewType.DraftingView,
		   ViewType.Elevation,
		   ViewType.EngineeringPlan,
		   ViewType.FloorPlan,
		   ViewType.Section
		};

		if (!viewsDetailLines.Contains(viewType))
		{
			throw new System.ArgumentException("Warning: obtalio.DetailLinesFromCADLayers operation failed. Invalid view of type " +viewType.ToString() +" input");
		}

		Document doc = DocumentManager.Instance.CurrentDBDocument;
		TransactionManager.Instance.EnsureInTransaction(doc);

		ImportInstance importDWG = (ImportInstance)importInstance.InternalElement;

		var layersToImport = processLayersToImport(importDWG, layerNames);
		var lineStyleLibrary = processLineStyleNames(doc, layersToImport, lineStyleMap);
		var cv = extractCurvesFromCADImports(doc, importDWG, layersToImport, lineStyleMap);

		var crvListDict = cv.Values.ToList();
		var dictKeys = cv.Keys.ToList();

		// Detail curves go into the caller's view rather than the import's owner view.
		// viewSpecific is passed as false because only the model-line path reads it.
		var curves = curveProcessor(doc, importDWG, crvListDict, lineStyleLibrary, dictKeys, rv, false, true, false);
		TransactionManager.Instance.TransactionTaskDone();

		return new Dictionary<string, Object> { { "DetailLines", curves }, { "layerKeys", dictKeys } };
	}



}
