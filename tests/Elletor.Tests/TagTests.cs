using System;
using System.IO;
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
        private static string Output(Action action)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(previous); }
            return writer.ToString();
        }

        private static double Metres(double value) => UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Meters);

        [Fact]
        public void DashPipesDrawsThePipesAboveAndBelowTheChosenHeightsWithTheirLineTypes()
        {
            var doc = new Document();
            var level = new Level(doc, "Pavimento 1", Metres(3));
            var view = new ViewPlan(doc, level.Id);
            doc.ActiveView = view;
            var dashed = new LinePatternElement(doc, "Tracejado");
            var hidden = new LinePatternElement(doc, "Oculto");
            var pipeType = new PipeType(doc, "PVC");
            var system = new PipingSystemType(doc, "Água Fria");
            Pipe NewPipe(double x, double startZ, double endZ) =>
                Pipe.Create(doc, system.Id, pipeType.Id, level.Id, new XYZ(x, 0, Metres(3 + startZ)), new XYZ(x + 10, 0, Metres(3 + endZ)));
            var ceiling = NewPipe(0, 2.8, 2.6);
            var floor = NewPipe(20, -0.3, -0.3);
            var middle = NewPipe(40, 1, 1);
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
            Assert.Contains("2 tubos tracejados", text);
        }
    }
}
