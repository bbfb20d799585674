/*
 * Splits every straight pipe in the model that is longer than its material's length limit into
 * pieces joined by union fittings, then reports how many fittings of each description were added.
 * Trim reads each pipe's length and material, chooses a limit in metres from the data context and
 * calls CutPipe. CutPipe breaks the pipe and recurses on both pieces until none exceeds the limit
 * plus a 0.07 m tolerance. It gathers the new pipes and fittings in a CutPipeResult. All cuts
 * share one transaction, and an exception rolls back every cut and skips the report.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace elletor.core
{
    [Transaction(TransactionMode.Manual)]
    public class TrimPipes
    {
        public static readonly double DEFAULT_CUT_DISTANCE_IN_METERS = 6;
        public static readonly Dictionary<string, double> MAX_LENGTH_BY_MATERIAL = new Dictionary<string, double>
        {
            { "PVC", 6.0 },
            { "Cobre", 5.0 },
            { "CPVC", 3.0 },
            {"PPR", 3.0 }
        };
        /// <summary>
        /// Every pipe in the document is examined, not just a selection.
        /// </summary>
        public static void Trim(TrimPipesDataContext dataContext)
        {
            var document = dataContext.Document;
            var allPipes = new FilteredElementCollector(document)
                .OfCategory(BuiltInCategory.OST_PipeCurves)
                .WhereElementIsNotElementType()
                .ToElements()
                .ToList();

            var results = new List<CutPipeResult>();
            using (Transaction transaction = new Transaction(document, "Cut pipes"))
            {

                try
                {
                    foreach (var p in allPipes)
                    {
                    
                        if (p is Autodesk.Revit.DB.Plumbing.Pipe pipe)
                        {
                            // Obter comprimento atual do pipe
                            double currentLength = pipe.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble();
                            // Converted to metres so it can be compared with the data-context
                            // limits, which are in metres.
                            double currentLengthInMeters = UnitUtils.ConvertFromInternalUnits(currentLength, UnitTypes.Meters);

                            // Obter material do tubo e comprimento máximo
                            string materialStr = pipe.get_Parameter(BuiltInParameter.RBS_PIPE_MATERIAL_PARAM).AsValueString();
                            // The material prefix is taken up to the first underscore or space,
                            // for example "PVC_Soldavel" gives "PVC" and "Cobre classe E" gives
                            // "Cobre". The match is case-sensitive, and any other prefix falls to
                            // DefaultTrimDistanceD.
                            string materialName = materialStr.Split("_ ".ToArray()).First();

                            double maxAllowedLength = DEFAULT_CUT_DISTANCE_IN_METERS;

                            switch (materialName)
                            {
                                case ("PVC"):
                                    maxAllowedLength = dataContext.PVC_TrimDistanceD;
                                    break;
                                case ("Cobre"):
                                    maxAllowedLength = dataContext.Copper_TrimDistanceD;
                                    break;
                                case ("CPVC"):
                                    maxAllowedLength = dataContext.CPVC_TrimDistanceD;
                                    break;
                                case ("PPR"):
                                    maxAllowedLength = dataContext.PPR_TrimDistanceD;
                                    break;
                                default:
                                    maxAllowedLength = dataContext.DefaultTrimDistanceD;
                                    break;
                            }

                            //Verificar se o tubo precisa ser cortado
                            if (currentLengthInMeters < maxAllowedLength + GetToleranceDistance(pipe))
                            {
                                continue;
                            }

                            // The transaction is started lazily, so a model with nothing to cut
                            // makes no transaction.
                            if(!transaction.HasStarted()) transaction.Start();

                                // CutPipe returns null for curved pipes, and those are left out of
                                // the results.
                                CutPipeResult partition = CutPipe(pipe, maxAllowedLength, document);
                                if (partition != null) results.Add(partition);
                        }
                    }

                    if(transaction.HasStarted()) transaction.Commit();
                }
                catch (Exception ex)
                {
                    if(transaction.HasStarted()) transaction.RollBack();
                    return;
                }
            }

            // Fittings deleted later in the run (IsValidObject false) yield a null description and
            // fall under "Luva desconhecida", together with fittings that lack the description
            // parameter.
            var newFittings = results.SelectMany(result => result.NewFittings).ToList();
            var newFittingsDescriptions = newFittings.Select(fitting =>
            {
                return fitting.IsValidObject ? fitting?.LookupParameter("ElleTor: Descrição")?.AsString() : null;
            }).Distinct().ToList();
            Dictionary<string, int> newFittingsSummary = new Dictionary<string, int>();
            foreach (string fittingDescription in newFittingsDescriptions)
            {
                int count = newFittings.Count(instance =>
                {
                    return instance.IsValidObject ? fittingDescription == instance?.LookupParameter("ElleTor: Descrição")?.AsString() : fittingDescription == null;
                });
                newFittingsSummary[fittingDescription ?? "Luva desconhecida"] = count;
            }

            // results counts the pipes cut at the top level, while the listed numbers count the
            // fittings.
            string message = results.Count == 0 ? "Nenhuma luva adicionada\n\nNenhum tubo do projeto apresenta tamanho maior que o comercial" : "Luvas adicionadas com sucesso\n\nForam adicionadas:\n" + string.Join("\n", newFittingsSummary.Keys.Select(fit => $"{newFittingsSummary[fit]} x {fit}").ToList());

            Autodesk.Revit.UI.TaskDialog.Show("Cortar tubos", message);
            UseInfo.AddToolUseInfo(ToolsCode.CortarTubos.ToString());

        }

        



        /// <summary>
        /// cutLength is in metres. Example with a 14 m pipe and a 6 m limit: the break at 6 m gives
        /// pieces of 6 m and 8 m. The 8 m piece is longer than 6.07 m and is cut into 6 m and 2 m.
        /// The result holds two new pipes and two unions.
        /// </summary>
        public static CutPipeResult CutPipe(Autodesk.Revit.DB.Plumbing.Pipe pipe, double cutLength, Document document)
        {
            double cutLengthFeet = UnitUtils.ConvertToInternalUnits(cutLength, UnitTypes.Meters); // Convert meters to feet
            Line line = (pipe.Location as LocationCurve).Curve as Line;

            // We can't partition a curved pipe with this method at the moment
            if (line == null)
                return null;

            // The break point is measured from endpoint 0; the new element takes that end of the pipe
            // and the original keeps the rest.
            XYZ endPoint1 = line.GetEndPoint(0);
            XYZ endPoint2 = line.GetEndPoint(1);

            // This is the unit vector from endpoint 0 toward endpoint 1, so the break point lies
            // exactly cutLengthFeet along the pipe.
            XYZ direction = new XYZ(
                endPoint2.X - endPoint1.X,
                endPoint2.Y - endPoint1.Y,
                endPoint2.Z - endPoint1.Z).Normalize();

            // Calculate the point to break the pipe
            XYZ breakPoint = new XYZ(endPoint1.X + direction.X * cutLengthFeet,
                                     endPoint1.Y + direction.Y * cutLengthFeet,
                                     endPoint1.Z + direction.Z * cutLengthFeet);

            // Break the pipe
            var newPipeId = PlumbingUtils.BreakCurve(document, pipe.Id, breakPoint);
            Autodesk.Revit.DB.Plumbing.Pipe newPipe = document.GetElement(newPipeId) as Autodesk.Revit.DB.Plumbing.Pipe;

            // Create a fitting between the pipes
            List<Autodesk.Revit.DB.Connector> connectorList = PipeSystemUtils.ClosestConnectors(pipe, newPipe);
            var newFitting = document.Create.NewUnionFitting(connectorList[0], connectorList[1]);

            // Return information about the new items:
            CutPipeResult result = new CutPipeResult(newPipe, pipe, newFitting);

            // The original pipe's length is read again after the break, because BreakCurve
            // shortened it.
            double comprimentoOriginal = UnitUtils.ConvertFromInternalUnits(pipe.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble(), UnitTypes.Meters);

            double offset = GetToleranceDistance(pipe);

            if (comprimentoOriginal > cutLength + offset)
            {
                // The recursive results are merged so that the caller gets every pipe and fitting
                // produced from this pipe.
                CutPipeResult originalPipePartition = CutPipe(pipe, cutLength, document);
                result.NewPipes.AddRange(originalPipePartition.NewPipes);
                result.NewFittings.AddRange(originalPipePartition.NewFittings);
            }

            // The new piece is measured as well, since it can be the one that holds the long rest.
            double comprimentoNovo = UnitUtils.ConvertFromInternalUnits(newPipe.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble(), UnitTypes.Meters);

            if (comprimentoNovo > cutLength + offset)
            {
                CutPipeResult newPipePartition = CutPipe(newPipe, cutLength, document);
                result.NewPipes.AddRange(newPipePartition.NewPipes);
                result.NewFittings.AddRange(newPipePartition.NewFittings);
            }

            return result;
        }

        /// <summary>
        /// The same fixed tolerance of 0.07 m applies to every pipe; it is compared with lengths in
        /// metres.
        /// </summary>
        private static double GetToleranceDistance(Autodesk.Revit.DB.Plumbing.Pipe pipe)
        {
            return 0.07;
        }
    }

    /// <summary>
    /// NewPipes and NewFittings start with the pieces made by one break and grow as recursive cuts
    /// are merged in. OriginalPipe is the pipe passed to that level of CutPipe.
    /// </summary>
    public class CutPipeResult
    {
        public List<Autodesk.Revit.DB.Plumbing.Pipe> NewPipes { get; set; } = new List<Autodesk.Revit.DB.Plumbing.Pipe>();
        public List<FamilyInstance> NewFittings { get; set; } = new List<FamilyInstance>();

        public CutPipeResult(Autodesk.Revit.DB.Plumbing.Pipe newPipe, Autodesk.Revit.DB.Plumbing.Pipe originalPipe, FamilyInstance newFitting)
        {
            OriginalPipe = originalPipe;
            NewPipes.Add(newPipe);
            NewFittings.Add(newFitting);
        }

        public Autodesk.Revit.DB.Plumbing.Pipe OriginalPipe { get; set; }
    }
}
