using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using elletor.core;
using Xunit;

namespace Elletor.Tests
{
    [Collection("Revit")]
    public class FittingTests
    {
        private const double Meter = 1 / 0.3048;

        private static string Capture(Action action)
        {
            var previous = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(previous); }
            return output.ToString();
        }

        private static Pipe PvcPipe(Document doc, XYZ start, XYZ end)
        {
            var system = doc.Elements.OfType<PipingSystemType>().FirstOrDefault() ?? new PipingSystemType(doc, "Água Fria");
            var type = doc.Elements.OfType<PipeType>().FirstOrDefault() ?? new PipeType(doc, "PVC Soldável");
            var pipe = Pipe.Create(doc, system.Id, type.Id, ElementId.InvalidElementId, start, end);
            pipe.AddParameter(BuiltInParameter.RBS_PIPE_MATERIAL_PARAM, "PVC_Marrom");
            return pipe;
        }

        private static double LengthInMeters(Pipe pipe) => pipe.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble() / Meter;

        [Fact]
        public void TrimCutsALongPvcPipeToItsCommercialLengthWithCouplings()
        {
            var doc = new Document();
            var family = new Family(doc, "AF_Soldavel_Luva") { FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_PipeFitting) };
            var luva = new FamilySymbol(doc, family, "25 mm");
            new FamilyInstance(doc, luva).AddParameter("ElleTor: Descrição", "Luva soldável 25 mm");
            PvcPipe(doc, XYZ.Zero, new XYZ(14 * Meter, 0, 0));

            // As the window's "Cortar tubos" calls it, with the lengths it shows (PVC 6 m).
            string summary = Capture(() => TrimPipes.Trim(new TrimPipesDataContext(doc)));

            var pipes = doc.Elements.OfType<Pipe>().OrderBy(p => ((LocationCurve)p.Location).Curve.GetEndPoint(0).X).ToList();
            Assert.Equal(new[] { 6.0, 6.0, 2.0 }, pipes.Select(p => Math.Round(LengthInMeters(p), 3)));
            var couplings = doc.Elements.OfType<FamilyInstance>().Where(f => f.MEPModel.ConnectorManager != null)
                .OrderBy(f => ((LocationPoint)f.Location).Point.X).ToList();
            Assert.Equal(2, couplings.Count);
            for (int i = 0; i < couplings.Count; i++)
            {
                var joined = couplings[i].MEPModel.ConnectorManager.Connectors.Cast<Connector>()
                    .SelectMany(c => c.AllRefs.Cast<Connector>()).Select(c => c.Owner).ToList();
                Assert.Equal(new Element[] { pipes[i + 1], pipes[i] }.OrderBy(p => p.Id.IntegerValue), joined.OrderBy(p => p.Id.IntegerValue));
            }
            Assert.Contains("Luvas adicionadas com sucesso", summary);
            Assert.Contains("2 x Luva soldável 25 mm", summary);
        }

        [Fact]
        public void TrimLeavesShortAndCurvedPipesWhole()
        {
            var doc = new Document();
            var shortPipe = PvcPipe(doc, XYZ.Zero, new XYZ(6.05 * Meter, 0, 0));
            var curved = PvcPipe(doc, new XYZ(0, 5, 0), new XYZ(20 * Meter, 5, 0));
            curved.Location = new LocationCurve(Arc.Create(new XYZ(0, 5, 0), new XYZ(20 * Meter, 5, 0), new XYZ(10 * Meter, 5 + 4 * Meter, 0)));

            string summary = Capture(() => TrimPipes.Trim(new TrimPipesDataContext(doc)));

            Assert.Equal(2, doc.Elements.OfType<Pipe>().Count());
            Assert.Empty(doc.Elements.OfType<FamilyInstance>());
            Assert.Equal(6.05, Math.Round(LengthInMeters(shortPipe), 3));
            Assert.Contains("Nenhuma luva adicionada", summary);
        }
    }
}
