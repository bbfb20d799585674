/*
 * Finds the room an element belongs to, collects the elements inside a room, writes room names
 * into element parameters and formats room schedules. Room membership is tested in two steps: the
 * room's bounding box, with a 0.5 tolerance, picks candidates, then point elements are checked
 * through FamilyInstance.Room or GetRoomAtPoint, and curve elements through GetLineElementRoom at
 * their endpoints. SetRoomNameParameter writes the per-room lists that GetElementsInsideRoom
 * produces, inside a transaction it opens itself. The schedule methods edit the view definition
 * without starting a transaction. ShouldAddNewView and ShouldAddNewSchedule look for views already
 * tagged with a room id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using elletor.core.Properties;
using elletor.res;
using Document = Autodesk.Revit.DB.Document;

namespace elletor.core
{
    /// <summary>
    /// Holds only static helpers and no state, so calls can come in any order.
    /// </summary>
    public class RoomUtils
    {
        /// <summary>
        /// Returns the room name, or "-" when no room is found or when any step throws. A family
        /// instance's own Room is tried first. Otherwise the element's location is looked up in the
        /// element's created phase.
        /// </summary>
        public static string GetElementRoomName(Element e)
        {
            var doc = e.Document;
            // Room lookups use the phase the element was created in, so a room that exists only in
            // a later phase is not found.
            var phase = doc.GetElement(e.CreatedPhaseId) as Phase;
            try
            {
                if (e is FamilyInstance fi)
                {
                    // A null or empty name falls through to the location lookup.
                    var value = fi.Room?.Name;
                    if (!string.IsNullOrEmpty(value)) return value;
                }

                switch (e.Location)
                {
                    case LocationPoint lp:
                        var pointRoom = doc.GetRoomAtPoint(lp.Point, phase);
                        if (pointRoom != null) return pointRoom.Name;
                        break;
                    case LocationCurve lc:
                        // The point whose flow is In is used. If no entry is In, IndexOf gives -1,
                        // the indexer throws, and the catch returns "-".
                        var (points, flows) = Methods.GetPointAndFlowOld(e);
                        var index = flows.IndexOf(FlowDirectionType.In);
                        var coord = points[index].Coord;

                        var rs = doc.GetRoomAtPoint(coord, phase);
                        if (rs != null) return rs.Name;
                        break;
                }
            }
            catch { return "-"; }

            return "-";
        }
        /// <summary>
        /// Builds a closed rectangle in the plane of the box's lowest Z, going a→b→c→d→a. For Min
        /// (0,0,1) and Max (4,3,5) the corners are (0,0,1), (4,0,1), (4,3,1) and (0,3,1). Min and
        /// Max are used as given, without the box's Transform.
        /// </summary>
        public static CurveLoop GetBoundingBoxCurveLoop(BoundingBoxXYZ boundingBox)
        {
            var zMin = boundingBox.Min.Z;
            var a = new XYZ(boundingBox.Min.X, boundingBox.Min.Y, zMin);
            var b = new XYZ(boundingBox.Max.X, boundingBox.Min.Y, zMin);
            var c = new XYZ(boundingBox.Max.X, boundingBox.Max.Y, zMin);
            var d = new XYZ(boundingBox.Min.X, boundingBox.Max.Y, zMin);

            var line1 = Line.CreateBound(a, b);
            var line2 = Line.CreateBound(b, c);
            var line3 = Line.CreateBound(c, d);
            var line4 = Line.CreateBound(d, a);

            var curveLoop = new CurveLoop();
            curveLoop.Append(line1);
            curveLoop.Append(line2);
            curveLoop.Append(line3);
            curveLoop.Append(line4);

            return curveLoop;
        }
        /// <summary>
        /// Keeps point-category elements on the bounding-box test alone, with no room check.
        /// Line-category elements must also have an endpoint inside the room. The room needs a
        /// bounding box: a null one makes the Outline constructor throw, and nothing here catches
        /// it.
        /// </summary>
        public static List<Element> GetElementsInRoom(Room room, List<BuiltInCategory> categories, List<BuiltInCategory> lineCategories)
        {
            var doc = room.Document;
            var boundingBox = room.get_BoundingBox(null);
            var outline = new Outline(boundingBox.Min, boundingBox.Max);
            // The same filter, with a tolerance of 0.5 in internal length units, is reused for
            // both collectors, so both search the same region.
            var filter = new BoundingBoxIntersectsFilter(outline, .5);

            var elements = new List<Element>();
            var multiCategoryFilter = new ElementMulticategoryFilter(categories);
            var collector = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WhereElementIsViewIndependent()
                .WherePasses(multiCategoryFilter)
                .WherePasses(filter);

            elements.AddRange(collector.ToElements());

            var multiCategoryFilterLine = new ElementMulticategoryFilter(lineCategories);
            var collectorLine = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType()
                .WhereElementIsViewIndependent()
                .WherePasses(multiCategoryFilterLine)
                .WherePasses(filter);

            var listLineElements = collectorLine.ToList();

            // GetLineElementRoom returns null rather than an empty list, hence the null check.
            if (listLineElements.Count > 0)
            {
                var elementLineInRoom = GetLineElementRoom(listLineElements, doc, room);
                if (elementLineInRoom != null)
                {
                    elements.AddRange(elementLineInRoom);
                }
            }

            return elements;
        }
        /// <summary>
        /// Returns four lists in this order: plumbing items, pipes, electrical items, and conduits
        /// plus cable trays. A group switched off by its flag, or one with no matches, comes back
        /// as null rather than empty. If the room's bounding box cannot be read, all four are null.
        /// </summary>
        public static (List<Element> PlumbingItems, List<Element> Pipes, List<Element> ElectricalsGeneric, List<Element> Electricals) GetElementsInsideRoom(Room room,bool hidro = true, bool electric = true)
        {
            var doc = room.Document;
            Outline outline;
            BoundingBoxIntersectsFilter filter;

            try
            {
                var boundingBox = room.get_BoundingBox(null);
                outline = new Outline(boundingBox.Min, boundingBox.Max);
            }
            catch
            {
                return (null, null, null, null);
            }

            filter = new BoundingBoxIntersectsFilter(outline, .5);

            //Hidro
            var hidroElements = new List<Element>();
            if (hidro)
            {
                // OST_MechanicalEquipment is in this list and in the electrical one, so a
                // mechanical item in the room appears in both results.
                var categories = new List<BuiltInCategory> { BuiltInCategory.OST_PlumbingFixtures, BuiltInCategory.OST_PipeAccessory, BuiltInCategory.OST_PipeFitting, BuiltInCategory.OST_MechanicalEquipment };
                var multiCategoryFilter = new ElementMulticategoryFilter(categories);

                var elements = new FilteredElementCollector(doc)
                    .WhereElementIsNotElementType().WhereElementIsViewIndependent()
                    .WherePasses(multiCategoryFilter)
                    .WherePasses(filter).ToList();

                if (elements.Count > 0)
                {
                    foreach (var item in elements)
                    {
                        try
                        {
                            // The cast throws for elements that are not family instances, and the
                            // empty catch drops them. A matching Room name is enough. Otherwise
                            // the element's point is tested against this room's Id.
                            if (((FamilyInstance)item).Room?.Name == room.Name)
                            {
                                hidroElements.Add(item);
                            }
                            else
                            {
                                var phase = doc.GetElement(item.CreatedPhaseId) as Phase;
                                // Only point-located elements get past this cast; curve-located
                                // ones throw and are skipped.
                                var nRoom = doc.GetRoomAtPoint(((LocationPoint)item.Location).Point, phase);
                                if (nRoom != null && nRoom.Id == room.Id) hidroElements.Add(item);
                            }

                        }
                        catch { }
                    }
                }
            }

            // Eletrica

            var eletricElements = new List<Element>();
            if (electric)
            {
                var categories = new List<BuiltInCategory> { BuiltInCategory.OST_CableTrayFitting, BuiltInCategory.OST_ConduitFitting, BuiltInCategory.OST_LightingFixtures, BuiltInCategory.OST_FireAlarmDevices, BuiltInCategory.OST_NurseCallDevices, BuiltInCategory.OST_DataDevices, BuiltInCategory.OST_LightingDevices, BuiltInCategory.OST_TelephoneDevices, BuiltInCategory.OST_CommunicationDevices, BuiltInCategory.OST_SecurityDevices, BuiltInCategory.OST_ElectricalFixtures, BuiltInCategory.OST_ElectricalEquipment, BuiltInCategory.OST_MechanicalEquipment, BuiltInCategory.OST_ImportObjectStyles };
       
                var multiCategoryFilter = new ElementMulticategoryFilter(categories);

                var elements = new FilteredElementCollector(doc)
                    .WhereElementIsNotElementType().WhereElementIsViewIndependent()
                    .WherePasses(multiCategoryFilter)
                    .WherePasses(filter).ToList();

                if (elements.Count > 0)
                {
                    foreach (var item in elements)
                    {
                        try
                        {
                            // Same two-step test as the plumbing loop: Room name first, then the
                            // room at the element's point in its created phase.
                            if (((FamilyInstance)item).Room?.Name == room.Name)
                            {
                                eletricElements.Add(item);
                            }
                            else
                            {
                                var phase = doc.GetElement(item.CreatedPhaseId) as Phase;
                                var nRoom = doc.GetRoomAtPoint(((LocationPoint)item.Location).Point, phase);
                                if (nRoom != null && nRoom.Id == room.Id) eletricElements.Add(item);
                            }
                        }
                        catch { }
                    }
                }
            }

            //Hidro Line

            var hidroLineElements = new List<Element>();
            var eletricLineElements = new List<Element>();

            if (hidro)
            {

                // Pipes are picked by class rather than by category, then pass the same
                // bounding-box filter before the endpoint test.
                var listPipes = new FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.Plumbing.Pipe))
                .WhereElementIsNotElementType()
                .WherePasses(filter).ToList();

                if (listPipes.Count > 0)
                {
                    var elementLineInRoom = GetLineElementRoom(listPipes, doc, room);
                    if (elementLineInRoom != null)
                    {
                        hidroLineElements.AddRange(elementLineInRoom);
                    }
                }
            }

            // electric Line

            if (electric)
            {
                // Conduits and cable trays both go into the electrical line list, conduits first.
                var listConduit = new FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.Electrical.Conduit))
                .WhereElementIsNotElementType()
                .WherePasses(filter).ToList();

                if (listConduit.Count > 0)
                {
                    var elementLineInRoom = GetLineElementRoom(listConduit, doc, room);
                    if (elementLineInRoom != null)
                    {
                        eletricLineElements.AddRange(elementLineInRoom);
                    }
                }


                var listCableTray = new FilteredElementCollector(doc)
                .OfClass(typeof(Autodesk.Revit.DB.Electrical.CableTray))
                .WhereElementIsNotElementType()
                .WherePasses(filter).ToList();

                if (listCableTray.Count > 0)
                {
                    var elementLineInRoom = GetLineElementRoom(listCableTray, doc, room);
                    if (elementLineInRoom != null)
                    {
                        eletricLineElements.AddRange(elementLineInRoom);
                    }
                }
            }

            // Each empty list becomes null, so callers test for null, not for Count.
            return (hidroElements.Count > 0 ? hidroElements : null, hidroLineElements.Count > 0 ? hidroLineElements : null, eletricElements.Count > 0 ? eletricElements : null, eletricLineElements.Count > 0 ? eletricLineElements : null);
        }
        /// <summary>
        /// Keeps a curve element when either endpoint lies in the room, in the element's created
        /// phase. A pipe that starts in the room and leaves is kept. One that passes through with
        /// both ends outside is not. A failed lookup for an endpoint counts as no room. An element
        /// without a LocationCurve fails both lookups and is left out. Returns null when nothing
        /// matches.
        /// </summary>
        public static List<Element> GetLineElementRoom(List<Element> lineElements, Document doc, Room room)
        {
            var inRoom = new List<Element>();

            foreach (var lineElement in lineElements)
            {
                try
                {
                    var lc = lineElement.Location as LocationCurve;
                    var phase = doc.GetElement(lineElement.CreatedPhaseId) as Phase;

                    Room rsA;
                    try
                    {
                        rsA = doc.GetRoomAtPoint(lc.Curve.GetEndPoint(0), phase);
                    }
                    catch
                    {
                        rsA = null;
                    }

                    Room rsB;
                    try
                    {
                        rsB = doc.GetRoomAtPoint(lc.Curve.GetEndPoint(1), phase);
                    }
                    catch
                    {
                        rsB = null;
                    }

                    // Rooms are compared by Id here, not by name.
                    if (rsA?.Id == room.Id || rsB?.Id == room.Id) inRoom.Add(lineElement);
                }
                catch { }
            }
            return inRoom.Count > 0 ? inRoom : null;
        }
        /// <summary>
        /// The lists run in parallel by room index: names[i] goes to every element in elements[i],
        /// and names[i] + "_EL" goes to every element in eletricElements[i], so "Cozinha" becomes
        /// "Cozinha_EL". The method returns without changes when every room is flagged empty in
        /// both flag lists, or when names is null or holds only nulls.
        /// </summary>
        public static void SetRoomNameParameter(List<List<Element>> elements, List<List<Element>> eletricElements, List<string> names, List<bool> isEmptyRoom, List<bool> isEmptyRoomEletric)
        {
            if (isEmptyRoom.All(x => x) && isEmptyRoomEletric.All(x => x)) return;
            if (names?.FirstOrDefault(x => x != null) == null) return;

            Document doc = null;
            // The document is taken from the first electrical list when every plumbing flag is
            // true, otherwise from the first plumbing list; rooms without items hold null there,
            // and that first non-null list must be non-empty or First throws.
            if (isEmptyRoom.All(x => x))
            {
                doc = eletricElements.First(x => x != null).First().Document;
            }
            else
            {
                doc = elements.First(x => x != null).First().Document;
            }


            using (var t = new Transaction(doc, "Set Element Override"))
            {
                var failOpt = t.GetFailureHandlingOptions();
                // DuplicateMarkSwallower is attached as the failures preprocessor before Start, so
                // it handles failures raised by this transaction.
                failOpt.SetFailuresPreprocessor(new DuplicateMarkSwallower());
                t.SetFailureHandlingOptions(failOpt);

                t.Start();
                
                

                for (int i = 0; i < names.Count; i++)
                {
                    // A null name skips that index but keeps the remaining lists aligned by
                    // position.
                    if (names[i] == null) continue;

                    // Lists shorter than names are allowed; missing indexes are skipped.
                    if (elements.Count > i && elements[i] != null)
                    {
                        foreach (var element in elements[i])
                        {
                            try
                            {
                                // The shared parameter "ElleTor - Ambiente ID" is preferred; only
                                // when the element lacks it does the built-in room name parameter
                                // get written. A failure on one element is shown and the loop
                                // moves on, so one bad element does not roll back the rest.
                                var prm = element.LookupParameter("ElleTor - Ambiente ID") ?? element.get_Parameter(BuiltInParameter.ROOM_NAME);
                                // When the element has neither parameter, prm is null, and the
                                // resulting exception is shown like any other.
                                prm.Set(names[i]);
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show(e.Message);
                            }
                        }
                    }
                    
                    if (eletricElements.Count > i && eletricElements[i] != null)
                    {
                        foreach (var element in eletricElements[i])
                        {
                            try
                            {
                                var prm = element.LookupParameter("ElleTor - Ambiente ID") ?? element.get_Parameter(BuiltInParameter.ROOM_NAME);
                                // The "_EL" suffix keeps electrical values distinct from plumbing
                                // values for the same room.
                                prm.Set(names[i] + "_EL");
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show(e.Message);
                            }
                        }
                    }
                }
                t.Commit();
                t.Dispose();
            }
        }
        /// <summary>
        /// Replaces every sort/group field with one per id, added in list order. showHeader must
        /// have at least as many entries as fieldIds, or indexing throws. Blank lines between
        /// groups are always off.
        /// </summary>
        public static void SetScheduleGrouping(ViewSchedule view, List<ScheduleFieldId> fieldIds, List<bool> showHeader)
        {
            if (view.Definition.GetSortGroupFieldCount() != 0) view.Definition.ClearSortGroupFields();

            for (int i = 0; i < fieldIds.Count; i++)
            {
                var sortGroupField = new ScheduleSortGroupField(fieldIds[i]);
                sortGroupField.ShowBlankLine = false;
                sortGroupField.ShowHeader = showHeader[i];
                view.Definition.AddSortGroupField(sortGroupField);
            }
        }
        /// <summary>
        /// Needs at least six fields. The new column order is fields 2, 4, 5, 0, 1, 3, and the
        /// arrays below are indexed by that new position. Position 0, fields[2], becomes
        /// "Quantidade": centered, shown, width 0.09. Position 1, fields[4], becomes "Descrição":
        /// left-aligned, width 0.45.
        /// </summary>
        public static void SetScheduleFormatting(ViewSchedule view, List<ScheduleField> fields)
        {
            var query = new List<ScheduleField> { fields[2], fields[4], fields[5], fields[0], fields[1], fields[3] };
            view.Definition.SetFieldOrder(query.Select(x => x.FieldId).ToList());

            string[] columnNameChanges = { "Quantidade", "Descrição", "Aplicação", "Marca", "Categoria", "Código" };
            var isHiddenChanges = new[] { false, false, true, true, true, false };
            var isLeftextChanges = new[] { false, true, false, false, false, false };
            // A width of 0 leaves that column's sheet width unchanged. Here that is the three
            // hidden columns.
            var widthChanges = new double[] {.09, .45, 0, 0, 0, .09 };

            for (int i = 0; i < query.Count; i++)
            {
                query[i].ColumnHeading = columnNameChanges[i];
                query[i].HeadingOrientation = ScheduleHeadingOrientation.Horizontal;
                query[i].IsHidden = isHiddenChanges[i];
                query[i].HorizontalAlignment = isLeftextChanges[i] ? ScheduleHorizontalAlignment.Left : ScheduleHorizontalAlignment.Center;
                if (widthChanges[i] != 0) query[i].SheetColumnWidth = widthChanges[i];
            }

            #region
            TableData tableData = view.GetTableData();
            TableSectionData tableSectionData = tableData.GetSectionData(SectionType.Header);

            TableCellStyle tableCellStyle = tableSectionData.GetTableCellStyle(0, 0);
            TableCellStyleOverrideOptions options = tableCellStyle.GetCellStyleOverrideOptions();

            // The override flag must be on, or the background color set on the style is not
            // applied to the cell.
            options.BackgroundColor = true;

            // Only the first header cell, row 0 column 0, gets this blue.
            tableCellStyle.BackgroundColor = new Autodesk.Revit.DB.Color(7, 132, 188);
            tableCellStyle.SetCellStyleOverrideOptions(options);


            tableSectionData.SetCellStyle(0, 0, tableCellStyle);

            tableSectionData = tableData.GetSectionData(SectionType.Body);
            var tableCells = new List<TableCellStyle>
            {
                tableSectionData.GetTableCellStyle(0, 0),
                tableSectionData.GetTableCellStyle(0, 1),
                tableSectionData.GetTableCellStyle(0, 2)
            };

            var i1 = 0;
            // The header's style object is reused, so apart from the new gray background it
            // carries the header cell's settings. In this method only body cell row 0 column 0 is
            // restyled.
            tableCellStyle.BackgroundColor = new Autodesk.Revit.DB.Color(190, 190, 190);
            tableCellStyle.SetCellStyleOverrideOptions(options);

            tableSectionData.SetCellStyle(0, i1, tableCellStyle);
            i1++;
            #endregion
        }
        /// <summary>
        /// Needs at least seven fields, reordered as 2, 3, 4, 1, 5, 6, 0. The first displayed
        /// column, "Comprimento", shows totals and is formatted with UnitTypes.Meters and
        /// UnitTypes.MetersSymbol at 0.01 accuracy. "Sistema" and "Marca" are hidden. Every column
        /// is centered, because every left-align flag is false.
        /// </summary>
        public static void SetTubesScheduleFormatting(ViewSchedule view, List<ScheduleField> fields)
        {
            var query = new List<ScheduleField> { fields[2], fields[3], fields[4], fields[1], fields[5], fields[6], fields[0] };
            view.Definition.SetFieldOrder(query.Select(x => x.FieldId).ToList());


            string[] columnNameChanges = { "Comprimento", "Descrição", "Abreviação", "Diâmetro", "Fabricante", "Sistema", "Marca" };
            var isHiddenChanges = new[] { false, false, false, false, false, true, true };
            var isLeftextChanges = new[] { false, false, false, false, false, false, false };
            var widthChanges = new double[] { .08, .2, .07, .07, .07, 0, 0 };

            // Totals is set on the field object before the loop, which only changes headings,
            // visibility, alignment and width, so the setting stays.
            query[0].DisplayType = ScheduleFieldDisplayType.Totals;
            FormatOptions format = new FormatOptions(UnitTypes.Meters, UnitTypes.MetersSymbol);
            format.Accuracy = .01;
            query[0].SetFormatOptions(format);


            for (int i = 0; i < query.Count; i++)
            {
                query[i].ColumnHeading = columnNameChanges[i];
                query[i].HeadingOrientation = ScheduleHeadingOrientation.Horizontal;
                query[i].IsHidden = isHiddenChanges[i];
                query[i].HorizontalAlignment = isLeftextChanges[i] ? ScheduleHorizontalAlignment.Left : ScheduleHorizontalAlignment.Center;
                if (widthChanges[i] != 0) query[i].SheetColumnWidth = widthChanges[i];
            }

            #region
            TableData tableData = view.GetTableData();
            TableSectionData tableSectionData = tableData.GetSectionData(SectionType.Header);

            TableCellStyle tableCellStyle = tableSectionData.GetTableCellStyle(0, 0);
            TableCellStyleOverrideOptions options = tableCellStyle.GetCellStyleOverrideOptions();

            options.BackgroundColor = true;

            tableCellStyle.BackgroundColor = new Autodesk.Revit.DB.Color(7, 132, 188);
            tableCellStyle.SetCellStyleOverrideOptions(options);


            tableSectionData.SetCellStyle(0, 0, tableCellStyle);

            tableSectionData = tableData.GetSectionData(SectionType.Body);
            var tableCells = new List<TableCellStyle>
            {
                tableSectionData.GetTableCellStyle(0, 0),
                tableSectionData.GetTableCellStyle(0, 1),
                tableSectionData.GetTableCellStyle(0, 2),
                tableSectionData.GetTableCellStyle(0, 3),
                tableSectionData.GetTableCellStyle(0, 4)
            };

            var i1 = 0;
            // The list has five entries, so body columns 0 to 4 of row 0 turn gray and columns 5
            // and 6 keep their style.
            foreach (var i2 in tableCells)
            {
                tableCellStyle.BackgroundColor = new Autodesk.Revit.DB.Color(190, 190, 190);
                tableCellStyle.SetCellStyleOverrideOptions(options);

                tableSectionData.SetCellStyle(0, i1, tableCellStyle);
                i1++;
            }
            #endregion
        }
        /// <summary>
        /// A new view is needed unless a view whose name contains the given text already stores
        /// this room id in "ElleTor - ID da Vista". Views lacking the parameter never count as a
        /// match.
        /// </summary>
        public static bool ShouldAddNewView(int roomId, string name, Document doc)
        {
            // Contains is a case-sensitive substring test, so "Quarto" matches "Quarto 1" and
            // "Quarto 10" but not "quarto".
            var listView = new FilteredElementCollector(doc)
                .OfClass(typeof(View))
                .Cast<View>()
                .Where(x => x.Name.Contains(name)).ToList();

            var search = listView.Any(x =>
            {
                // A view without the parameter yields null and never matches. A view whose stored
                // integer equals roomId stops the search.
                var id = x.LookupParameter("ElleTor - ID da Vista")?.AsInteger();
                return id != null && id == roomId;
            });
            return !search;
        }
        /// <summary>
        /// Same test as ShouldAddNewView, but only over schedules and with the same "ElleTor - ID
        /// da Vista" parameter. It returns false when a schedule whose name contains the text
        /// already stores roomId.
        /// </summary>
        public static bool ShouldAddNewSchedule(int roomId, string name, Document doc)
        {
            var listView = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewSchedule))
                .Cast<ViewSchedule>()
                .Where(x => x.Name.Contains(name)).ToList();

            var search = listView.Any(x =>
            {
                var id = x.LookupParameter("ElleTor - ID da Vista")?.AsInteger();
                return id != null && id == roomId;
            });
            return !search;
        }
    }
}
