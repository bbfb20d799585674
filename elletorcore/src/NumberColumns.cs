using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using elletor.core.Utils;

namespace elletor.core
{
    /// <summary>
    /// Numbers the risers of the project. Risers of one system type at the same plan position are
    /// one column; the columns of each system type are numbered in plan order, and every riser of
    /// a column gets the system's abbreviation and the column's number in its Mark (AF1, AF2…).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class NumberColumns : IExternalCommand
    {
        /// <summary>
        /// Plan distance, in feet, under which two points are at the same position (about 4 mm).
        /// </summary>
        private const double TOLERANCE = 0.01312;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;

            List<Element> risers = new FilteredElementCollector(doc)
                .OfClass(typeof(Pipe))
                .WhereElementIsNotElementType()
                .Where(IsVertical)
                .ToList();

            if (risers.Count == 0)
            {
                TaskDialog.Show("Aviso", "Nenhuma coluna encontrada no projeto.");
                return Result.Cancelled;
            }

            var systems = risers
                .GroupBy(x => x.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId().IntegerValue)
                .OrderBy(x => x.First().get_Parameter(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_ABBREVIATION_PARAM).AsString());

            var columnsCount = 0;
            using (Transaction t = new Transaction(doc, "Numerar colunas"))
            {
                t.Start();
                foreach (var system in systems)
                {
                    var abbreviation = system.First().get_Parameter(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_ABBREVIATION_PARAM).AsString();

                    var columns = new List<List<Element>>();
                    foreach (Element riser in system)
                    {
                        var column = columns.FirstOrDefault(x => PlanPoint(x[0]).IsAlmostEqualTo(PlanPoint(riser), TOLERANCE));
                        if (column == null)
                            columns.Add(new List<Element> { riser });
                        else
                            column.Add(riser);
                    }

                    // Each column is placed in the plan sort by its first riser, since all its
                    // risers share the plan position.
                    var sorted = MathUtils.SortElementsXY(columns.Select(x => x[0]).ToList());
                    for (var i = 0; i < sorted.Count; i++)
                    {
                        foreach (Element riser in columns.First(x => x[0] == sorted[i]))
                            riser.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).Set(abbreviation + (i + 1));
                    }

                    columnsCount += columns.Count;
                }
                t.Commit();
            }

            TaskDialog.Show("Numerar colunas", $"{columnsCount} colunas numeradas ({risers.Count} tubos).");
            return Result.Succeeded;
        }

        private static bool IsVertical(Element pipe)
        {
            Curve curve = (pipe.Location as LocationCurve)?.Curve;
            if (curve == null) return false;
            XYZ start = curve.GetEndPoint(0);
            XYZ end = curve.GetEndPoint(1);
            return Math.Abs(start.Z - end.Z) > TOLERANCE && PlanPoint(start).IsAlmostEqualTo(PlanPoint(end), TOLERANCE);
        }

        private static XYZ PlanPoint(XYZ point)
        {
            return new XYZ(point.X, point.Y, 0);
        }

        private static XYZ PlanPoint(Element pipe)
        {
            return PlanPoint(((LocationCurve)pipe.Location).Curve.GetEndPoint(0));
        }
    }
}
