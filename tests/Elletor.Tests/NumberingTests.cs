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
    public class NumberingTests
    {
        private static ExternalCommandData Session(Document doc)
        {
            var app = new Application();
            app.ActiveDocument = doc;
            return new ExternalCommandData(new UIApplication(app));
        }

        /// <summary>What the job writes to standard output (its TaskDialogs).</summary>
        private static string Output(Action action)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(previous); }
            return writer.ToString();
        }

        private static Pipe NewPipe(Document doc, PipingSystemType system, PipeType type, XYZ start, XYZ end)
        {
            var pipe = Pipe.Create(doc, system.Id, type.Id, ElementId.InvalidElementId, start, end);
            pipe.AddParameter(BuiltInParameter.ALL_MODEL_MARK, "");
            return pipe;
        }

        private static string Mark(Element element) => element.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).AsString();

        [Fact]
        public void NumberColumnsMarksEachColumnOfASystemInPlanOrderWithItsAbbreviation()
        {
            var doc = new Document();
            var pipeType = new PipeType(doc, "PVC");
            var coldWater = new PipingSystemType(doc, "Água Fria", MEPSystemClassification.DomesticColdWater, "AF");
            var sewer = new PipingSystemType(doc, "Esgoto", MEPSystemClassification.Sanitary, "ES");
            var southLower = NewPipe(doc, coldWater, pipeType, new XYZ(10, 0, 0), new XYZ(10, 0, 10));
            var southUpper = NewPipe(doc, coldWater, pipeType, new XYZ(10, 0, 10), new XYZ(10, 0, 20));
            var north = NewPipe(doc, coldWater, pipeType, new XYZ(0, 5, 0), new XYZ(0, 5, 10));
            var branch = NewPipe(doc, coldWater, pipeType, new XYZ(0, 0, 3), new XYZ(5, 0, 3));
            var sewerRiser = NewPipe(doc, sewer, pipeType, new XYZ(3, 3, 20), new XYZ(3, 3, 0));
            string message = "";

            var text = Output(() => Assert.Equal(Result.Succeeded, new NumberColumns().Execute(Session(doc), ref message, new ElementSet())));

            Assert.Equal("AF1", Mark(north));
            Assert.Equal("AF2", Mark(southLower));
            Assert.Equal("AF2", Mark(southUpper));
            Assert.Equal("ES1", Mark(sewerRiser));
            Assert.Equal("", Mark(branch));
            Assert.Contains("3 colunas numeradas (4 tubos)", text);
        }

        [Fact]
        public void NumberStackedBoxesNumbersTheBoxesInPlanOrderGivesTheirLevelsAndCountsEachType()
        {
            var doc = new Document();
            var boxFamily = new Family(doc, "CX_Caixa de inspeção");
            var small = new FamilySymbol(doc, boxFamily, "60x60");
            var large = new FamilySymbol(doc, boxFamily, "80x80");
            var drain = new FamilySymbol(doc, new Family(doc, "Ralo"), "100");
            FamilyInstance NewInstance(FamilySymbol symbol, double x, double y, double metres)
            {
                var instance = new FamilyInstance(doc, symbol)
                {
                    Location = new LocationPoint(new XYZ(x, y, UnitUtils.ConvertToInternalUnits(metres, UnitTypeId.Meters)))
                };
                instance.AddParameter(BuiltInParameter.ALL_MODEL_MARK, "");
                return instance;
            }
            var north = NewInstance(small, 0, 10, -0.5);
            var southEast = NewInstance(large, 5, 0, -1.2);
            var southWest = NewInstance(small, 0, 0, -0.8);
            var other = NewInstance(drain, 20, 20, 0);
            north.AddParameter("ElleTor: Cota", 0.0);
            southWest.AddParameter("ElleTor: Cota", 0.0);
            string message = "";

            var text = Output(() => Assert.Equal(Result.Succeeded, new NumberStackedBoxes().Execute(Session(doc), ref message, new ElementSet())));

            Assert.Equal(new[] { "1", "2", "3", "" }, new[] { north, southEast, southWest, other }.Select(Mark));
            Assert.Equal(-0.5, north.LookupParameter("ElleTor: Cota").AsDouble(), 6);
            Assert.Equal(-0.8, southWest.LookupParameter("ElleTor: Cota").AsDouble(), 6);
            Assert.Null(southEast.LookupParameter("ElleTor: Cota"));
            Assert.Contains("CX_Caixa de inspeção: 60x60 - 2", text);
            Assert.Contains("CX_Caixa de inspeção: 80x80 - 1", text);
        }
    }
}
