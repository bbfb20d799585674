/*
 * Checks pump and pressurizer selection from start to finish. A pump catalogue fetched from the
 * served API is split into drinking-water, hydrant and pool lists. A small pipe network built with
 * PipeModel gives the system's geometric height, diameters and lengths. Each list's filter method
 * then ranks the pumps whose work point meets the system, and the tests check the JSON those
 * methods post to the search-results route. Tests that fetch or post create a ServerFixture first,
 * before ServedPumps runs. The last two tests call the work-point solver directly on hand-made
 * curve coefficients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using elletor.core;
using static Elletor.Tests.PipeModel;
using elletor.core.Properties;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elletor.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one after another, so these tests never overlap with
    /// other "Revit" tests that use the same queued dialog results and picks.
    /// </summary>
    [Collection("Revit")]
    public class PumpTests
    {
        /// <summary>
        /// The served catalogue put into the pump lists as PumpItemList.Populate does (LoadPumps names
        /// WPF's MessageBox and can't run under Mono).
        /// </summary>
        private static async Task<PumpItemList> ServedPumps()
        {
            // Application is matched by substring, so a pump whose application names more than one
            // use lands in more than one list.
            var list = new PumpItemList();
            var pumps = await Api.Fetch<List<PumpData>>("pumps");
            list.Source = pumps.Where(p => p.Application.Contains("Água potável")).Select(p => new PumpItem { Pump = p }).ToList();
            list.SourceHydrants = pumps.Where(p => p.Application.Contains("Incêndio")).Select(p => new PumpItem { Pump = p }).ToList();
            list.SourcePisc = pumps.Where(p => p.Application.Contains("Piscina")).Select(p => new PumpItem { Pump = p }).ToList();
            // Only drinking-water and pool pumps add type entries; hydrant pumps get no type list.
            foreach (var pump in pumps)
            {
                // The type is the last comma-separated piece, with no trimming: for "X, Piscina"
                // it is " Piscina" with a leading space, which is why the pool post expects that
                // text.
                string type = pump.PumpType.Split(',').Last();
                // A type is skipped when any listed type already contains it as a substring, not
                // only when the two are equal.
                if (pump.Application.Contains("Água potável") && !list.PumpTypes.Any(x => x.Type.Contains(type))) list.PumpTypes.Add(new PumpType { Type = type });
                if (pump.Application.Contains("Piscina") && !list.PumpTypesPisc.Any(x => x.Type.Contains(type))) list.PumpTypesPisc.Add(new PumpType { Type = type });
            }
            // "Todas" is appended after the loop, so it comes last, and only the drinking-water
            // list gets it.
            list.PumpTypes.Add(new PumpType { Type = "Todas" });
            return list;
        }

        /// <summary>
        /// Lower reservoir → P1 (50 mm) up 11.95 m → elbow (3 m equivalent) → P2 (40 mm, 6.95 m) →
        /// upper tank at 12 m, the end the user picks.
        /// </summary>
        private static (UIDocument uidoc, FamilyInstance tank, Pipe p1) PumpedNetwork()
        {
            // The reservoir sits at z 0 and the tank at z 12, which gives the 12 m geometric
            // height. The elbow's 3 m is added to P2's 6.95 m run, giving the 9.95 m total the
            // first test expects.
            var model = new PipeModel();
            var p1 = model.Pipe(M(0, 0, 0), M(0, 0, 11.95), 50, 0);
            var p2 = model.Pipe(M(0.05, 0, 12), M(7, 0, 12), 40, 0);
            model.Reservoir(M(0, 0, 0), p1);
            model.Fitting("Joelho 90", M(0, 0, 12), 3, p1, p2);
            var tank = model.PointOfUse("Caixa d'água superior", M(7, 0, 12), p2);
            return (new UIDocument(model.Doc), tank, p1);
        }

        /// <summary>The picked end's system with the user's entries: 20 °C, NPSH 5 and the flow.</summary>
        private static PumpSystemInfo EnteredSystem(string flow)
        {
            // GetSystemInfo walks from the picked tank back to the reservoir. The user's fields
            // are filled afterwards as strings, the way the form supplies them.
            var (uidoc, tank, _) = PumpedNetwork();
            var system = GetPumpSystemInfoEvent.GetSystemInfo(tank, uidoc);
            system.Temperature = "20";
            system.NPSH = "5";
            system.FlowRate = flow;
            return system;
        }

        [Fact]
        public async Task DrinkingWaterPumpsPastTheDesignFlowAreRankedByPowerAndPosted()
        {
            // The fixture must exist before ServedPumps, because both the catalogue fetch and the
            // later post go to it.
            using var fx = new ServerFixture();
            var list = await ServedPumps();
            // Checking "Todas" lets every drinking-water type through the type filter.
            list.PumpTypes.Single(t => t.Type == "Todas").isChecked = true;
            var system = EnteredSystem("8");

            // The post payload is built from the system before filtering, and FilterItems both
            // fills the lists and sends the post.
            list.FilterItems(GetPumpSystemInfoEvent.GetSystemInfoToPost(system), system);

            // HG is the tank height of 12 m minus the reservoir height of 0 m.
            Assert.Equal(12, system.HG, 9);
            // Diameters are given to PipeModel in millimetres (50 and 40) and come back in metres.
            Assert.Equal(new[] { 0.05, 0.04 }, system.DnI.Select(d => Math.Round(d, 9)));
            // The second length is P2's 6.95 m plus the elbow's 3 m equivalent length.
            Assert.Equal(new[] { 11.95, 9.95 }, system.LTotal.Select(l => Math.Round(l, 9)));
            // Loss 1.090 m at 8 m³/h, velocity head 0.16 m: HM = 1.090 + 12 + 0.16.
            Assert.Equal(13.25, system.HM_Rounded);
            // BC-15 meets the system at 7.74 m³/h (below 8); SB-10 is still above it at its maximum
            // flow; BC-30 (1.13 CV) comes before BC-91 (1.88 CV).
            Assert.Equal(new[] { 6, 1 }, list.FilteredItemsLimited.Select(x => x.Pump.ID));
            // The first ranked pump's work point lies beyond the 8 m³/h design flow: 15.50 m³/h at
            // 15.58 m.
            Assert.Equal(15.502, list.FilteredItems[0].Q, 3);
            Assert.Equal(15.581, list.FilteredItems[0].Hm, 3);
            Assert.Equal(1.13, list.FilteredItems[0].powerRound);
            Assert.Equal(18.388, list.FilteredItems[1].Q, 3);
            // The NPSH entered on the system (5) is copied onto every ranked item.
            Assert.All(list.FilteredItems, x => Assert.Equal(5, x.NPSHInput));
            // WaitForPost returns the body recorded for the route; the test parses it as JSON.
            var post = JObject.Parse(fx.WaitForPost("pumps/searchresults").Body);
            Assert.Equal("Água potável", (string)post["pumpApplication"]);
            Assert.Equal("Todas", (string)post["pumpType"]);
            Assert.Equal(8, (double)post["flow"]);
            Assert.Equal(system.HM, (double)post["headHeight"], 9);
            Assert.Equal(12, (double)post["geometricHeight"]);
            Assert.Equal(new[] { 6, 1 }, post["items"].Select(i => (int)i["pumpId"]));
            // resultsRank starts at 1 and follows the order of FilteredItemsLimited.
            Assert.Equal(new[] { 1, 2 }, post["items"].Select(i => (int)i["resultsRank"]));
        }

        [Fact]
        public async Task PoolPumpsIgnoreTheGeometricHeightAndKeepTheFirstPoolType()
        {
            using var fx = new ServerFixture();
            var list = await ServedPumps();
            // No type is checked here; the pool filter chooses by type itself.
            var system = EnteredSystem("8");

            // The same 12 m system is passed in, but the pool filter works it out with a geometric
            // height of 0.
            list.FilterItemsPisc(GetPumpSystemInfoEvent.GetSystemInfoToPost(system), system);

            // With Hg 0 PF-25 works at 21.67 m³/h; FL-22, a "Filtragem" pump, passes the flow but
            // not the first type.
            Assert.Equal(2, list.FilteredItemsPisc.Count);
            // FilteredItemsPisc keeps both pumps that reach the flow, while the limited list keeps
            // only those of the first pool type.
            var pump = Assert.Single(list.FilteredItemsLimitedPisc);
            Assert.Equal(3, pump.Pump.ID);
            Assert.Equal(21.671, pump.Q, 3);
            var post = JObject.Parse(fx.WaitForPost("pumps/searchresults").Body);
            Assert.Equal("Piscina", (string)post["pumpApplication"]);
            // The leading space comes from the split on ',' in ServedPumps.
            Assert.Equal(" Piscina", (string)post["pumpType"]);
            Assert.Equal(new[] { 3 }, post["items"].Select(i => (int)i["pumpId"]));
        }

        [Fact]
        public void AnOpenEndStopsTheSystemAndShowsItsPipe()
        {
            var (uidoc, tank, p1) = PumpedNetwork();
            // Cutting P1's start connector from the reservoir leaves the network with an open end.
            var start = Start(p1);
            start.DisconnectFrom(start.AllRefs.Cast<Connector>().Single());
            // The queued answer closes the dialog that GetSystemInfo shows for the open end.
            TaskDialog.QueueResult(TaskDialogResult.CommandLink1);

            // GetSystemInfo gives null instead of a partial system, and the last elements it shows
            // are just the open pipe.
            Assert.Null(GetPumpSystemInfoEvent.GetSystemInfo(tank, uidoc));
            Assert.Equal(new[] { p1.Id }, uidoc.ShownElements.Last());
        }

        [Fact]
        public async Task HydrantPumpsDeliveringTheTotalMinimumFlowAreRankedByPowerAndPosted()
        {
            using var fx = new ServerFixture();
            var list = await ServedPumps();
            // Each hydrant has two 65 mm runs; the second hydrant gets no minimum pressure or flow
            // of its own, and its flow comes from VazaoMinH2.
            var hydrants = new HydrantSystemInfo
            {
                FirstHydrant = new HydrantInfo { Name = "Hidrante H1", DnI = new List<double> { 65, 65 }, E = new List<double> { 0.00005, 0.00005 }, LTotal = new List<double> { 25, 10 }, PressaoMinH = 10, HG = 8, VazaoMin = 250 },
                SecondHydrant = new HydrantInfo { Name = "Hidrante H2", DnI = new List<double> { 65, 65 }, E = new List<double> { 0.00005, 0.00005 }, LTotal = new List<double> { 30, 12 }, HG = 6 },
                VazaoMinH2 = 280,
                VazaoMinTotal = 530,
                HM = 45,
                XH1H2 = 0.01,
            };

            // No post-payload argument is passed; the hydrant filter builds and sends its post
            // itself.
            list.FilterItemsHydrant(hydrants);

            // 530 L/min is 31.8 m³/h: HI-30 stops at 31.29; HI-60 and SB-10 are above the system at
            // their maximum flows except HI-60, which meets it at 50.35 (14.76 CV) after HI-45 (7.78 CV).
            Assert.Equal(new[] { 8, 2 }, list.FilteredItemsLimitedHydrants.Select(x => x.Pump.ID));
            var first = list.FilteredItemsHydrant[0];
            Assert.Equal(43.134, first.Q, 3);
            Assert.Equal(33.394, first.Hm, 3);
            Assert.Equal(7.78, first.powerRound);
            Assert.Equal(50.354, list.FilteredItemsHydrant[1].Q, 3);
            // The XH1H2 value is carried onto every ranked item.
            Assert.All(list.FilteredItemsHydrant, x => Assert.Equal(0.01, x.HydrantXH1H2));
            // The graph data holds a single intersection point, and it equals the item's work
            // point.
            var point = Assert.Single(first.hydrantGraphInfo.intersectionPoint);
            Assert.Equal((first.Q, first.Hm), (point.X, point.Y));
            var post = JObject.Parse(fx.WaitForPost("pumps/searchresults").Body);
            Assert.Equal("Incêndio", (string)post["pumpApplication"]);
            Assert.Equal(530, (double)post["flow"]);
            Assert.Equal(45, (double)post["headHeight"]);
            Assert.Equal(8, (double)post["geometricHeight"]);
            // The post carries 20 °C even though the hydrant info sets no temperature.
            Assert.Equal(20, (double)post["temperature"]);
            Assert.Equal(new[] { 8, 2 }, post["items"].Select(i => (int)i["pumpId"]));
        }

        [Fact]
        public void PressurizersForThePickedPipeAreRankedByHeadAndPosted()
        {
            using var fx = new ServerFixture();
            var doc = new Document();
            var pipe = Pipe.Create(doc, new PipingSystemType(doc, "Água Fria").Id, new PipeType(doc, "PVC").Id, ElementId.InvalidElementId, new XYZ(0, 0, 0), new XYZ(10, 0, 0));
            // Diameter is in feet: 0.0625 ft, whose square root 0.25 feeds the flow formula.
            pipe.Diameter = 0.0625;
            var uidoc = new UIDocument(doc);
            // The queued pick is what PromptForUserSelectionElement returns in place of a user's
            // click.
            uidoc.Selection.QueuePick(pipe);
            var list = new PressurizerItemList();
            // PressurizerItemList fills Source in the background, so the test polls until the
            // three served pressurizers are present before filtering.
            Assert.True(ServerFixture.Until(() => list.Source.Count == 3));

            var system = GetPressurizerSystemInfoEvent.GetSystemInfo(GetPressurizerSystemInfoEvent.PromptForUserSelectionElement(uidoc));
            system.Pressure = "9";
            // Pressure is the required 9 m; a pressurizer that has run out of curve at 4.5 is
            // ranked first (ID 3).
            list.FilterItems(system);

            // 0.3·√0.0625·60 = 4.5; there PR-3 has ended (3), PR-5 gives 9.75 m and PR-7 22.14 m.
            Assert.Equal(4.5, system.FlowRateD);
            Assert.Equal(new[] { 3, 2 }, list.FilteredItems.Select(x => x.ID));
            // The computed flow of 4.5 is copied onto each listed pressurizer.
            Assert.All(list.FilteredItems, x => Assert.Equal(4.5, x.FlowRateD));
            var post = JObject.Parse(fx.WaitForPost("pressurizers/searchresults").Body);
            Assert.Equal(4.5, (double)post["flow"]);
            Assert.Equal(9, (double)post["requiredPressure"]);
            Assert.Equal(new[] { 3, 2 }, post["items"].Select(i => (int)i["pressurizerId"]));
            Assert.Equal(new[] { 1, 2 }, post["items"].Select(i => (int)i["resultsRank"]));
        }

        [Fact]
        public void WorkPointIsWherePumpCurveMeetsSystemCurve()
        {
            // The pump curve is H = dH + bH·Q² up to maxFlow, and efficiency is bR·Q² + cR·Q. At Q
            // 17.7969 that gives −0.2·316.73 + 7·17.7969 ≈ 61.23.
            var pump = new PumpData { maxFlow = 20, bH = -0.05, dH = 40, bR = -0.2, cR = 7 };
            // X is 0.0826·100/0.05⁵ = 8.26/3.125e-7 ≈ 2.64e7, the single pipe's loss factor.
            var pipe = new PipeCoeficients { Diameter = 0.05, Roughness = 0.00005, X = 0.0826 * 100 / Math.Pow(0.05, 5) };

            // The last argument, 1E-12, is the tolerance the bisection runs to.
            var item = FluidMechanics.CalculateWorkPoint(pump, new SystemCoeficients { Hg = 10, Temperature = 20 }, new List<PipeCoeficients> { pipe }, 1E-12);

            // Solved by bisection of 40 − 0.05·Q² = 10 + f·X·(Q/3600)², f by Swamee-Jain (ν at 20 °C).
            Assert.Equal(17.7969, item.Q, 4);
            Assert.Equal(24.1635, item.Hm, 4);
            // The head loss is Hm minus Hg: 24.1635 − 10 ≈ 14.16 m.
            Assert.Equal(14.16, item.perdaCarga);
            Assert.Equal(61.23, item.efficiencyRound);
        }

        [Fact]
        public void PumpsWithoutAWorkPointOnTheirCurveGiveNone()
        {
            var pipes = new List<PipeCoeficients> { new PipeCoeficients { Diameter = 0.05, Roughness = 0.00005, X = 0.0826 * 100 / Math.Pow(0.05, 5) } };
            var system = new SystemCoeficients { Hg = 10, Temperature = 20 };

            // The shut-off head of 9 m is below the 10 m geometric height, so the pump curve never
            // reaches the system curve.
            Assert.Null(FluidMechanics.CalculateWorkPoint(new PumpData { maxFlow = 20, bH = -0.05, dH = 9 }, system, pipes, 1E-12));
            // At its 5 m³/h maximum this pump still gives 38.75 m, far above the system's head, so
            // no crossing falls inside its curve.
            Assert.Null(FluidMechanics.CalculateWorkPoint(new PumpData { maxFlow = 5, bH = -0.05, dH = 40 }, system, pipes, 1E-12));
        }
    }
}
