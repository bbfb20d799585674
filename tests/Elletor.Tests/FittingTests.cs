/*
 * Runs the fitting tools on small models built in code. TrimPipes cuts long PVC runs into
 * commercial lengths joined by couplings. AddBushings swaps the elbows upstream of the chosen
 * fixtures for brass-bushed ones. InverterLuvas sets each coupling's flip from the flow through
 * it. The tools report through the console, so Capture redirects Console.Out to read their
 * summaries; lengths are in feet, converted with Meter, and diameters are millimetres divided by
 * 304.8.
 */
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
        /// <summary>
        /// Feet per metre, about 3.281; multiplying metres by it gives Revit's internal lengths.
        /// </summary>
        private const double Meter = 1 / 0.3048;

        /// <summary>
        /// Runs the action with Console.Out redirected to a StringWriter and returns what it wrote;
        /// the finally restores the previous writer even if the action throws.
        /// </summary>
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
            // Reuses the document's first system and pipe type and creates them only once, so
            // every pipe in a model shares one type.
            var system = doc.Elements.OfType<PipingSystemType>().FirstOrDefault() ?? new PipingSystemType(doc, "Água Fria");
            var type = doc.Elements.OfType<PipeType>().FirstOrDefault() ?? new PipeType(doc, "PVC Soldável");
            var pipe = Pipe.Create(doc, system.Id, type.Id, ElementId.InvalidElementId, start, end);
            pipe.AddParameter(BuiltInParameter.RBS_PIPE_MATERIAL_PARAM, "PVC_Marrom");
            return pipe;
        }

        /// <summary>
        /// CURVE_ELEM_LENGTH is in feet; dividing by Meter gives metres.
        /// </summary>
        private static double LengthInMeters(Pipe pipe) => pipe.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble() / Meter;

        [Fact]
        public void TrimCutsALongPvcPipeToItsCommercialLengthWithCouplings()
        {
            var doc = new Document();
            var family = new Family(doc, "AF_Soldavel_Luva") { FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_PipeFitting) };
            var luva = new FamilySymbol(doc, family, "25 mm");
            // This unconnected coupling supplies the description that the summary prints; it has
            // no connector manager, so it is not counted among the inserted couplings below.
            new FamilyInstance(doc, luva).AddParameter("ElleTor: Descrição", "Luva soldável 25 mm");
            PvcPipe(doc, XYZ.Zero, new XYZ(14 * Meter, 0, 0));

            // As the window's "Cortar tubos" calls it, with the lengths it shows (PVC 6 m).
            string summary = Capture(() => TrimPipes.Trim(new TrimPipesDataContext(doc)));

            // Sorting by start X puts the pieces in run order: a 14 m pipe cut at 6 m gives 6, 6
            // and the 2 m remainder.
            var pipes = doc.Elements.OfType<Pipe>().OrderBy(p => ((LocationCurve)p.Location).Curve.GetEndPoint(0).X).ToList();
            Assert.Equal(new[] { 6.0, 6.0, 2.0 }, pipes.Select(p => Math.Round(LengthInMeters(p), 3)));
            var couplings = doc.Elements.OfType<FamilyInstance>().Where(f => f.MEPModel.ConnectorManager != null)
                .OrderBy(f => ((LocationPoint)f.Location).Point.X).ToList();
            Assert.Equal(2, couplings.Count);
            // Coupling i must join exactly pieces i and i+1; ids are sorted because the order of
            // the connectors is not asserted.
            for (int i = 0; i < couplings.Count; i++)
            {
                var joined = couplings[i].MEPModel.ConnectorManager.Connectors.Cast<Connector>()
                    .SelectMany(c => c.AllRefs.Cast<Connector>()).Select(c => c.Owner).ToList();
                Assert.Equal(new Element[] { pipes[i + 1], pipes[i] }.OrderBy(p => p.Id.IntegerValue), joined.OrderBy(p => p.Id.IntegerValue));
            }
            Assert.Contains("Luvas adicionadas com sucesso", summary);
            // The summary counts the couplings by their description.
            Assert.Contains("2 x Luva soldável 25 mm", summary);
        }

        [Fact]
        public void TrimLeavesShortAndCurvedPipesWhole()
        {
            var doc = new Document();
            // At 6.05 m this pipe is just over the 6 m length, yet it stays whole; the arc, whose
            // ends are 20 m apart, is not cut either.
            var shortPipe = PvcPipe(doc, XYZ.Zero, new XYZ(6.05 * Meter, 0, 0));
            var curved = PvcPipe(doc, new XYZ(0, 5, 0), new XYZ(20 * Meter, 5, 0));
            curved.Location = new LocationCurve(Arc.Create(new XYZ(0, 5, 0), new XYZ(20 * Meter, 5, 0), new XYZ(10 * Meter, 5 + 4 * Meter, 0)));

            string summary = Capture(() => TrimPipes.Trim(new TrimPipesDataContext(doc)));

            Assert.Equal(2, doc.Elements.OfType<Pipe>().Count());
            // No fitting instances are created, and the summary reports none added.
            Assert.Empty(doc.Elements.OfType<FamilyInstance>());
            Assert.Equal(6.05, Math.Round(LengthInMeters(shortPipe), 3));
            Assert.Contains("Nenhuma luva adicionada", summary);
        }

        /// <summary>Reservoir → riser → elbow → pipe → point of use, at the height and y given (metres); the pipe at the point of use rises by rise.</summary>
        private static (FamilyInstance elbow, Pipe feed, FamilyInstance point) Branch(PipeModel model, string fixtureFamily, double y, double rise = 0)
        {
            // With y = 0 and no rise, the riser drops from z = 10 m to 1.05 m, the elbow sits at z
            // = 1 m, and the 20 mm feed runs from x = 0.05 m to 1 m at z = 1 m; a rise of 0.5 ends
            // the feed at z = 1.5 m.
            Pipe riser = model.Pipe(PipeModel.M(0, y, 10), PipeModel.M(0, y, 1.05), 25, 0.7);
            Pipe feed = model.Pipe(PipeModel.M(0.05, y, 1), PipeModel.M(1, y, 1 + rise), 20, 0.3);
            model.Reservoir(PipeModel.M(0, y, 10), riser);
            FamilyInstance elbow = model.Fitting("AF_Soldavel_Joelho 90", PipeModel.M(0, y, 1), 1.2, riser, feed);
            elbow.AddParameter("Inverter Sentido", 0);
            FamilyInstance point = model.PointOfUse(fixtureFamily, PipeModel.M(1, y, 1 + rise), feed);
            // DN is stored in feet: 20 mm is 20 / 304.8.
            point.AddParameter("DN", 20 / 304.8);
            return (elbow, feed, point);
        }

        /// <summary>
        /// Creates the brass-bushed elbow type that the bushing assertions compare the elbows
        /// against.
        /// </summary>
        private static FamilySymbol BrassElbow(PipeModel model) =>
            new FamilySymbol(model.Doc, new Family(model.Doc, "AF_Soldavel_Joelho 90 com Bucha de Latao") { FamilyCategory = Category.GetCategory(model.Doc, BuiltInCategory.OST_PipeFitting) }, "Standard");

        /// <summary>The window's rows: one per plumbing fixture type; it passes the checked ones.</summary>
        private static string AddBushingsAsTheWindowDoes(PipeModel model, Action<AddBushingsModel> edit)
        {
            // Rows are built from plumbing fixture types, not instances, so one row stands for
            // every fixture of that type.
            var rows = new FilteredElementCollector(model.Doc).OfCategory(BuiltInCategory.OST_PlumbingFixtures)
                .WhereElementIsElementType().OfType<FamilySymbol>().Select(x => new AddBushingsModel(x)).ToList();
            rows.ForEach(edit);
            var uiDocument = new UIApplication(new Autodesk.Revit.ApplicationServices.Application { ActiveDocument = model.Doc }).ActiveUIDocument;
            // Only checked rows are passed; rows that edit leaves alone count as checked, which
            // the rising-pipe test relies on.
            return Capture(() => AddBushings.Execute(rows.Where(x => x.IsChecked).ToList(), uiDocument));
        }

        [Fact]
        public void BushingsGoOnTheFirstFittingUpstreamOfTheCheckedTypesFixtures()
        {
            var model = new PipeModel();
            var brass = BrassElbow(model);
            var lavatory = Branch(model, "UT_Lavatorio", 0);
            var shower = Branch(model, "UT_Chuveiro", 5);
            var showerType = shower.elbow.TypeId;
            var hadOne = Branch(model, "UT_Pia", 10);
            // The sink's elbow already has the brass type before the tool runs.
            hadOne.elbow.ChangeTypeId(brass.Id);

            string summary = AddBushingsAsTheWindowDoes(model, row =>
            {
                // The lavatory row asks for 25 mm and the shower row is unchecked.
                if (row.Element.FamilyName == "UT_Lavatorio") row.Dn = 25;
                if (row.Element.FamilyName == "UT_Chuveiro") row.IsChecked = false;
            });

            Assert.Equal(brass.Id, lavatory.elbow.TypeId);
            // The chosen DN goes to both the fixture's DN parameter and the feeding pipe's
            // diameter, 25 / 304.8 feet.
            Assert.Equal(25 / 304.8, lavatory.point.LookupParameter("DN").AsDouble(), 6);
            Assert.Equal(25 / 304.8, lavatory.feed.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble(), 6);
            // The unchecked shower keeps its elbow type and its 20 mm sizes.
            Assert.Equal(showerType, shower.elbow.TypeId);
            Assert.Equal(20 / 304.8, shower.point.LookupParameter("DN").AsDouble(), 6);
            Assert.Equal(20 / 304.8, shower.feed.Diameter, 6);
            // The sink's elbow already had its bushing, so only the lavatory's counts.
            Assert.Equal(brass.Id, hadOne.elbow.TypeId);
            Assert.Contains("1 bucha(s) de latão adicionada(s)", summary);
        }

        [Fact]
        public void FixturesFedByARisingPipeGetNoBushing()
        {
            var model = new PipeModel();
            var brass = BrassElbow(model);
            // The first and last branches have a feed rising 0.5 m into the fixture; the middle
            // one is level.
            var risingFirst = Branch(model, "UT_Chuveiro", 0, 0.5);
            var level = Branch(model, "UT_Chuveiro", 5);
            var risingLast = Branch(model, "UT_Chuveiro", 10, 0.5);

            AddBushingsAsTheWindowDoes(model, row => { });

            // Only the level branch's elbow is swapped, so a rising feed skips the fixture
            // wherever it sits in the model.
            Assert.Equal(brass.Id, level.elbow.TypeId);
            Assert.NotEqual(brass.Id, risingFirst.elbow.TypeId);
            Assert.NotEqual(brass.Id, risingLast.elbow.TypeId);
        }

        private static FamilyInstance Fitting(Document doc, string familyName, XYZ at, XYZ basisX)
        {
            // Reuses an existing symbol of the family, so several fittings share one type.
            var symbol = doc.Elements.OfType<FamilySymbol>().FirstOrDefault(x => x.FamilyName == familyName)
                ?? new FamilySymbol(doc, new Family(doc, familyName) { FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_PipeFitting) }, "25 mm");
            var fitting = new FamilyInstance(doc, symbol) { Location = new LocationPoint(at) };
            // BasisX sets which way the fitting faces, while the connectors added below keep the
            // flow along +X whatever the facing.
            fitting.SetTransform(new Transform { Origin = at, BasisX = basisX, BasisY = XYZ.BasisZ.CrossProduct(basisX), BasisZ = XYZ.BasisZ });
            // The flow runs along +X through every fitting.
            fitting.AddConnector(at, -XYZ.BasisX, FlowDirectionType.In);
            fitting.AddConnector(at + new XYZ(0.1, 0, 0), XYZ.BasisX, FlowDirectionType.Out);
            fitting.AddParameter("Inverter Sentido", 0);
            return fitting;
        }

        [Fact]
        public void InverterLuvasSetsEachCouplingsFlipByTheFlowThroughIt()
        {
            var doc = new Document();
            // Only the two couplings are candidates; the elbow carries the same flow but is not a
            // coupling.
            var facingFlow = Fitting(doc, "AF_Soldavel_Luva", XYZ.Zero, XYZ.BasisX);
            var facingBack = Fitting(doc, "AF_Soldavel_Luva", new XYZ(5, 0, 0), -XYZ.BasisX);
            var elbow = Fitting(doc, "AF_Soldavel_Joelho 90", new XYZ(10, 0, 0), XYZ.BasisX);
            var data = new ExternalCommandData(new UIApplication(new Autodesk.Revit.ApplicationServices.Application { ActiveDocument = doc }));
            string message = null;

            string summary = Capture(() => new InverterLuvas().Execute(data, ref message, new ElementSet()));

            // The coupling facing the flow is set to 1, the one facing back to 0, and the elbow's
            // value stays 0, so only one coupling counts as inverted.
            Assert.Equal(1, facingFlow.LookupParameter("Inverter Sentido").AsInteger());
            Assert.Equal(0, facingBack.LookupParameter("Inverter Sentido").AsInteger());
            Assert.Equal(0, elbow.LookupParameter("Inverter Sentido").AsInteger());
            Assert.Contains("1 luva(s) invertida(s)", summary);
        }
    }
}
