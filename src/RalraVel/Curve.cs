using System;
using System.Collections.Generic;
using System.Linq;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Autodesk.Revit.DB;
using Autodesk.DesignScript.Runtime;
using Revit.GeometryConversion;
using DSG = Autodesk.DesignScript.Geometry;

namespace RalraVel
{
    public class Curve
    {
        private string _deleteReport;
        private List<Revit.Elements.Element> _crvRevitCleaned;
        private List<List<Revit.Elements.Element>> _crvRevitOverlapCleaned;

        internal Curve()
        {
            _deleteReport = "No duplicate Curve elements found";
        }

        internal string Report
        {
            get { return _deleteReport; }
            set { _deleteReport = value; }
        }

        internal List<Revit.Elements.Element> RevitCurvesCleaned
        {
            get { return _crvRevitCleaned; }
            set { _crvRevitCleaned = value; }
        }

        internal List<List<Revit.Elements.Element>> RevitCurvesDuplicated
        {
            get { return _crvRevitOverlapCleaned; }
            set { _crvRevitOverlapCleaned = value; }
        }



        /*
         * FUNCTIONS
         */

        /// <summary>
        /// Convert Dynamo curve type to Dynamo point type.  Using the curve start, middle, and endpoint parameters 
        /// </summary>
        /// <param name="curve">Curve input value for conversion</param>
        internal static List<DSG.Point> getStartEndPoints(DSG.Curve curve)
        {
            // The midpoint at parameter 0.5 is what separates two curves that share both end
            // points, such as an arc and a straight line.
            return new List<DSG.Point>
            {
                curve.StartPoint,
                curve.PointAtParameter(0.5),
                curve.EndPoint
            };
        }

        /// <summary>
        /// Convert type IEnumberable<object> to List<object>
        /// </summary>
        /// <param name="crv">IEnumerable object input</param>
        internal static List<object> convertToList(IEnumerable<object> crv)
        {
            List<object> list = new List<object>();
            foreach (object crvItem in crv)
            {
                list.Add(crvItem);
            }
            return list;
        }

        /// <summary>
        /// Convert variable of type List<object> into List<Revit.Elements.Element>
        /// </summary>
        /// <param name="crv">List<object> containing Revit API CurveElement elements</param>
        internal static List<Revit.Elements.Element> convertToRevitElements(IEnumerable<object> crv)
        {
            List<Revit.Elements.Element> list = new List<Revit.Elements.Element>();
            foreach (object crvItem in crv)
            {
                CurveElement apiItem = crvItem as CurveElement;
                list.Add(Revit.Elements.ElementWrapper.ToDSType(apiItem, true));
            }
            return list;
        }

        /// <summary>
        /// Convert variable of type List<List<object>> into List<List<Revit.Elements.Element>>
        /// </summary>
        /// <param name="crv">List<List<object>> containing Revit API CurveElement elements</param>
        internal static List<List<Revit.Elements.Element>> convertToRevitElements2D(List<object> crv)
        {

            List<List<Revit.Elements.Element>> list = new List<List<Revit.Elements.Element>>();
            for (int i = 0; i < crv.Count; i++)
            {
                List<Revit.Elements.Element> subList = new List<Revit.Elements.Element>();

                // Each entry must itself be a sequence of CurveElements. A non-sequence entry
                // makes subObj null and fails in the foreach.
                IEnumerable<object> subObj = crv[i] as IEnumerable<object>;

                foreach (object subObjItem in subObj)
                {
                    CurveElement subObjItemRevitAPI = subObjItem as CurveElement;
                    subList.Add(Revit.Elements.ElementWrapper.ToDSType(subObjItemRevitAPI, true));
                }

                list.Add(subList);
            }
            return list;

        }

        /// <summary>
        /// Convert Revit API CurveElement type into Dynamo Geometry.Curve type
        /// </summary>
        /// <param name="crv">Object input of type CurveElement</param>
        internal static DSG.Curve convertToDynCurve(object crv, bool isRevitType)
        {
            // The flag must match the real item type. Otherwise the cast gives null and the next
            // member access throws.
            if (isRevitType)
            {
                CurveElement crvInput = crv as CurveElement;
                return crvInput.GeometryCurve.ToProtoType();
            }
            else
            {
                return crv as DSG.Curve;
            }
        }

        /// <summary>
        /// Converts input Dynamo element wrappers into Revit API Curve Element type
        /// </summary>
        /// <param name="crv">Input curves</param>
        internal static List<object> curveTypeConversion(List<object> crv, Document doc)
        {
            // A cast that yields null, such as a Dynamo curve in the input, throws inside this
            // block. The catch then hands back the untouched input with a false flag, so the whole
            // list is treated as Dynamo geometry.
            try
            {
                List<ElementId> iDList = new List<ElementId>();
                for (int i = 0; i < crv.Count; i++)
                {
                    Revit.Elements.Element dsCrvItem = crv[i] as Revit.Elements.Element;
                    iDList.Add(new ElementId(dsCrvItem.Id));
                }
                // OfClass keeps only CurveElements, so element ids of other categories drop out of
                // the result instead of reaching the geometry tests.
                FilteredElementCollector collector = new FilteredElementCollector(doc, iDList).OfClass(typeof(CurveElement));
                List<Autodesk.Revit.DB.Element> crvElementIDList = collector.ToElements().ToList();

                // The result is a two-item list: the curves, then a bool saying whether they are
                // Revit CurveElements. The caller reads the items by position.
                return new List<object>
                {
                    crvElementIDList,
                    true
                };
            }
            catch
            {
                return new List<object>
                {
                    crv,
                    false
                };
            }
        }



        /*
         * TESTING / SEARCH FUNCTIONS
         */

        internal static bool coincidenceStartEndPoints(DSG.Point ptTest, List<DSG.Point> ptCompareStartEnd, int precision)
        {
            double testX = Math.Round(ptTest.X, precision);
            double testY = Math.Round(ptTest.Y, precision);
            double testZ = Math.Round(ptTest.Z, precision);

            List<bool> inputTest = new List<bool>();
            foreach (DSG.Point pt in ptCompareStartEnd)
            {
                inputTest.Add(testX == Math.Round(pt.X, precision) && testY == Math.Round(pt.Y, precision) && testZ == Math.Round(pt.Z, precision));
            }

            if (inputTest.Contains(true))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        internal static bool vecNormalsTest(DSG.Curve crvTest, DSG.Curve crvCompare, int precision, bool testForCoincidence)
        {
            // Without point coincidence this returns false before any normals are sampled. This
            // holds the caller's rule that all three tests must pass.
            if (testForCoincidence)
            {
                /*
                 * When normal vectors are compared, the index order of those normal vectors need 
                 * to be aligned. Since the normal test is ran after the start/end points are
                 * compared for coincidence, we know that the curves begin at the same place.
                 * In the case where we test for coincidence, when we immediately compare normals
                 * we can retain the index order of the parameter check.
                 */
                List<double> indexOrderParam = new List<double> { 0, 1.0 / 2.0, 1.0 };

                DSG.Point ptTest = crvTest.PointAtParameter(0);
                DSG.Point ptCompare = crvCompare.PointAtParameter(0);

                List<double> indexOrderParamRev = new List<double> { 0, 1.0 / 2.0, 1.0 };
                // If the start points differ, the compare curve runs the other way, so its sample
                // parameters are reversed. Sample 0 of one curve then lines up with sample 1 of
                // the other.
                if (!(Math.Round(ptTest.X,precision) == Math.Round(ptCompare.X,precision) &&
                Math.Round(ptTest.Y,precision) == Math.Round(ptCompare.Y,precision) &&
                Math.Round(ptTest.Z,precision) == Math.Round(ptCompare.Z,precision)))
                {
                    /* reverse normal vector compare list if start points do not coincide */
                    indexOrderParamRev.Reverse();
                }

                /* set up empty lists to house list of normal vectors */
                List<DSG.Vector> vecListTest = new List<DSG.Vector>();
                List<DSG.Vector> vecListCompare = new List<DSG.Vector>();

                /* iterate across three points for each curve and extract normals to vector list. retain index order */
                for (int i = 0; i < indexOrderParam.Count; i++)
                {
                    vecListTest.Add(crvTest.NormalAtParameter(indexOrderParam[i]).Normalized());
                    vecListCompare.Add(crvCompare.NormalAtParameter(indexOrderParamRev[i]).Normalized());
                }

                List<bool> testInputs = new List<bool>();
                for (int i = 0; i < vecListTest.Count; i++)
                {
                    double dotResult = vecListTest[i].Dot(vecListCompare[i]);

                    // The absolute value accepts normals pointing in opposite directions as well
                    // as the same direction. With unit vectors, 0.999999 allows an angle of about
                    // 0.08 degrees.
                    if (Math.Abs(dotResult) > 0.999999)
                    {
                        testInputs.Add(true);
                    }
                    else
                    {
                        testInputs.Add(false);
                    }
                }


                return testInputs.All(x => x == true);
            }
            return false;
        }

        /// <summary>
        /// This changes the groups in crvOverlap in place. Afterwards each group holds only the
        /// curves that were not kept, and the kept curve moves into crvCleaned.
        /// </summary>
        internal static List<object> cleanRevitDuplicates(List<object> crvCleaned, List<List<object>> crvOverlap, List<string> retainByLineStyles)
        {
            int totalOverlaps = 0;
            foreach (List<object> crvList in crvOverlap)
            {
                bool isRetain = false;
                // Styles are tried in the order given, so an earlier style outranks a later one.
                // Within a style, the first matching curve in the group wins.
                foreach (string retainStyle in retainByLineStyles)
                {

                    for (int i = 0; i < crvList.Count; i++)
                    {
                        CurveElement crv_i = crvList[i] as CurveElement;

                        string crv_i_name = crv_i.LineStyle.Name;

                        if (crv_i_name == retainStyle)
                        {
                            crvCleaned.Add(crvList[i]);
                            // RemoveAt is safe here only because the loop breaks right after it,
                            // so no index is used once the list has shifted.
                            crvList.RemoveAt(i);

                            // The count covers only the copies left behind. For example, a group
                            // of 3 with one kept curve adds 2.
                            totalOverlaps += crvList.Count;
                            isRetain = true;
                            break;
                        }
                    }
                    if (isRetain)
                    {
                        break;
                    }
                }

                // If no style matches, or the style list is empty, the group's first curve is
                // kept. That curve is the first duplicate found, not the reference.
                if (!isRetain)
                {
                    crvCleaned.Add(crvList[0]);
                    crvList.RemoveAt(0);
                    totalOverlaps += crvList.Count;
                }
            }

            return new List<object>
            {
                crvCleaned,
                crvOverlap,
                totalOverlaps
            };
        }

        /// <summary>
        /// Every group keeps its first curve. The remaining curves are counted as duplicates and
        /// stay in crvOverlap.
        /// </summary>
        internal static List<object> cleanProtoDuplicates(List<object> crvCleaned, List<List<object>> crvOverlap, string deleteReport, bool noOverlaps)
        {
            int totalOverlaps = 0;
            foreach (List<object> crvList in crvOverlap)
            {
                crvCleaned.Add(crvList[0]);
                crvList.RemoveAt(0);
                totalOverlaps += crvList.Count;
            }

            return new List<object>
            {
                crvCleaned,
                crvOverlap,
                totalOverlaps
            };
        }


        /*
         * MAIN CALLER
         */

        /// <summary>
        /// Test a list of curves for start, mid and end point coincidence, coincident normals, and curve length
        /// If all three conditions are met, the curves are considered duplicate; and delete Revit API curve 
        /// objects from the document.
        /// </summary>
        /// <param name="curves"> List of curve elements, either type Revit API CurveElement or Dynamo Geometry.Curve </param>
        /// <param name="deleteRevitCurves"> Boolean switch to delete the Revit API curve elements from the document</param>
        [MultiReturn(new[] { "cleanedCurves", "duplicateCurves", "report" })]
        public static Dictionary<string, object> RemoveDuplicateCurves(List<object> curves, [DefaultArgument("{}")]List<string> retainByLineStyles, bool deleteRevitCurves = false)
        {
            // set up the document environment to create series of references necessary to identify and edit target Revit API curve objects.
            Autodesk.Revit.DB.Document doc = DocumentManager.Instance.CurrentDBDocument;

            // tune precision of test criteria
            int precision = 6;


            /*
             * INPUTS STEP
             * Since the tool is meant to work for both Revit curve elements and Dynamo's curve geometry representation
             * the inputs will need to be checked against their type.
             */

            /* check type of inputs. if inputs are of type CurveElement then convert into Geometry.Curve (retain Revit versions) */
            List<object> curveTypeResult = curveTypeConversion(curves, doc);
            // The first entry is the curve list and the second is the flag telling whether those
            // curves are Revit CurveElements or Dynamo curves.
            List<object> crvList = convertToList(curveTypeResult[0] as IEnumerable<object>);
            Boolean isRevitType = Convert.ToBoolean(curveTypeResult[1]);

            // open a transaction on the document
            TransactionManager.Instance.EnsureInTransaction(doc);


            /*
             * FLAGGING STEP
             * In this portion of the process, we are searching a list of input geometry using our reference element. Collected geometry which
             * satisfy test criteria; coincident start to end points, coincident normal vectors, and overlapping length values are sent back
             * with the original, since flagged duplicates will need to be removed in the next part of the process.
             */

            // output variables containers for clean curves and overlapping curves
            List<object> crvListCleaned = new List<object>();
            List<List<object>> crvOverlap = new List<List<object>>();

            // start checking for overlaps in the model
            while(crvList.Count > 0)
            {
                object crv_i_Input = crvList[0];
                crvList.RemoveAt(0);

                Autodesk.DesignScript.Geometry.Curve crv_i = convertToDynCurve(crv_i_Input, isRevitType);
                List<DSG.Point> ptList_i = getStartEndPoints(crv_i);

                List<object> crvClean_j = new List<object>();
                List<object> crvOverlap_i = new List<object>();
                bool unflagged = true;

                // duplicate check against reference element
                while (crvList.Count>0)
                {
                    object crv_j_Input = crvList[0];
                    crvList.RemoveAt(0);

                    Autodesk.DesignScript.Geometry.Curve crv_j = convertToDynCurve(crv_j_Input, isRevitType);
                    List<DSG.Point> ptList_j = getStartEndPoints(crv_j);

                    // 0th test
                    List<bool> testResultPoints = new List<bool>();
                    // Each of the reference's start, middle and end points must equal some point
                    // of the other curve, in any slot. A copy drawn in the opposite direction
                    // still passes.
                    foreach (DSG.Point pt_i in ptList_i)
                    {
                        testResultPoints.Add(coincidenceStartEndPoints(pt_i, ptList_j, precision));
                    }
                    bool coincidence = testResultPoints.All(x => x == true);

                    // 1st test
                    bool coincidentLength = Math.Round(crv_i.Length,precision) == Math.Round(crv_j.Length,precision);

                    // 2nd test
                    bool vecNormalCoincidence = vecNormalsTest(crv_i, crv_j, precision, coincidence);


                    // if flagged as true, update clean and overlap 
                    if (coincidence && vecNormalCoincidence && coincidentLength)
                    {
                        unflagged = false;
                        crvOverlap_i.Add(crv_j_Input);
                    }
                    else
                    {
                        crvClean_j.Add(crv_j_Input);
                    }
                }


                // Non-matching curves go back in their original relative order. This keeps the
                // choice of later reference curves predictable.
                crvList.AddRange(crvClean_j);

                if (unflagged)
                {
                    crvListCleaned.Add(crv_i_Input);
                }
                else
                {
                    // The reference curve is appended after its matches, so index 0 of every group
                    // is the first duplicate found, not the reference. Every group holds at least
                    // two curves.
                    crvOverlap_i.Add(crv_i_Input);
                    crvOverlap.Add(crvOverlap_i);
                }
            }

            
            /*
             * DELETION STEP
             * Curves that were flagged and retained in the output variables will be used to remove the extraneous duplicates from the 
             * Revit document.
             */

            // object to call class methods and functionss
            Curve us = new Curve();
            

            // This is taken before cleaning because cleaning empties groups but never removes
            // them, so crvOverlap.Count stays the same.
            bool noOverlaps = crvOverlap.Count == 0;

            // if the input contains Revit API curve elements
            if (isRevitType)
            {
                // call a function to retain overlaps by line style name
                List<object> removeDuplicateResult = cleanRevitDuplicates(crvListCleaned, crvOverlap, retainByLineStyles);

                // update tool report
                us.Report = noOverlaps ? us.Report : removeDuplicateResult[2].ToString() + " duplicate Revit curves found";

                // update clean curve list. convert lists of Revit API curve elements to Revit element wrapper for dynamo
                List<Revit.Elements.Element> revit_crvListCleaned = convertToRevitElements(removeDuplicateResult[0] as IEnumerable<object>);
                IEnumerable<object> crvDup = (IEnumerable<object>)removeDuplicateResult[1];
                List<List<Revit.Elements.Element>> revit_crvListDuplicates = convertToRevitElements2D(crvDup.ToList());


                // remove duplicate curves
                if (deleteRevitCurves && !noOverlaps)
                {
                    // create a doc deletion list
                    List<ElementId> deleteElem = new List<ElementId>();
                    for (int i = 0; i < revit_crvListDuplicates.Count; i++)
                    {
                        for (int j = 0; j < revit_crvListDuplicates[i].Count; j++)
                        {
                            deleteElem.Add(new ElementId(revit_crvListDuplicates[i][j].Id));
                        }
                    }

                    // delete duplicate elements in document
                    doc.Delete(deleteElem);

                    // remove the duplicates from the duplicate output
                    revit_crvListDuplicates = new List<List<Revit.Elements.Element>>();

                    // update to the delete curve report
                    us.Report = deleteElem.Count.ToString() + " duplicate Revit Curve elements have been deleted from the document";
                }

               

                TransactionManager.Instance.TransactionTaskDone();


                return new Dictionary<string, object>
                {
                    {"cleanedCurves", revit_crvListCleaned},
                    {"duplicateCurves", revit_crvListDuplicates},
                    {"report", us.Report}
                };
            }

            // if the input contains Dynamo curves
            else
            {
                // Dynamo curves are never deleted. Duplicates are only split out and counted.
                List<object> removeDuplicateResult = cleanProtoDuplicates(crvListCleaned, crvOverlap, us.Report, noOverlaps);


                // update tool report
                us.Report = noOverlaps ? us.Report : removeDuplicateResult[2].ToString() + " duplicate Dynamo curves found";
                
                TransactionManager.Instance.TransactionTaskDone();


                return new Dictionary<string, object>
                {
                    {"cleanedCurves", removeDuplicateResult[0] },
                    {"duplicateCurves", removeDuplicateResult[1] },
                    {"report", us.Report}
                };
            }
        }

    }

}
