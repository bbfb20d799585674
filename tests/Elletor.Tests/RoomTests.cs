using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using elletor.core;
using Xunit;

namespace Elletor.Tests
{
    [Collection("Revit")]
    public class RoomTests
    {
        private static FamilyInstance Place(Document doc, BuiltInCategory category, string name, double x, double y, double z = 1)
        {
            var symbol = new FamilySymbol(doc, new Family(doc, name), name) { Category = Category.GetCategory(doc, category) };
            return new FamilyInstance(doc, symbol) { Location = new LocationPoint(new XYZ(x, y, z)) };
        }

        private static Room AddRoom(Document doc, Level level, string name, double x0, double x1)
        {
            return new Room(doc, new List<XYZ> { new XYZ(x0, 0, 0), new XYZ(x1, 0, 0), new XYZ(x1, 10, 0), new XYZ(x0, 10, 0) }, level) { Name = name };
        }

        [Fact]
        public void ElementsOfTwoRoomsAreSortedIntoTheirDisciplines()
        {
            var doc = new Document();
            var level = new Level(doc, "Térreo", 0);
            var bathroom = AddRoom(doc, level, "Banheiro", 0, 10);
            var kitchen = AddRoom(doc, level, "Cozinha", 10, 20);
            var pipeType = new PipeType(doc, "PVC");
            var water = new PipingSystemType(doc, "Água fria");

            var toilet = Place(doc, BuiltInCategory.OST_PlumbingFixtures, "Vaso", 5, 5);
            var elbow = Place(doc, BuiltInCategory.OST_PipeFitting, "Joelho", 2, 2);
            var heater = Place(doc, BuiltInCategory.OST_MechanicalEquipment, "Aquecedor", 3, 7);
            var outlet = Place(doc, BuiltInCategory.OST_ElectricalFixtures, "Tomada", 8, 8);
            var bathroomPipe = Pipe.Create(doc, water.Id, pipeType.Id, level.Id, new XYZ(2, 2, 1), new XYZ(5, 5, 1));
            var conduit = Conduit.Create(doc, ElementId.InvalidElementId, new XYZ(8, 8, 1), new XYZ(8, 2, 1), level.Id);
            var sink = Place(doc, BuiltInCategory.OST_PlumbingFixtures, "Pia", 15, 5);
            var lamp = Place(doc, BuiltInCategory.OST_LightingFixtures, "Luminária", 15, 8);
            var crossingPipe = Pipe.Create(doc, water.Id, pipeType.Id, level.Id, new XYZ(5, 5, 1), new XYZ(15, 5, 1));
            Place(doc, BuiltInCategory.OST_PlumbingFixtures, "Tanque", 20.3, 5);

            var inBathroom = RoomUtils.GetElementsInsideRoom(bathroom);
            var inKitchen = RoomUtils.GetElementsInsideRoom(kitchen);
            var kitchenElectricOnly = RoomUtils.GetElementsInsideRoom(kitchen, false, true);

            int[] Ids(List<Element> list) => list.Select(e => e.Id.IntegerValue).OrderBy(i => i).ToArray();
            int[] Of(params Element[] elements) => elements.Select(e => e.Id.IntegerValue).OrderBy(i => i).ToArray();
            Assert.Equal(Of(toilet, elbow, heater), Ids(inBathroom.Conduits));
            Assert.Equal(Of(bathroomPipe, crossingPipe), Ids(inBathroom.Pipes));
            Assert.Equal(Of(heater, outlet), Ids(inBathroom.ElectricalsGeneric));
            Assert.Equal(Of(conduit), Ids(inBathroom.Electricals));
            Assert.Equal(Of(sink), Ids(inKitchen.Conduits));
            Assert.Equal(Of(crossingPipe), Ids(inKitchen.Pipes));
            Assert.Equal(Of(lamp), Ids(inKitchen.ElectricalsGeneric));
            Assert.Null(inKitchen.Electricals);
            Assert.Null(kitchenElectricOnly.Conduits);
            Assert.Null(kitchenElectricOnly.Pipes);
            Assert.Equal(Of(lamp), Ids(kitchenElectricOnly.ElectricalsGeneric));
        }
    }
}
