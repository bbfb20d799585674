/*
 * Builds per-room quantity schedules in a Revit document for plumbing and electrical elements.
 * Generate first makes sure two project parameters exist: an integer one on views and schedules,
 * and a text label on the MEP and generic categories listed below. It then walks each room,
 * collects the elements RoomUtils finds inside it, and fills parallel per-room lists of element
 * sets, titles and empty flags. After RoomUtils.SetRoomNameParameter receives those lists, one
 * transaction creates up to four schedules per room: pieces and pipes for plumbing, electrical
 * items and conduits for electrical. Each schedule is built by TryCreateSchedule and
 * GetScheduleFields, filtered on the room label and grouped. Schedules whose title clashed and
 * that RoomUtils.ShouldAddNewSchedule rejects are deleted at the end, and the rest get their
 * room's element id before commit.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace elletor.core
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class QuantitativePerRoom
    {
        /// <summary>
        /// Records one schedule created in the final transaction: the view, the room it belongs to,
        /// and whether it is deleted before commit because its title clashed and no new copy was
        /// allowed.
        /// </summary>
        public class CreateRoomScheduleResult
        {
            public bool ShouldDelete { get; set; }
            public ViewSchedule View { get; set; }
            /// <summary>
            /// The room's element id, written into the schedule's "ElleTor - ID da Vista" parameter
            /// when the entry is kept.
            /// </summary>
            public int RoomId { get; set; }
        }

        /// <summary>
        /// Returns false when there are no rooms, when a required schedulable field can't be found,
        /// or when an exception aborts the schedule transaction, and returns true otherwise. True
        /// is also returned when every schedule was a duplicate. hidro and electric switch the two
        /// disciplines independently; with both false, no schedule is made and the method still
        /// returns true after the notice.
        /// </summary>
        public static bool Generate(UIDocument uidoc, List<Room> rooms, bool hidro = true, bool electric = true)
        {
            var doc = uidoc.Document;

            // This is the empty-list check, and it runs before any parameter is created, so an
            // empty call leaves the document untouched.
            if (rooms.Count <= 0)
            {
                TaskDialog.Show("Aviso", "Não foram ancontrados ambientes no projeto atual.");
                return false;
            }

            // Configura os parâmetros necessários.
            var views = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).
                WhereElementIsNotElementType().Cast<View>().ToList();
            // The view parameter counts as present if any view already carries it. With no views
            // at all, Any is false and creation runs.
            var existsIdProjectParameter = views.Any(x => x.LookupParameter("ElleTor - ID da Vista") != null);

            if (!existsIdProjectParameter)
                using (Transaction transaction = new Transaction(doc, "Set Element Override"))
                {
                    transaction.Start();
                    // Bound to views and schedules so that each kept schedule can later hold its
                    // room's element id in the pass before commit.
                    ParametersUtils.CreateProjectParameter(doc, "ElleTor - ID da Vista",
                        new ParamGroup("Invalid"), "Invalido", true, new List<Category> { Category.GetCategory(doc, BuiltInCategory.OST_Views), Category.GetCategory(doc, BuiltInCategory.OST_Schedules) }, new ParamType("Integer"));
                    transaction.Commit();
                }

            var plumbingFixtures = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_PlumbingFixtures).
                WhereElementIsNotElementType().ToList();
            // Presence is probed only on plumbing fixture instances. With no such instances, Any
            // is false and the creation step below runs.
            var existsProjectParameter = plumbingFixtures.Any(x => x.LookupParameter("ElleTor - Ambiente ID") != null);
            // Category.GetCategory returns null for a category the document doesn't have; the
            // Where below drops those entries before binding.
            var categories = new List<BuiltInCategory>
            {
                BuiltInCategory.OST_PlumbingFixtures,
                BuiltInCategory.OST_PipeAccessory,
                BuiltInCategory.OST_PipeFitting,
                BuiltInCategory.OST_PipeCurves,
                BuiltInCategory.OST_FlexPipeCurves,
                BuiltInCategory.OST_CableTrayFitting,
                BuiltInCategory.OST_ConduitFitting,
                BuiltInCategory.OST_LightingFixtures,
                BuiltInCategory.OST_FireAlarmDevices,
                BuiltInCategory.OST_NurseCallDevices,
                BuiltInCategory.OST_DataDevices,
                BuiltInCategory.OST_LightingDevices,
                BuiltInCategory.OST_TelephoneDevices,
                BuiltInCategory.OST_CommunicationDevices,
                BuiltInCategory.OST_SecurityDevices,
                BuiltInCategory.OST_ElectricalFixtures,
                BuiltInCategory.OST_ElectricalEquipment,
                (BuiltInCategory)(-2000520),
                BuiltInCategory.OST_GenericModel,
                BuiltInCategory.OST_Conduit,
                BuiltInCategory.OST_CableTray,
            };

            // Stays false when the parameter already existed, which is why the next check also
            // tests existsProjectParameter.
            var isProjectParameterRegistered = false;

            if (!existsProjectParameter)
                using (var transaction = new Transaction(doc, "Create AmbientId project parameter"))
                {
                    transaction.Start();
                isProjectParameterRegistered = ParametersUtils.CreateProjectParameter(doc, "ElleTor - Ambiente ID",
                    new ParamGroup("Invalid"), "Invalido", true, categories.Select(x => Category.GetCategory(doc, x)).
                    Where(x => x != null).ToList(), new ParamType("Text"));
                    transaction.Commit();
                }

            var parameterId = 0;

            // The label's schedulable-field id is the shared parameter's definition id, found by
            // name among SharedParameterElement instances. If none matches, parameterId stays 0.
            if (isProjectParameterRegistered || existsProjectParameter)
            {
                var shared = new FilteredElementCollector(doc).WhereElementIsNotElementType();
                var parameter = shared.OfClass(typeof(SharedParameterElement))
                    .Cast<SharedParameterElement>().FirstOrDefault(x => x.GetDefinition().Name == "ElleTor - Ambiente ID");
                if (parameter != null)
                    parameterId = parameter.GetDefinition().Id.IntegerValue;
            }

            // Zero means no shared definition was found, so a fixed built-in parameter id serves
            // as the label field; GetScheduleFields then looks that id up.
            if (parameterId == 0)
                parameterId = -1001203;


            // The lists below run parallel to rooms. Each loop pass adds exactly one entry to
            // every one of them, null for a skipped discipline, so index i in the schedule loops
            // always refers to rooms[i].
            var roomsToGenerateTubes = new List<List<Element>>();
            var roomsToGenerateConduits = new List<List<Element>>();
            var roomsNumber = new List<string>();
            var roomsNames = new List<string>();
            var schedulesToGenerateTubesNames = new List<string>();
            var schedulesToGenerateConduitsNames = new List<string>();
            var schedulesToGenerateConduits = new List<string>();
            var schedulesToGenerateNames = new List<string>();
            // Collects every schedule created in the transaction, kept or marked for deletion, for
            // the final pass before commit.
            var createScheduleResult = new List<CreateRoomScheduleResult>();

            var pipeCurvesId = Category.GetCategory(doc, BuiltInCategory.OST_PipeCurves).Id;
            var conduitId = Category.GetCategory(doc, BuiltInCategory.OST_Conduit).Id;
            var genericModelId = Category.GetCategory(doc, BuiltInCategory.OST_GenericModel).Id;

            // Raw schedulable-field parameter ids. Their order fixes the indices into the returned
            // field lists that the filters and groupings below rely on.
            int[] schedulableFieldsIdsForPipes = { -1140362, -1152353, -1010106 };
            int[] schedulableFieldsIdsForPipesConduit = { -1140225, -1004005, -1010103, -1010109, -1010108 };
            int[] schedulableFieldsIdsForElectric = { -1004005 };

            // Passed first to GetScheduleFields, so index 0 of every field list is the room label
            // field that the room filters compare with roomsNames.
            int[] roomLabelFieldIds = { parameterId };

            // Per-room flags; a true value makes TryCreateSchedule skip that room's schedules for
            // the discipline.
            var isEmptyHidro = new List<bool>();
            var isEmptyElectric = new List<bool>();

            foreach (var room in rooms)
            {
                // The result exposes PlumbingItems, Pipes, ElectricalsGeneric and Electricals, and
                // any of them may be null; the checks below treat null as none.
                var elementsInRoom = RoomUtils.GetElementsInsideRoom(room, true, true);

                var hidroEmpty = false;
                var electricEmpty = false;

                // A discipline that is off counts as empty, so the room's elements of that kind are
                // neither labelled nor scheduled.
                if (!hidro || elementsInRoom.PlumbingItems == null && elementsInRoom.Pipes == null)
                    hidroEmpty = true;

                if (!electric || elementsInRoom.ElectricalsGeneric == null && elementsInRoom.Electricals == null)
                    electricEmpty = true;


                // A room with neither discipline gets nulls and true flags in every list, which
                // keeps the indices aligned. Its name and number are never read.
                if (electricEmpty && hidroEmpty)
                {
                    roomsToGenerateTubes.Add(null);
                    roomsToGenerateConduits.Add(null);
                    roomsNames.Add(null);
                    roomsNumber.Add(null);
                    schedulesToGenerateTubesNames.Add(null);
                    schedulesToGenerateConduitsNames.Add(null);
                    schedulesToGenerateConduits.Add(null);
                    schedulesToGenerateNames.Add(null);
                    isEmptyHidro.Add(true);
                    isEmptyElectric.Add(true);

                    continue;
                }

                // Example: number "101", name "Cozinha" on level "Térreo" gives the roomsNames
                // entry "Cozinha - Térreo" and titles such as "Quantitativo de peças - Cozinha -
                // Térreo - 101". Last() reads the entries just added for this room.
                roomsNumber.Add(room.get_Parameter(BuiltInParameter.ROOM_NUMBER).AsString());
                roomsNames.Add(room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString() + " - " + room.get_Parameter(BuiltInParameter.ROOM_LEVEL_NAME).AsString());

                if (!electricEmpty)
                {
                    //tab elétrica
                    var electricalElementsForConduitSchedules = new List<Element>();
                    
                    if (elementsInRoom.ElectricalsGeneric != null)
                        electricalElementsForConduitSchedules.AddRange(elementsInRoom.ElectricalsGeneric);

                    if (elementsInRoom.Electricals != null)
                        electricalElementsForConduitSchedules.AddRange(elementsInRoom.Electricals);

                    // Electrical-item and conduit titles; both schedules draw on the single
                    // combined element list built above.
                    schedulesToGenerateConduitsNames.Add($"Quantitativo elétrico - {roomsNames.Last()} - {roomsNumber.Last()}");

                    schedulesToGenerateConduits.Add($"Quantitativo conduíte - {roomsNames.Last()} - {roomsNumber.Last()}");

                    isEmptyElectric.Add(false);
                    roomsToGenerateConduits.Add(electricalElementsForConduitSchedules);
                }
                else
                {
                    schedulesToGenerateConduitsNames.Add(null);
                    schedulesToGenerateConduits.Add(null);
                    isEmptyElectric.Add(true);
                    roomsToGenerateConduits.Add(null);
                }

                if (!hidroEmpty)
                {
                    //tab hidráulica
                    var hidroElementsForSchedules = new List<Element>();

                    if (elementsInRoom.PlumbingItems != null)
                        hidroElementsForSchedules.AddRange(elementsInRoom.PlumbingItems);

                    if (elementsInRoom.Pipes != null)
                        hidroElementsForSchedules.AddRange(elementsInRoom.Pipes);

                    // schedulesToGenerateTubesNames holds the pieces title and
                    // schedulesToGenerateNames the pipes title, and the loops below use them in
                    // that pairing.
                    schedulesToGenerateTubesNames.Add($"Quantitativo de peças - {roomsNames.Last()} - {roomsNumber.Last()}");

                    schedulesToGenerateNames.Add($"Quantitativo de tubos - {roomsNames.Last()} - {roomsNumber.Last()}");

                    isEmptyHidro.Add(false);
                    roomsToGenerateTubes.Add(hidroElementsForSchedules);
                }
                else
                {
                    schedulesToGenerateTubesNames.Add(null);
                    schedulesToGenerateNames.Add(null);
                    isEmptyHidro.Add(true);
                    roomsToGenerateTubes.Add(null);
                }
            }

            // Each schedule below filters its label field against the same roomsNames strings
            // passed here, so the two must stay consistent.
            RoomUtils.SetRoomNameParameter(roomsToGenerateTubes, roomsToGenerateConduits, roomsNames, isEmptyHidro, isEmptyElectric);
            
            try
            {
                // All schedule creation, deletion and id tagging share this one transaction. An
                // early return false or an exception leaves it uncommitted, and disposing a
                // started Revit transaction rolls it back, so none of this run's schedules remain.
                using (Transaction transaction = new Transaction(doc, "Set Element Override"))
                {
                    transaction.Start();

                    if (hidro)
                    {
                        // Pieces schedules are multi-category. The field layout from
                        // GetScheduleFields with paramsNumber 6 is: 0 room label, 1–3 the three
                        // ids in schedulableFieldsIdsForPipes, 4 description, 5 system type.
                        for (int i = 0; i < rooms.Count; i++)
                        {
                            if (TryCreateSchedule(rooms[i], isEmptyHidro[i], doc, schedulesToGenerateTubesNames[i], createScheduleResult, out var schedule, ElementId.InvalidElementId))
                                continue;

                            // A null result means fewer fields than paramsNumber were selected,
                            // and the method returns false inside the open transaction.
                            var scheduleFields = GetScheduleFields(schedule, roomLabelFieldIds, schedulableFieldsIdsForPipes, doc, 6, false, false);
                            if (scheduleFields == null)
                                return false;

                            // Drops rows whose field 1 equals the pipe category id, since pipes
                            // get their own schedule in the next loop. Field 0 must equal the room
                            // name exactly.
                            schedule.Definition.AddFilter(new ScheduleFilter(scheduleFields[1].FieldId, ScheduleFilterType.NotEqual, pipeCurvesId));
                            schedule.Definition.AddFilter(new ScheduleFilter(scheduleFields[0].FieldId, ScheduleFilterType.Equal, roomsNames[i]));
                            // With IsItemized false, rows with identical values are combined into
                            // one.
                            schedule.Definition.IsItemized = false;

                            // Groups by system type (field 5) and then by description (field 4);
                            // the boolean list is passed to SetScheduleGrouping in the same order.
                            RoomUtils.SetScheduleGrouping(schedule, new List<ScheduleFieldId>() {
                                scheduleFields[5].FieldId,
                                scheduleFields[4].FieldId,
                            }, new List<bool> { true, false });

                            RoomUtils.SetScheduleFormatting(schedule, scheduleFields);

                            createScheduleResult.Add(new CreateRoomScheduleResult { RoomId = rooms[i].Id.IntegerValue, ShouldDelete = false, View = schedule });
                        }

                        // Pipe schedules are limited to the pipe category. paramsNumber 7 with
                        // isTube true gives: 0 room label, 1–5 the ids in
                        // schedulableFieldsIdsForPipesConduit, 6 system type; no description field
                        // is added.
                        for (int i = 0; i < rooms.Count; i++)
                        {
                            if (TryCreateSchedule(rooms[i], isEmptyHidro[i], doc, schedulesToGenerateNames[i], createScheduleResult, out var schedule, Category.GetCategory(doc, BuiltInCategory.OST_PipeCurves).Id))
                                continue;

                            var scheduleFields = GetScheduleFields(schedule, roomLabelFieldIds, schedulableFieldsIdsForPipesConduit, doc, 7, true, false);
                            if (scheduleFields == null)
                                return false;

                            schedule.Definition.AddFilter(new ScheduleFilter(scheduleFields[0].FieldId, ScheduleFilterType.Equal, roomsNames[i]));
                            schedule.Definition.IsItemized = false;

                            // Groups by system type (field 6) and then by field 1.
                            RoomUtils.SetScheduleGrouping(schedule, new List<ScheduleFieldId>() {
                                scheduleFields[6].FieldId,
                                scheduleFields[1].FieldId,
                            }, new List<bool> { true, false });

                            // SetTubesScheduleFormatting is used here instead of
                            // SetScheduleFormatting, matching the seven-field layout.
                            RoomUtils.SetTubesScheduleFormatting(schedule, scheduleFields);

                            createScheduleResult.Add(new CreateRoomScheduleResult { RoomId = rooms[i].Id.IntegerValue, ShouldDelete = false, View = schedule });
                        }
                    }

                    if (electric)
                    {
                        // Electrical item schedules reuse the pipe-piece field ids, but isElectric
                        // picks the "QUAVERIO: Descrição" field for index 4.
                        for (int i = 0; i < rooms.Count; i++)
                        {
                            if (TryCreateSchedule(rooms[i], isEmptyElectric[i], doc, schedulesToGenerateConduitsNames[i], createScheduleResult, out var schedule, ElementId.InvalidElementId))
                                continue;

                            var scheduleFields = GetScheduleFields(schedule, roomLabelFieldIds, schedulableFieldsIdsForPipes, doc, 6, false, true);
                            if (scheduleFields == null)
                                return false;

                            // Uses BeginsWith rather than Equal on the room label. Rows whose
                            // field 1 matches the conduit or generic model category id are
                            // dropped, since conduits get their own schedule next. Both grouping
                            // flags are false here, unlike in the plumbing schedules.
                            schedule.Definition.AddFilter(new ScheduleFilter(scheduleFields[0].FieldId, ScheduleFilterType.BeginsWith, roomsNames[i]));
                            schedule.Definition.AddFilter(new ScheduleFilter(scheduleFields[1].FieldId, ScheduleFilterType.NotEqual, conduitId));
                            schedule.Definition.AddFilter(new ScheduleFilter(scheduleFields[1].FieldId, ScheduleFilterType.NotEqual, genericModelId));
                            schedule.Definition.IsItemized = false;

                            RoomUtils.SetScheduleGrouping(schedule, new List<ScheduleFieldId>() {
                                scheduleFields[5].FieldId,
                                scheduleFields[4].FieldId,
                            }, new List<bool> { false, false });

                            RoomUtils.SetScheduleFormatting(schedule, scheduleFields);

                            createScheduleResult.Add(new CreateRoomScheduleResult { RoomId = rooms[i].Id.IntegerValue, ShouldDelete = false, View = schedule });
                        }

                        // Conduit schedules mirror the pipe schedules, using the conduit category
                        // and the schedulesToGenerateConduits titles.
                        for (int i = 0; i < rooms.Count; i++)
                        {
                            if (TryCreateSchedule(rooms[i], isEmptyElectric[i], doc, schedulesToGenerateConduits[i], createScheduleResult, out var schedule, Category.GetCategory(doc, BuiltInCategory.OST_Conduit).Id))
                                continue;

                            var scheduleFields = GetScheduleFields(schedule, roomLabelFieldIds, schedulableFieldsIdsForPipesConduit, doc, 7, true, false);
                            if (scheduleFields == null)
                                return false;

                            schedule.Definition.AddFilter(new ScheduleFilter(scheduleFields[0].FieldId, ScheduleFilterType.Equal, roomsNames[i]));
                            schedule.Definition.IsItemized = false;

                            RoomUtils.SetScheduleGrouping(schedule, new List<ScheduleFieldId>() {
                                scheduleFields[6].FieldId,
                                scheduleFields[1].FieldId,
                            }, new List<bool> { true, false });

                            RoomUtils.SetTubesScheduleFormatting(schedule, scheduleFields);

                            createScheduleResult.Add(new CreateRoomScheduleResult { RoomId = rooms[i].Id.IntegerValue, ShouldDelete = false, View = schedule });
                        }
                    }


                    doc.Regenerate();

                    // Entries marked ShouldDelete came from TryCreateSchedule after a title clash
                    // and are removed. Every kept schedule gets its room's element id in "ElleTor
                    // - ID da Vista", and the ?. skips schedules that lack that parameter.
                    foreach (var result in createScheduleResult)
                    {
                        if (result.ShouldDelete)
                            doc.Delete(result.View.Id);
                        else
                            result.View.LookupParameter("ElleTor - ID da Vista")?.Set(result.RoomId);
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the schedule work, including First finding no matching field
                // in GetScheduleFields, lands here. The using block has already disposed, and so
                // rolled back, the transaction by the time the message is shown.
                TaskDialog.Show("Erro", ex.Message);
                return false;
            }


            // Only kept schedules count. Example: two rooms whose four titles all clash and are
            // rejected give four ShouldDelete entries and zero kept, so the notice shows and true
            // is still returned.
            if (createScheduleResult.Count(x => !x.ShouldDelete) == 0)
            {
                TaskDialog.Show("Aviso", "Nenhum quantitativo foi gerado. Já existem tabelas no seu navegador atreladas aos ambientes selecionados.");
                return true;
            }

            TaskDialog.Show("Sucesso", createScheduleResult.Count(x => !x.ShouldDelete) + " quantitativo(s) por ambiente gerado(s) com sucesso.");

            return true;
        }

        /// <summary>
        /// Returns true when the caller should skip this schedule. On false, schedule is a
        /// named, new schedule ready for fields.
        /// </summary>
        private static bool TryCreateSchedule(Room room, bool isEmptyRoom, Document doc, string scheduleName, List<CreateRoomScheduleResult> createScheduleResult, out ViewSchedule schedule, ElementId id)
        {
            // A null title comes from the parallel lists for a discipline the room lacks. On this
            // path schedule is null and nothing is created.
            if (isEmptyRoom || scheduleName == null)
            {
                schedule = null;
                return true;
            }

            // InvalidElementId makes a multi-category schedule, while a category id limits it to
            // that category. The schedule exists in the document from here on, even when the
            // method returns true below.
            schedule = ViewSchedule.CreateSchedule(doc, id);

            try
            {
                // Revit throws when a view name is already in use, which leads to the catch.
                schedule.Name = scheduleName;
            }
            catch
            {
                // When RoomUtils.ShouldAddNewSchedule allows it, a unique variant of the title
                // from ViewUtils.GetViewUniqueName is used. Otherwise the new schedule is queued
                // for deletion and skipped, so no second schedule with this title is kept.
                if (RoomUtils.ShouldAddNewSchedule(room.Id.IntegerValue, scheduleName, doc))
                    schedule.Name = ViewUtils.GetViewUniqueName(scheduleName, doc);
                else
                {
                    createScheduleResult.Add(new CreateRoomScheduleResult { RoomId = room.Id.IntegerValue, ShouldDelete = true, View = schedule });
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds fields to the schedule and returns them in selection order: every id in
        /// schedulableFieldsIds, every id in schedulableConduitFieldsIds, a description unless
        /// isTube, then a system-type field. Generate passes the room label id as the first array,
        /// so index 0 is the label. First throws when an id is absent, and that exception reaches
        /// the caller.
        /// </summary>
        private static List<ScheduleField> GetScheduleFields(ViewSchedule schedule, int[] schedulableFieldsIds, int[] schedulableConduitFieldsIds, Document doc, int paramsNumber, bool isTube, bool isElectric = false)
        {
            var selectedFields = new List<SchedulableField>();
            var schedulableFields = schedule.Definition.GetSchedulableFields().ToList();

            foreach (var id in schedulableFieldsIds)
                selectedFields.Add(schedulableFields.First(x => x.ParameterId.IntegerValue.Equals(id)));

            foreach (var id in schedulableConduitFieldsIds)
                selectedFields.Add(schedulableFields.First(x => x.ParameterId.IntegerValue.Equals(id)));

            // The description is looked up by name: "QUAVERIO: Descrição" for electric and
            // "ElleTor: Descrição" otherwise. If First throws because no field has that name, the
            // field with a fixed built-in id is added instead.
            if (!isTube)
            {
                try
                {
                    if (isElectric)
                        selectedFields.Add(schedulableFields.First(x => x.GetName(doc).Equals("QUAVERIO: Descrição")));
                    else
                        selectedFields.Add(schedulableFields.First(x => x.GetName(doc).Equals("ElleTor: Descrição")));
                }
                catch
                {
                    selectedFields.Add(schedulableFields.First(x => x.ParameterId.IntegerValue.Equals(-1010103)));
                }
            }

            // System type falls back in three steps: the named "ElleTor: Tipo de sistema" field,
            // then one fixed id, then another. If the last lookup also fails, the exception
            // propagates.
            try
            {
                selectedFields.Add(schedulableFields.First(x => x.GetName(doc).Equals("ElleTor: Tipo de sistema")));
            }
            catch
            {
                try
                {
                    selectedFields.Add(schedulableFields.First(x => x.ParameterId.IntegerValue.Equals(-1140325)));
                }
                catch
                {
                    selectedFields.Add(schedulableFields.First(x => x.ParameterId.IntegerValue.Equals(-1002050)));
                }
            }

            // paramsNumber is the count Generate expects: 6 with a description, 7 for the tube
            // layouts. With fewer, a dialog is shown and null is returned, which Generate turns
            // into return false.
            if (selectedFields.Count < paramsNumber)
            {
                TaskDialog.Show("Erro", "Não foi possível encontrar os parâmetros para criar a tabela. Acesse a documentação no site para descobrir quais parâmetros são necessários para utilizar a ferramenta de quantitativo por ambiente.");
                return null;
            }

            var fields = new List<ScheduleField>();

            // A field that AddField rejects is skipped silently. The returned list then has fewer
            // entries than selectedFields, and every position after the skipped one moves down by
            // one.
            foreach (var selectedField in selectedFields)
            {
                try
                {
                    fields.Add(schedule.Definition.AddField(selectedField));
                }
                catch { }
            }

            return fields;
        }
        /// <summary>
        /// Selects fields by the given parameter ids only, adds each one the schedule accepts and
        /// returns them in order. First throws for an id the schedule doesn't offer.
        /// </summary>
        private static List<ScheduleField> GetScheduleFields(ViewSchedule schedule, int[] schedulableFieldsIds, Document doc)
        {
            var selectedFields = new List<SchedulableField>();
            var schedulableFields = schedule.Definition.GetSchedulableFields().ToList();

            foreach (var id in schedulableFieldsIds)
                selectedFields.Add(schedulableFields.First(x => x.ParameterId.IntegerValue.Equals(id)));

            var fields = new List<ScheduleField>();

            foreach (var selectedField in selectedFields)
            {
                try
                {
                    fields.Add(schedule.Definition.AddField(selectedField));
                }
                catch { }
            }

            return fields;
        }

        /// <summary>
        /// Works like the id variant, but compares each string exactly and case-sensitively with
        /// the field's GetName(doc) result.
        /// </summary>
        private static List<ScheduleField> GetScheduleFields(ViewSchedule schedule, List<string> schedulableFieldsIds, Document doc)
        {
            var selectedFields = new List<SchedulableField>();
            var schedulableFields = schedule.Definition.GetSchedulableFields().ToList();

            foreach (var name in schedulableFieldsIds)
                selectedFields.Add(schedulableFields.First(x => x.GetName(doc) == name));

            var fields = new List<ScheduleField>();

            foreach (var selectedField in selectedFields)
            {
                try
                {
                    fields.Add(schedule.Definition.AddField(selectedField));
                }
                catch { }
            }

            return fields;
        }
    }
}
