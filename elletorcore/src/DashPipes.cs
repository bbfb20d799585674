using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;

namespace elletor.core
{
    public class DashPipes
    {
        /// <summary>
        /// In the active view, draws the pipes wholly above LevelAbove with the line type chosen
        /// for above, and those wholly below LevelBelow with the one chosen for below. Heights are
        /// in metres from the view's level.
        /// </summary>
        public static void Execute(DashPipesDataContext dataContext)
        {
            Document doc = dataContext.Document;
            View view = doc.ActiveView;
            // A view without a level measures from elevation 0.
            double viewElevation = view.GenLevel?.Elevation ?? 0;
            // Metres are converted to internal feet and added to the level. For example, a level
            // at 10 ft with LevelAbove 1 m gives 10 + 3.28 = 13.28 ft.
            double above = viewElevation + UnitUtils.ConvertToInternalUnits(dataContext._LevelAbove, UnitTypes.Meters);
            double below = viewElevation + UnitUtils.ConvertToInternalUnits(dataContext._LevelBelow, UnitTypes.Meters);
            // A null selection becomes "". A name with no match gives null, and that side is then
            // skipped.
            LinePatternElement patternAbove = LinePatternElement.GetLinePatternElementByName(doc, dataContext.SelectedLineTypeAbove ?? "");
            LinePatternElement patternBelow = LinePatternElement.GetLinePatternElementByName(doc, dataContext.SelectedLineTypeBelow ?? "");

            List<Pipe> pipes = new FilteredElementCollector(doc, view.Id)
                .OfClass(typeof(Pipe))
                .WhereElementIsNotElementType()
                .Cast<Pipe>()
                .ToList();

            var count = 0;
            using (Transaction t = new Transaction(doc, "Tracejar tubos"))
            {
                t.Start();
                foreach (Pipe pipe in pipes)
                {
                    // Assumes every pipe in the view is located by a curve.
                    Curve curve = ((LocationCurve)pipe.Location).Curve;
                    double minZ = System.Math.Min(curve.GetEndPoint(0).Z, curve.GetEndPoint(1).Z);
                    double maxZ = System.Math.Max(curve.GetEndPoint(0).Z, curve.GetEndPoint(1).Z);

                    LinePatternElement pattern = null;
                    // A pipe must lie strictly beyond the height along its whole length, so a pipe
                    // crossing it is left alone. The above rule is tried first.
                    if (dataContext.IsAbove && patternAbove != null && minZ > above)
                        pattern = patternAbove;
                    else if (dataContext.IsBelow && patternBelow != null && maxZ < below)
                        pattern = patternBelow;
                    // Pipes that match neither rule keep their overrides and are not counted.
                    if (pattern == null) continue;

                    // Starts from the pipe's current overrides, so only the projection line
                    // pattern changes.
                    OverrideGraphicSettings settings = view.GetElementOverrides(pipe.Id);
                    view.SetElementOverrides(pipe.Id, settings.SetProjectionLinePatternId(pattern.Id));
                    count++;
                }
                t.Commit();
            }

            TaskDialog.Show("Tracejar tubos", $"{count} tubos tracejados na vista atual.");
        }
    }
}
