/*
 * Tests pipe dashing and pipe tagging in plan views on a fresh in-memory document. Each test
 * builds the levels, views, line patterns or tag family symbols it needs, runs the command, and
 * then checks the view overrides or the created tags. The messages the commands print to the
 * console are captured and checked as well.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using elletor.core;
using Xunit;

namespace Elletor.Tests
{
    [Collection("Revit")]
    public class TagTests
    {
        /// <summary>
        /// The console is restored in finally, so a throwing action does not leave later tests
        /// writing into this writer.
        /// </summary>
        private static string Output(Action action)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(previous); }
            return writer.ToString();
        }

        /// <summary>
        /// Converts metres to Revit internal units, so heights can be written in metres.
        /// </summary>
        private static double Metres(double value) => UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Meters);

        [Fact]
        public void DashPipesDrawsThePipesAboveAndBelowTheChosenHeightsWithTheirLineTypes()
        {
            var doc = new Document();
            // The level sits at 3 m, and each pipe's end heights below are given in metres above
            // it.
            var level = new Level(doc, "Pavimento 1", Metres(3));
            var view = new ViewPlan(doc, level.Id);
            doc.ActiveView = view;
            var dashed = new LinePatternElement(doc, "Tracejado");
            var hidden = new LinePatternElement(doc, "Oculto");
            var pipeType = new PipeType(doc, "PVC");
            var system = new PipingSystemType(doc, "Água Fria");
            Pipe NewPipe(double x, double startZ, double endZ) =>
                Pipe.Create(doc, system.Id, pipeType.Id, level.Id, new XYZ(x, 0, Metres(3 + startZ)), new XYZ(x + 10, 0, Metres(3 + endZ)));
            // Both ends (2.8 and 2.6 m) are above the 2 m limit, so it gets the above pattern. The
            // floor pipe's ends at -0.3 m are both below 0.
            var ceiling = NewPipe(0, 2.8, 2.6);
            var floor = NewPipe(20, -0.3, -0.3);
            var middle = NewPipe(40, 1, 1);
            // One end is below 0 and the other above 2, so it is expected to keep no pattern, like
            // the middle pipe at 1 m.
            var crossing = NewPipe(60, -0.3, 2.8);
            var dataContext = new DashPipesDataContext
            {
                Document = doc,
                IsAbove = true,
                LevelAbove = "2",
                SelectedLineTypeAbove = "Tracejado",
                IsBelow = true,
                LevelBelow = "0",
                SelectedLineTypeBelow = "Oculto"
            };

            var text = Output(() => DashPipes.Execute(dataContext));

            Assert.Equal(dashed.Id, view.GetElementOverrides(ceiling.Id).ProjectionLinePatternId);
            Assert.Equal(hidden.Id, view.GetElementOverrides(floor.Id).ProjectionLinePatternId);
            Assert.Equal(ElementId.InvalidElementId, view.GetElementOverrides(middle.Id).ProjectionLinePatternId);
            Assert.Equal(ElementId.InvalidElementId, view.GetElementOverrides(crossing.Id).ProjectionLinePatternId);
            // Counts the ceiling and floor pipes, the two that were dashed.
            Assert.Contains("2 tubos tracejados", text);
        }

        [Fact]
        public void InsertTagsGivesEachPipeTheTagVariantOfItsFlowDirection()
        {
            var doc = new Document();
            var app = new Application();
            app.ActiveDocument = doc;
            // Constructed with the application that holds the active document, before the event is
            // raised.
            new UIApplication(app);
            var level = new Level(doc, "Térreo", 0);
            var view = new ViewPlan(doc, level.Id) { Scale = 50 };
            doc.ActiveView = view;
            var tagFamily = new Family(doc, "Tag Fluxo") { FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_PipeTags) };
            var leftDown = new FamilySymbol(doc, tagFamily, "Fluxo ←↓");
            var rightUp = new FamilySymbol(doc, tagFamily, "Fluxo ↑→");
            var pipeType = new PipeType(doc, "PVC");
            var system = new PipingSystemType(doc, "Água Fria");
            Pipe NewPipe(double startX, double endX) =>
                Pipe.Create(doc, system.Id, pipeType.Id, level.Id, new XYZ(startX, 0, 0), new XYZ(endX, 0, 0));
            // Flows towards +X, so it is expected to get the "↑→" variant even though "←↓" is the
            // chosen tag.
            var toTheRight = NewPipe(0, 10);
            var toTheLeft = NewPipe(30, 20);
            // Its system name is not in the list built below, so it must get no tag.
            var otherSystem = NewPipe(40, 50);
            var names = new[] { toTheRight, toTheLeft }.Select(x => x.MEPSystem.Name).ToList();

            var text = Output(() => new InsertTagsEvent().Raise(new TagEventArguments
            {
                pipingSystemsNames = names,
                tagId = leftDown.Id.IntegerValue,
                tagName = leftDown.Name
            }));

            var tags = doc.Elements.OfType<IndependentTag>().ToList();
            Assert.Equal(2, tags.Count);
            Assert.Equal(rightUp.Id, tags.Single(x => x.TaggedLocalElementId == toTheRight.Id).GetTypeId());
            Assert.Equal(leftDown.Id, tags.Single(x => x.TaggedLocalElementId == toTheLeft.Id).GetTypeId());
            Assert.DoesNotContain(tags, x => x.TaggedLocalElementId == otherSystem.Id);
            Assert.Contains("2 tags adicionadas!", text);

            // A 3D view that is not locked takes no tags, and the user is told why.
            doc.ActiveView = new View3D(doc);
            // The same request against an unlocked 3D view only prints the message and adds no
            // tag, so the count stays at 2.
            text = Output(() => new InsertTagsEvent().Raise(new TagEventArguments { pipingSystemsNames = names, tagId = leftDown.Id.IntegerValue, tagName = leftDown.Name }));
            Assert.Contains("A vista deve ser travada para adição de tags!", text);
            Assert.Equal(2, doc.Elements.OfType<IndependentTag>().Count());
        }

        [Fact]
        public void InsertTagsWithoutADirectionTagsThePipesLongEnoughForTheScaleAndCountsOnlyThose()
        {
            var doc = new Document();
            var app = new Application();
            app.ActiveDocument = doc;
            new UIApplication(app);
            var level = new Level(doc, "Térreo", 0);
            // At scale 100, the 10-unit pipe is tagged and the 1-unit pipe is skipped.
            var view = new ViewPlan(doc, level.Id) { Scale = 100 };
            doc.ActiveView = view;
            var tagFamily = new Family(doc, "Tag Diâmetro") { FamilyCategory = Category.GetCategory(doc, BuiltInCategory.OST_PipeTags) };
            var diameter = new FamilySymbol(doc, tagFamily, "Diâmetro");
            var pipeType = new PipeType(doc, "PVC");
            var system = new PipingSystemType(doc, "Água Fria");
            var longPipe = Pipe.Create(doc, system.Id, pipeType.Id, level.Id, new XYZ(0, 0, 0), new XYZ(10, 0, 0));
            var shortPipe = Pipe.Create(doc, system.Id, pipeType.Id, level.Id, new XYZ(20, 0, 0), new XYZ(21, 0, 0));

            var text = Output(() => new InsertTagsEvent().Raise(new TagEventArguments
            {
                pipingSystemsNames = new[] { longPipe, shortPipe }.Select(x => x.MEPSystem.Name).ToList(),
                tagId = diameter.Id.IntegerValue,
                tagName = diameter.Name
            }));

            // Only one tag exists, and the printed count of 1 shows that the skipped pipe is not
            // counted.
            var tag = Assert.Single(doc.Elements.OfType<IndependentTag>());
            Assert.Equal(longPipe.Id, tag.TaggedLocalElementId);
            Assert.Equal(diameter.Id, tag.GetTypeId());
            Assert.Contains("1 tags adicionadas!", text);
        }
    }
}
