/*
 * Checks the hydraulic calculation on small networks made with PipeModel. It covers the upstream
 * walk from the points of use and CalculatePressures with its lengths, flows and pressures. It
 * also covers the equivalent lengths and heights from Methods, the piping system variables, the
 * reservoir data of the memorial and the calculation view of the sections. The walk runs first and
 * its paths feed CalculatePressures, which leaves each path reversed so that it runs from the
 * reservoir. Expected pressures are rebuilt here from heights and the unit loss J, and Near
 * compares them to nine decimal places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using elletor.core;
using Xunit;
using static Elletor.Tests.PipeModel;

namespace Elletor.Tests
{
    [Collection("Revit")]
    public class PressureTests
    {
        /// <summary>
        /// Reservoir (10 m) → P1 down to an elbow → P2 → tee → P3 → lavatory (A); tee branch → P4 →
        /// elbow → P5 down to a shower (B). The fittings' connectors sit 5 cm from their centres.
        /// </summary>
        private class Network
        {
            /// <summary>
            /// Each Network gets its own PipeModel, and so its own document.
            /// </summary>
            public readonly PipeModel Model = new PipeModel();
            public readonly Pipe P1, P2, P3, P4, P5;
            public readonly FamilyInstance Reservoir, Elbow1, Tee, Elbow2, Lavatory, Shower;

            public Network()
            {
                // P1 falls from 10 m to 4.05 m, 5.95 m in all; its 0.7 fixture units are the
                // lavatory's 0.3 plus the shower's 0.4.
                P1 = Model.Pipe(M(0, 0, 10), M(0, 0, 4.05), 25, 0.7);
                // Horizontal from x 0.05 to 3.95, so 3.9 m of real length.
                P2 = Model.Pipe(M(0.05, 0, 4), M(3.95, 0, 4), 25, 0.7);
                P3 = Model.Pipe(M(4.05, 0, 4), M(7, 0, 4), 20, 0.3);
                // The tee's branch, 1.9 m along y, carrying only the shower's 0.4.
                P4 = Model.Pipe(M(4, 0.05, 4), M(4, 1.95, 4), 20, 0.4);
                // P5 falls from 3.95 m to 2 m, 1.95 m in all, down to the shower.
                P5 = Model.Pipe(M(4, 2, 3.95), M(4, 2, 2), 20, 0.4);
                Reservoir = Model.Reservoir(M(0, 0, 10), P1);
                Elbow1 = Model.Fitting("Joelho 90", M(0, 0, 4), 1.2, P1, P2);
                // P2 feeds the tee; P3 is listed first as the run and P4 second as the branch.
                Tee = Model.Fitting("Tê", M(4, 0, 4), 0.9, P2, P3, P4);
                // The second equivalent length, which the shower's path charges to the branch.
                Tee.AddParameter("COMPRIMENTO EQUIVALENTE 2", 2.4);
                Elbow2 = Model.Fitting("Joelho 90", M(4, 2, 4), 1.0, P4, P5);
                Lavatory = Model.PointOfUse("UT_Lavatório", M(7, 0, 4), P3);
                Shower = Model.PointOfUse("UT_Chuveiro", M(4, 2, 2), P5);
            }
        }

        /// <summary>Unit loss (m/m) of Methods.PerdaDeCargaUnitariaAFAQ for the flow 0.3·√ΣP (L/s) in the inner diameter (mm).</summary>
        private static double J(double fixtureUnits, double dnMm) =>
            0.000869 * Math.Pow(0.3 * Math.Sqrt(fixtureUnits) / 1000, 1.75) * Math.Pow(dnMm / 1000, -4.75);

        private static void Near(IEnumerable<double> expected, IEnumerable<double> actual)
        {
            Assert.Equal(expected.Count(), actual.Count());
            foreach (var (e, a) in expected.Zip(actual, (e, a) => (e, a)))
                Assert.Equal(e, a, 9);
        }

        [Fact]
        public void PressuresOfEveryPointOfUseFollowTheFormulasFromTheReservoir()
        {
            var net = new Network();
            // The points of use as GetMemorial collects them.
            FilterRule rule = ParameterFilterRuleFactory.CreateBeginsWithRule(new ElementId(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM), "UT_", true);
            List<Element> points = new FilteredElementCollector(net.Model.Doc).OfCategory(BuiltInCategory.OST_PlumbingFixtures)
                .WhereElementIsNotElementType().WherePasses(new ElementParameterFilter(rule)).ToElements().ToList();

            // False walks all the way to the reservoir; true stops at the first fitting, as the
            // walk test below shows.
            ElementsUpstreamResult upstream = HidraulicUtils.GetListElementUpstream(points, false);

            Assert.Null(upstream.ErrorMessage);
            Assert.Equal(new Element[] { net.Lavatory, net.Shower }, upstream.FinalSanitaryUnits);
            // Paths run from the point of use back to the reservoir, without the point itself. A
            // stretch that both points share, such as the tee, P2, Elbow1 and P1, appears in both
            // paths.
            Assert.Equal(new Element[] { net.P3, net.Tee, net.P2, net.Elbow1, net.P1, net.Reservoir }, upstream.ElementsUpstream[0]);
            Assert.Equal(new Element[] { net.P5, net.Elbow2, net.P4, net.Tee, net.P2, net.Elbow1, net.P1, net.Reservoir }, upstream.ElementsUpstream[1]);

            // The third argument false is the full pass, the one in which a reducing valve resets
            // the pressure.
            CalculatePressureResult result = HidraulicUtils.CalculatePressures(upstream.ElementsUpstream, null, false);

            Assert.Null(result.Error);
            // Each path now runs from the reservoir, as the memorial reads it.
            Assert.Equal(net.Reservoir, upstream.ElementsUpstream[0][0]);
            Assert.Equal(new Element[] { net.P1, net.P2, net.P3 }, result.Pipes[0]);
            // One flag for each element of the reversed path (reservoir, P1, Elbow1, P2, Tee, P3),
            // true only on the pipes.
            Assert.Equal(new[] { false, true, false, true, false, true }, result.IsTube[0]);
            Near(new[] { 25.0, 25, 20 }, result.Dn[0]);
            Near(new[] { 0.7, 0.7, 0.3 }, result.FixtureUnits[0]);
            // Flow is 0.3·√ΣP in L/s: about 0.251 for 0.7 units and 0.164 for 0.3.
            Near(new[] { 0.3 * Math.Sqrt(0.7), 0.3 * Math.Sqrt(0.7), 0.3 * Math.Sqrt(0.3) }, result.Flow[0]);
            Near(new[] { 5.95, 3.9, 2.95 }, result.RealLength[0]);
            // Each pipe takes the equivalent length of the fitting at its upstream end: none after
            // the reservoir, the elbow's 1.2 for P2 and the tee's run length of 0.9 for P3.
            Near(new[] { 0, 1.2, 0.9 }, result.EqLength[0]);
            // Total length is real plus equivalent: 3.9 + 1.2 = 5.1 and 2.95 + 0.9 = 3.85.
            Near(new[] { 5.95, 5.1, 3.85 }, result.TotalLength[0]);
            // From the reservoir at 10 m to the lavatory at 4 m, the height difference is given as
            // -6.
            Assert.Equal(-6.0, result.HG[0], 9);
            Assert.Empty(result.EqLengthError);

            // Lavatory: P1 falls 5.95 m to the elbow, which falls 5 cm more; the straight run of the tee counts 0.9 m.
            double a0 = 5.95 + 0.05 - (J(0.7, 25) * 5.95 + J(0.7, 25) * 1.2);
            // The tee's run length is charged at P3's unit loss (20 mm and 0.3 units), not at
            // P2's.
            double a1 = a0 - (J(0.7, 25) * 3.9 + J(0.3, 20) * 0.9);
            double a2 = a1 - J(0.3, 20) * 2.95;
            // The pressure upstream of P1 is 0, at the reservoir; each later upstream value
            // repeats the downstream value before it.
            Near(new[] { 0, a0, a1 }, result.UpstreamPressure[0]);
            Near(new[] { a0, a1, a2 }, result.DownstreamPressure[0]);

            // Shower: the tee's branch counts its second equivalent length, 2.4 m.
            double b1 = a0 - (J(0.7, 25) * 3.9 + J(0.4, 20) * 2.4);
            // P4 is level, but the 5 cm drop into the second elbow is added here, with the elbow's
            // 1.0 m charged at P5's unit loss.
            double b2 = b1 + 0.05 - (J(0.4, 20) * 1.9 + J(0.4, 20) * 1.0);
            // P5 falls 1.95 m to the shower and loses only its own length.
            double b3 = b2 + 1.95 - J(0.4, 20) * 1.95;
            Near(new[] { 0, a0, b1, b2 }, result.UpstreamPressure[1]);
            Near(new[] { a0, b1, b2, b3 }, result.DownstreamPressure[1]);
            Near(new[] { 0, 1.2, 2.4, 1.0 }, result.EqLength[1]);
        }

        [Fact]
        public void EquivalentLengthsStayAlignedWithHeightsAndATeeAtTheEndTakesItsFirstLength()
        {
            var net = new Network();

            // Reversed, the lavatory follows the tee with no pipe between them and has no length of its own.
            var (lEq, dZ, notCounted, _) = Methods.GetLEquivalenteAndDz(new List<Element> { net.Lavatory, net.Tee, net.P2 });
            Assert.Equal(new[] { 0.9 }, lEq);
            Assert.Single(dZ);
            Assert.Equal(new Element[] { net.Lavatory }, notCounted);

            // Reversed, the tee comes last: there is no next element to measure the turn to.
            Assert.Equal(new[] { 0.9 }, Methods.GetLEquivalenteAndDz(new List<Element> { net.Tee, net.P2 }).Item1);
        }

        [Fact]
        public void ReservoirAnnotationGivesTheInletDiameterFromThePerSecondFlow()
        {
            var doc = new Document();
            var family = new Family(doc, "Anotação") { FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_GenericAnnotation) };
            var note = new AnnotationSymbol(doc, new AnnotationSymbolType(doc, family, "Reservatório superior"));
            note.AddParameter("Vazão Nominal (Qn)", 7.2);
            note.AddParameter("Velocidade", 1.0);

            List<string> data = GetMemorialData.GetWaterDistributionData(doc);

            Assert.Equal(Math.Round(7.2 / 3600, 3).ToString(), data[data.Count - 4]);
            Assert.Equal(Math.Round(Math.Sqrt(4 * 7.2 / 3600 / Math.PI), 3).ToString(), data[data.Count - 2]);
        }

        [Fact]
        public void PerPointOnlyTheChosenPointsArePathsAndTheirPressuresStayTheSame()
        {
            var net = new Network();
            // Default arguments and both points: these are the reference pressures that the
            // single-point run must reproduce.
            var all = HidraulicUtils.CalculatePressures(HidraulicUtils.GetListElementUpstream(new List<Element> { net.Lavatory, net.Shower }).ElementsUpstream);

            ElementsUpstreamResult chosen = HidraulicUtils.GetListElementUpstream(new List<Element> { net.Shower }, false);
            CalculatePressureResult result = HidraulicUtils.CalculatePressures(chosen.ElementsUpstream, null, false);

            Assert.Equal(new Element[] { net.Shower }, chosen.FinalSanitaryUnits);
            Assert.Single(result.DownstreamPressure);
            // The shower's values equal those it had as the second path of the full run.
            Near(all.DownstreamPressure[1], result.DownstreamPressure[0]);
        }

        [Fact]
        public void WalkKeepsOpenEndsForTheCallersChecksSkipsUnjoinedInletsAndStopsAtTheFirstFitting()
        {
            var net = new Network();
            // A shower mixer: its cold water inlet is on P5, its hot water inlet is joined to nothing.
            FamilyInstance mixer = net.Model.PointOfUse("UT_Misturador", M(4, 2, 2), net.Model.Pipe(M(8, 0, 4), M(8, 0, 2), 20, 0.4));
            // A second inlet, 0.1 m along x, left unjoined.
            mixer.AddConnector(M(4.1, 2, 2), XYZ.BasisX, FlowDirectionType.In, Domain.DomainPiping, 0.03);
            // The pipe just created, reached through the mixer's first connector.
            Pipe open = (Pipe)mixer.MEPModel.ConnectorManager.Lookup(0).AllRefs.Cast<Connector>().Last().Owner;

            ElementsUpstreamResult result = HidraulicUtils.GetListElementUpstream(new List<Element> { net.Lavatory, mixer }, false);

            // The pipe whose upstream end is open is where the walk stops; GetMemorial and the system
            // verification report it as disconnected. The unjoined inlet gives no path.
            Assert.Null(result.ErrorMessage);
            Assert.Equal(new Element[] { net.Lavatory, mixer }, result.FinalSanitaryUnits);
            // The mixer's path holds only that pipe, and no error is reported.
            Assert.Equal(new Element[] { open }, result.ElementsUpstream[1]);
            Assert.Contains(PipeSystemUtils.GetConnectors(open).Cast<Connector>(), c => !c.IsConnected);

            ElementsUpstreamResult firstFitting = HidraulicUtils.GetListElementUpstream(new List<Element> { net.Shower }, true);
            // With true, the walk stops at the first fitting it meets, Elbow2, right after P5.
            Assert.Equal(new Element[] { net.P5, net.Elbow2 }, firstFitting.ElementsUpstream.Single());
        }

        [Fact]
        public void LoopWithoutSupplyIsTheWalksErrorAndPipesInSequenceAreNotCalculated()
        {
            // X ← P8 ← T1 ← P9 ← T2 ← P10 ← T1: flow that turns in a ring, with no reservoir.
            var model = new PipeModel();
            // p8 runs from T1 to the point of use X.
            Pipe p8 = model.Pipe(M(0.05, 0, 0), M(2, 0, 0), 20, 0.3);
            // p9 is drawn from near T2 towards T1, so it flows into T1.
            Pipe p9 = model.Pipe(M(0, 1.95, 0), M(0, 0.05, 0), 20, 0.3);
            Pipe p10 = model.Pipe(M(0, -0.05, 0), M(0, -1.95, 0), 20, 0.3);
            // T1 is fed by p9 and feeds both p8 and p10, closing the ring through T2.
            FamilyInstance t1 = model.Fitting("Tê", M(0, 0, 0), 0.9, p9, p8, p10);
            // T2 is made with Part directly and has no equivalent length; it is fed by p10 and
            // feeds p9.
            model.Part("Tê", BuiltInCategory.OST_PipeFitting, M(0, 2, 0), (End(p10), FlowDirectionType.In), (Start(p9), FlowDirectionType.Out));
            FamilyInstance x = model.PointOfUse("UT_Lavatório", M(2, 0, 0), p8);

            ElementsUpstreamResult loop = HidraulicUtils.GetListElementUpstream(new List<Element> { x }, false);

            // The ring makes the walk return no paths and an error that names T1 and carries its
            // Id.
            Assert.Null(loop.ElementsUpstream);
            Assert.Equal("Elemento Duplicado ou sem vazão: " + t1.Name, loop.ErrorMessage.Message);
            Assert.Equal(t1.Id, loop.ErrorMessage.Id);

            // Reservoir → P11 → P12 joined straight to it → elbow → P13 → fixture.
            var sequence = new PipeModel();
            Pipe p11 = sequence.Pipe(M(0, 0, 5), M(0, 0, 3), 25, 0.3);
            Pipe p12 = sequence.Pipe(M(0, 0, 3), M(0, 0, 1.05), 25, 0.3);
            // p11 and p12 are joined end to start, with no fitting between them.
            End(p11).ConnectTo(Start(p12));
            Pipe p13 = sequence.Pipe(M(0.05, 0, 1), M(2, 0, 1), 25, 0.3);
            sequence.Reservoir(M(0, 0, 5), p11);
            sequence.Fitting("Joelho 90", M(0, 0, 1), 1.2, p12, p13);
            FamilyInstance y = sequence.PointOfUse("UT_Lavatório", M(2, 0, 1), p13);

            ElementsUpstreamResult paths = HidraulicUtils.GetListElementUpstream(new List<Element> { y }, false);
            CalculatePressureResult result = HidraulicUtils.CalculatePressures(paths.ElementsUpstream, null, false);

            Assert.Equal("Não foi possível efetuar os cálculos pois existem tubos em sequência no seu projeto.", result.Error.Message);
            // The error points at p12, the second pipe of the pair, and no pressures are produced.
            Assert.Equal(p12.Id, result.Error.Id);
            Assert.Empty(result.DownstreamPressure);
        }

        [Fact]
        public void AfterAReducingValveThePressureStartsFromItsOutletUnlessInTheValvePass()
        {
            // Reservoir (20 m) → P1 down to the valve → P2 → fixture.
            var model = new PipeModel();
            // P1 falls 17.95 m, to 5 cm above the valve.
            Pipe p1 = model.Pipe(M(0, 0, 20), M(0, 0, 2.05), 25, 0.3);
            Pipe p2 = model.Pipe(M(0, 0, 1.95), M(0, 0, 1), 25, 0.3);
            model.Reservoir(M(0, 0, 20), p1);
            // A pipe accessory with an equivalent length of 5 m, made through Joint rather than
            // Fitting.
            FamilyInstance valve = model.Joint("VRP", BuiltInCategory.OST_PipeAccessory, M(0, 0, 2), 5, p1, p2);
            // The outlet pressure, in metres of water column, that the full pass restarts from.
            valve.AddParameter("Pressão atual que sai da VRP (mca)", 10.0);
            FamilyInstance point = model.PointOfUse("UT_Chuveiro", M(0, 0, 1), p2);

            // With true, the valve's outlet pressure is not applied and head carries straight
            // through it.
            CalculatePressureResult valvePass = HidraulicUtils.CalculatePressures(HidraulicUtils.GetListElementUpstream(new List<Element> { point }).ElementsUpstream, null, true);
            CalculatePressureResult full = HidraulicUtils.CalculatePressures(HidraulicUtils.GetListElementUpstream(new List<Element> { point }).ElementsUpstream, null, false);

            double j = J(0.3, 25);
            // 17.95 m of P1 plus the 0.1 m across the valve, less P1's length and the valve's 5 m,
            // both at the same unit loss.
            double arriving = 17.95 + 0.1 - (j * 17.95 + j * 5);
            Near(new[] { arriving, arriving + 0.95 - j * 0.95 }, valvePass.DownstreamPressure[0]);
            // In the full pass, P2 starts from the valve's 10 m.
            Near(new[] { 0, 10.0 }, full.UpstreamPressure[0]);
            Near(new[] { arriving, 10.0 + 0.95 - j * 0.95 }, full.DownstreamPressure[0]);
        }

        [Fact]
        public void PipingSystemVariablesRunFromTheReservoirAndNeedTheRoughness()
        {
            var net = new Network();
            // Paths taken straight from the walk start at the point of use, so path[0] is P3.
            List<Element> path = HidraulicUtils.GetListElementUpstream(new List<Element> { net.Lavatory }).ElementsUpstream[0];

            PipingSystemVariablesResult result = HidraulicUtils.GetPipingSystemVariables(new List<List<Element>> { path });

            Assert.Null(result.Error);
            // path still starts with P3 after the call, so the variables are read in reservoir
            // order without reversing this list.
            Assert.Equal(net.P3, path[0]);
            // Negative levels: P1 falls 5.95 m, while P2 and P3 are level.
            Near(new[] { -5.95, 0, 0 }, result.NiveisNeg[0]);
            // Diameters and roughness come back in metres: 25 mm as 0.025 and 0.0015 mm as
            // 0.0000015.
            Near(new[] { 0.025, 0.025, 0.02 }, result.DnM[0]);
            Near(new[] { 5.95, 3.9, 2.95 }, result.LReal[0]);
            Near(new[] { 0.0000015, 0.0000015, 0.0000015 }, result.Rugosidade[0]);

            var noRoughness = new PipeModel();
            Pipe pipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(noRoughness.Doc, new PipingSystemType(noRoughness.Doc, "Recalque").Id,
                new PipeType(noRoughness.Doc, "Aço").Id, ElementId.InvalidElementId, M(0, 0, 0), M(0, 0, 3));
            // A pipe without a roughness parameter gives an error carrying that pipe's Id.
            Assert.Equal(pipe.Id, HidraulicUtils.GetPipingSystemVariables(new List<List<Element>> { new List<Element> { pipe } }).Error.Id);
        }
        [Fact]
        public void SectionsViewColoursEachSectionsPipesFadesTheRestAndNamesTheEnds()
        {
            var net = new Network();
            Document doc = net.Model.Doc;
            // The document is given a 3D view type, a solid fill pattern and a text note type
            // before the view is made.
            var type3D = new ViewFamilyType(doc, ViewFamily.ThreeDimensional, "Vista 3D");
            new FillPatternElement(doc, "Sólido", true);
            new TextNoteType(doc, "Texto 2 mm");
            var app = new Autodesk.Revit.ApplicationServices.Application { ActiveDocument = doc };
            UIDocument uidoc = new UIApplication(app).ActiveUIDocument;
            // The sections of the lavatory, as the memorial window hands them to CreateSectionsViewEvent.
            var sections = new List<Section_Data>
            {
                new Section_Data { Name = "A-B", Elements = new List<Element> { net.P1, net.Elbow1, net.P2 } },
                new Section_Data { Name = "B-C", Elements = new List<Element> { net.Tee, net.P3, net.Lavatory } },
            };

            // The project has no calculation view template yet: it comes from the templates host.
            using (var server = new ServerFixture())
            {
                // The view template is fetched from this host while the server runs.
                elletor.core.Properties.Settings.Default.templatesStorageUrl = server.Server.BaseUrl + "files/";
                // Running above the only version served (2022): the import falls back to it.
                RevitInfo.versionNum = 2023;
                ViewUtils.CreateSectionsView(uidoc, sections);
            }
            // Made again, the view replaces the one before.
            ViewUtils.CreateSectionsView(uidoc, sections);
            System.IO.File.Delete(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ViewUtils).Assembly.Location), "res", "ModeloSemLinha.rvt"));

            // Single here also shows that the second call, made after the server was disposed,
            // reused the template and replaced the view rather than adding another.
            View template = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View>().Single(x => x.IsTemplate && x.Name == "ElleTor - Visualizador de Calculo");
            View3D view = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().Single(x => x.Name == "ElleTor: Vista de cálculo");
            Assert.Equal(template.Id, view.ViewTemplateId);
            // The pipes of the first section, A-B, share one colour; P3, in B-C, gets another.
            Assert.Equal(new Color(34, 37, 77), view.GetElementOverrides(net.P1.Id).ProjectionLineColor);
            Assert.Equal(new Color(34, 37, 77), view.GetElementOverrides(net.P2.Id).ProjectionLineColor);
            Assert.Equal(new Color(30, 92, 168), view.GetElementOverrides(net.P3.Id).ProjectionLineColor);
            // P4 belongs to no section and is hidden, while P3 stays visible.
            Assert.True(net.P4.IsHidden(view));
            Assert.False(net.P3.IsHidden(view));
            var notes = new FilteredElementCollector(doc).OfClass(typeof(TextNote)).Cast<TextNote>().Where(x => x.OwnerViewId == view.Id).ToList();
            // The ends are named from the section names: A-B and B-C give A, B and C, with B
            // written once.
            Assert.Equal(new[] { "A", "B", "C" }, notes.Select(x => x.Text));
            // The first note sits at P1's start, the reservoir point at 10 m.
            Assert.True(notes[0].Coord.IsAlmostEqualTo(M(0, 0, 10)));
        }
    }
}
