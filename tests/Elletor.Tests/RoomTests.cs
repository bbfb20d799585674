/*
 * Tests room-based grouping of MEP elements, per-room view generation and conduit splitting
 * against an in-memory Revit document. Each test builds its own document from 10 by 10 rooms laid
 * side by side along X, places fixtures and pipes at known points, and then checks what the code
 * under test returns or creates. The view tests share the model and room-selection helpers below.
 * They also compare generated views by name, so the expected name lists carry the naming rule.
 */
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
        /// <summary>
        /// Builds a one-off family and symbol for each call, so the element's category is the only
        /// thing the room code can sort it by. The default height of 1 keeps the point above the
        /// floor at 0.
        /// </summary>
        private static FamilyInstance Place(Document doc, BuiltInCategory category, string name, double x, double y, double z = 1)
        {
            var symbol = new FamilySymbol(doc, new Family(doc, name), name) { Category = Category.GetCategory(doc, category) };
            return new FamilyInstance(doc, symbol) { Location = new LocationPoint(new XYZ(x, y, z)) };
        }

        /// <summary>
        /// The room spans X from x0 to x1 and Y from 0 to 10. Rooms built with x1 of one equal to
        /// x0 of the next share an edge at that X.
        /// </summary>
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
            // The heater is mechanical equipment, and it is expected in both the bathroom's
            // plumbing items and its generic electrical items.
            var heater = Place(doc, BuiltInCategory.OST_MechanicalEquipment, "Aquecedor", 3, 7);
            var outlet = Place(doc, BuiltInCategory.OST_ElectricalFixtures, "Tomada", 8, 8);
            var bathroomPipe = Pipe.Create(doc, water.Id, pipeType.Id, level.Id, new XYZ(2, 2, 1), new XYZ(5, 5, 1));
            var conduit = Conduit.Create(doc, ElementId.InvalidElementId, new XYZ(8, 8, 1), new XYZ(8, 2, 1), level.Id);
            var sink = Place(doc, BuiltInCategory.OST_PlumbingFixtures, "Pia", 15, 5);
            var lamp = Place(doc, BuiltInCategory.OST_LightingFixtures, "Luminária", 15, 8);
            // Runs from (5,5) in the bathroom to (15,5) in the kitchen, so both rooms must list it
            // among their pipes.
            var crossingPipe = Pipe.Create(doc, water.Id, pipeType.Id, level.Id, new XYZ(5, 5, 1), new XYZ(15, 5, 1));
            // At X 20.3 it lies past the kitchen's edge at 20, so no list may contain it.
            Place(doc, BuiltInCategory.OST_PlumbingFixtures, "Tanque", 20.3, 5);

            var inBathroom = RoomUtils.GetElementsInsideRoom(bathroom);
            var inKitchen = RoomUtils.GetElementsInsideRoom(kitchen);
            // With false and true the plumbing lists come back null instead of empty, while the
            // generic electrical list is still filled.
            var kitchenElectricOnly = RoomUtils.GetElementsInsideRoom(kitchen, false, true);

            // Both sides are reduced to sorted integer ids, so the assertions do not depend on the
            // order in which elements are collected.
            int[] Ids(List<Element> list) => list.Select(e => e.Id.IntegerValue).OrderBy(i => i).ToArray();
            int[] Of(params Element[] elements) => elements.Select(e => e.Id.IntegerValue).OrderBy(i => i).ToArray();
            Assert.Equal(Of(toilet, elbow, heater), Ids(inBathroom.PlumbingItems));
            Assert.Equal(Of(bathroomPipe, crossingPipe), Ids(inBathroom.Pipes));
            Assert.Equal(Of(heater, outlet), Ids(inBathroom.ElectricalsGeneric));
            Assert.Equal(Of(conduit), Ids(inBathroom.Electricals));
            Assert.Equal(Of(sink), Ids(inKitchen.PlumbingItems));
            Assert.Equal(Of(crossingPipe), Ids(inKitchen.Pipes));
            Assert.Equal(Of(lamp), Ids(inKitchen.ElectricalsGeneric));
            // The kitchen holds no conduit, and the list is expected to be null rather than an
            // empty list.
            Assert.Null(inKitchen.Electricals);
            Assert.Null(kitchenElectricOnly.PlumbingItems);
            Assert.Null(kitchenElectricOnly.Pipes);
            Assert.Equal(Of(lamp), Ids(kitchenElectricOnly.ElectricalsGeneric));
        }

        /// <summary>
        /// Plumbing sits only in the bathroom (toilet) and kitchen (sink), and electrical sits only
        /// in the bathroom (outlet at height 3). That split lets the tests see which rooms get
        /// views for each discipline. The three view family types are made here because plan, 3D
        /// and section views are all expected.
        /// </summary>
        private static Document ViewsModel(out FamilyInstance toilet, out FamilyInstance outlet, out FamilyInstance sink, out Element wall)
        {
            var doc = new Document();
            var level = new Level(doc, "Térreo", 0);
            AddRoom(doc, level, "Banheiro", 0, 10);
            AddRoom(doc, level, "Cozinha", 10, 20);
            new ViewFamilyType(doc, ViewFamily.FloorPlan);
            new ViewFamilyType(doc, ViewFamily.ThreeDimensional);
            new ViewFamilyType(doc, ViewFamily.Section);
            toilet = Place(doc, BuiltInCategory.OST_PlumbingFixtures, "Vaso", 2, 2);
            outlet = Place(doc, BuiltInCategory.OST_ElectricalFixtures, "Tomada", 8, 8, 3);
            sink = Place(doc, BuiltInCategory.OST_PlumbingFixtures, "Pia", 15, 5);
            wall = new Element(doc) { Category = Category.GetCategory(doc, BuiltInCategory.OST_Walls) };
            wall.AddParameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING, 1);
            return doc;
        }

        /// <summary>
        /// Rooms are ordered by name before the data context is built. Only exact Room instances
        /// are kept from the spatial elements.
        /// </summary>
        private static ViewPerRoomDataContext Chosen(Document doc, bool hidraulic, bool electric)
        {
            var rooms = new FilteredElementCollector(doc).WhereElementIsNotElementType().OfClass(typeof(SpatialElement))
                .Where(e => e.GetType() == typeof(Room)).Cast<Room>().OrderBy(x => x.Name).ToList();
            return new ViewPerRoomDataContext(rooms, doc) { IsHidraulic = hidraulic, IsElectric = electric };
        }

        /// <summary>
        /// Templates are skipped. ToDictionary throws on a repeated key, so each call also asserts
        /// that view names are unique.
        /// </summary>
        private static Dictionary<string, View> ViewsByName(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().Where(v => !v.IsTemplate).ToDictionary(v => v.Name);

        [Fact]
        public void ViewsPerRoomAreMadeForTheChosenDiscipline()
        {
            var doc = ViewsModel(out var toilet, out _, out var sink, out var wall);

            // Each room gets four views named after the room and its number, followed by PLANTA,
            // ISOMÉTRICO, FRONTAL 1 or FRONTAL 2.
            Assert.True(ViewsPerRooms.Generate(Chosen(doc, true, false)));

            var views = ViewsByName(doc);
            Assert.Equal(new[] { "Banheiro 1 - FRONTAL 1", "Banheiro 1 - FRONTAL 2", "Banheiro 1 - ISOMÉTRICO", "Banheiro 1 - PLANTA",
                "Cozinha 2 - FRONTAL 1", "Cozinha 2 - FRONTAL 2", "Cozinha 2 - ISOMÉTRICO", "Cozinha 2 - PLANTA" }, views.Keys.OrderBy(x => x));
            Assert.IsType<ViewPlan>(views["Banheiro 1 - PLANTA"]);
            Assert.IsType<ViewSection>(views["Cozinha 2 - FRONTAL 2"]);
            var iso = Assert.IsType<View3D>(views["Banheiro 1 - ISOMÉTRICO"]);
            // The isometric section box starts at the lower corner of the toilet's bounding box,
            // the bathroom's only plumbing item.
            Assert.True(iso.GetSectionBox().Min.IsAlmostEqualTo(toilet.get_BoundingBox(null).Min));
            Assert.Equal(20, views["Banheiro 1 - PLANTA"].Scale);
            // The sink belongs to the kitchen, so it is hidden in the bathroom plan while the
            // bathroom's own toilet stays visible.
            Assert.True(sink.IsHidden(views["Banheiro 1 - PLANTA"]));
            Assert.False(toilet.IsHidden(views["Banheiro 1 - PLANTA"]));
            // The walls bound the rooms again once the views are made.
            Assert.Equal(1, wall.get_Parameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING).AsInteger());

            var electricDoc = ViewsModel(out _, out var outlet, out _, out _);
            // A room with no plumbing at all: its sections face the electrical items.
            AddRoom(electricDoc, new FilteredElementCollector(electricDoc).OfClass(typeof(Level)).Cast<Level>().First(), "Sala", 20, 30);
            Place(electricDoc, BuiltInCategory.OST_ElectricalFixtures, "Tomada", 25, 5, 3);
            // With electric chosen, the kitchen has only a sink and gets no views, while Sala,
            // which has only an outlet, does.
            Assert.True(ViewsPerRooms.Generate(Chosen(electricDoc, false, true)));

            var electricViews = ViewsByName(electricDoc);
            Assert.Equal(new[] { "Banheiro 1 - FRONTAL 1", "Banheiro 1 - FRONTAL 2", "Banheiro 1 - ISOMÉTRICO", "Banheiro 1 - PLANTA",
                "Sala 3 - FRONTAL 1", "Sala 3 - FRONTAL 2", "Sala 3 - ISOMÉTRICO", "Sala 3 - PLANTA" }, electricViews.Keys.OrderBy(x => x));
            // Here the box starts at the outlet, because the bathroom's isometric follows the
            // electrical items.
            Assert.True(((View3D)electricViews["Banheiro 1 - ISOMÉTRICO"]).GetSectionBox().Min.IsAlmostEqualTo(outlet.get_BoundingBox(null).Min));
        }

        [Fact]
        public void ViewsMadeAgainGetANewNameOrReplaceTheOldOnes()
        {
            var doc = ViewsModel(out _, out _, out _, out _);
            // The first run makes 8 views, 4 for each of the two rooms.
            ViewsPerRooms.Generate(Chosen(doc, true, false));
            var first = ViewsByName(doc)["Banheiro 1 - PLANTA"];

            ViewsPerRooms.Generate(Chosen(doc, true, false));
            // A second run keeps the old views and adds 8 more whose clashing names end in " 1",
            // giving 16 in total.
            Assert.Equal(16, ViewsByName(doc).Count);
            Assert.Same(first, ViewsByName(doc)["Banheiro 1 - PLANTA"]);
            Assert.Contains("Banheiro 1 - PLANTA 1", ViewsByName(doc).Keys);

            var replacing = Chosen(doc, true, false);
            replacing.ReplaceWithSameName = true;
            // With ReplaceWithSameName the count stays at 16, and the original plan is deleted
            // rather than renamed, as IsValidObject shows.
            ViewsPerRooms.Generate(replacing);
            Assert.Equal(16, ViewsByName(doc).Count);
            Assert.NotSame(first, ViewsByName(doc)["Banheiro 1 - PLANTA"]);
            Assert.False(first.IsValidObject);
        }

        [Fact]
        public void ConduitRunsSplitIntoHorizontalAndVerticalWhicheverWayTheirEndsFace()
        {
            var doc = new Document();
            var level = new Level(doc, "Térreo", 0);
            // The riser goes straight up from (0,0,0) to (0,0,10). The run starts at the riser's
            // top end and heads along X.
            var riser = Conduit.Create(doc, ElementId.InvalidElementId, new XYZ(0, 0, 0), new XYZ(0, 0, 10), level.Id);
            var run = Conduit.Create(doc, ElementId.InvalidElementId, new XYZ(0, 0, 10), new XYZ(10, 0, 10), level.Id);

            // The two conduits meet at (0,0,10) within the 0.01 tolerance, so they must form a
            // single group.
            var groups = SetConduitSize.GroupElementsByConnectorCoordinates(new List<Element> { riser, run }, 0.01);
            // Item1 holds the horizontal conduits and Item2 holds the vertical ones.
            var split = Assert.Single(SetConduitSize.SeparateHorizontalVertical(groups));

            Assert.Equal(new[] { run.Id }, split.Item1.Select(x => x.Id));
            Assert.Equal(new[] { riser.Id }, split.Item2.Select(x => x.Id));
        }
    }
}
