/*
 * Collects the family instances whose family name starts with "CX_", where letter case counts and
 * instances without a type are left out. It sorts them with MathUtils.SortElementsXY, then in one
 * transaction writes marks 1 to n in that order, plus the elevation where possible. The type
 * counts come from the unsorted list.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using elletor.core.Utils;

namespace elletor.core
{
    /// <summary>
    /// Inspection boxes and wells: the instances of the "CX_" families are numbered in plan order
    /// into their Mark, get their elevation in metres in the family's level parameter when it has
    /// one, and are counted by type.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class NumberStackedBoxes : IExternalCommand
    {
        private const string LEVEL_PARAMETER_NAME = "ElleTor: Cota";

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;

            List<Element> boxes = new FilteredElementCollector(doc)
                .OfClass(typeof(FamilyInstance))
                .WhereElementIsNotElementType()
                .Where(x => ((FamilyInstance)x).Symbol?.FamilyName.StartsWith("CX_") ?? false)
                .ToList();

            // With nothing found no transaction is opened and the command returns Cancelled.
            if (boxes.Count == 0)
            {
                TaskDialog.Show("Aviso", "Nenhuma caixa ou poço (famílias 'CX_') encontrado no projeto.");
                return Result.Cancelled;
            }

            var sorted = MathUtils.SortElementsXY(boxes);
            using (Transaction t = new Transaction(doc, "Numerar caixas e poços"))
            {
                t.Start();
                for (var i = 0; i < sorted.Count; i++)
                {
                    // Numbering restarts at 1 on every run and overwrites earlier marks; the mark
                    // is the bare number.
                    sorted[i].get_Parameter(BuiltInParameter.ALL_MODEL_MARK).Set((i + 1).ToString());

                    // Elements without a location point still get a mark but no elevation, and a
                    // family lacking the level parameter is skipped by the ?. call.
                    XYZ point = (sorted[i].Location as LocationPoint)?.Point;
                    // Z is in Revit's internal feet; e.g. 4.92 ft is written as about 1.5.
                    if (point != null)
                        sorted[i].LookupParameter(LEVEL_PARAMETER_NAME)?.Set(UnitUtils.ConvertFromInternalUnits(point.Z, UnitTypes.Meters));
                }
                t.Commit();
            }

            // Each group is "family: type", ordered by that text, giving lines such as "CX_A: T1 -
            // 3".
            var quantities = boxes
                .GroupBy(x => ((FamilyInstance)x).Symbol.FamilyName + ": " + ((FamilyInstance)x).Symbol.Name)
                .OrderBy(x => x.Key)
                .Select(x => $"{x.Key} - {x.Count()}");
            TaskDialog.Show("Caixas e poços", $"{boxes.Count} caixas e poços numerados.\n\n" + string.Join("\n", quantities));
            return Result.Succeeded;
        }
    }
}
