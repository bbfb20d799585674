/*
 * Creates Revit views for each checked room that holds elements: a cropped floor plan, a 3D
 * isometric view with a section box, and two sections across the room. Generate first finds the
 * view family types and a named template. It then commits a transaction that sets walls, roofs,
 * ceilings and floors to not room-bounding, and measures the elements in each room into a list of
 * CreateViewParameters. A second transaction builds, names, styles and filters the views, and the
 * finally block sets the saved room-bounding values back. GetRoomBoundaries and
 * GetRoomDistinctPoints supply the room's corner points, and ComputeCentroidOfElements supplies a
 * weighted centre; both are used to orient the sections.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using elletor.core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using RoomUtils = elletor.core.RoomUtils;

namespace elletor.core
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for this code, which is why
    /// Generate starts and commits its own three transactions.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class ViewsPerRooms
    {
        /// <summary>
        /// Returns false when the data context has no rooms or when view creation throws and is
        /// rolled back. Otherwise it returns true, including when no view was made, and each
        /// outcome shows a dialog.
        /// </summary>
        public static bool Generate(ViewPerRoomDataContext dataContext)
        {
            Document doc = dataContext.Document;
            List<CreateIsometricResult> results = new List<CreateIsometricResult>();
            // Each type is the first one of its view family found in the document. If none exists,
            // the value is null and making that kind of view throws inside the view transaction,
            // which rolls back every view.
            ViewFamilyType isometricType = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType))
              .Cast<ViewFamilyType>().FirstOrDefault(x => x.ViewFamily == ViewFamily.ThreeDimensional);
            ViewFamilyType planType = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType))
              .Cast<ViewFamilyType>().FirstOrDefault(x => x.ViewFamily == ViewFamily.FloorPlan);
            ViewFamilyType sectionType = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType))
              .Cast<ViewFamilyType>().FirstOrDefault(x => x.ViewFamily == ViewFamily.Section);
            // The template is matched by exact name and must be a template. When it is absent,
            // views are made without its parameters.
            View definedViewTemplateForPrefixes = new FilteredElementCollector(doc).OfClass(typeof(View))
              .Cast<View>().FirstOrDefault(v => v.Name.Equals("HIDRO - COMPLETO") && v.IsTemplate);
            // This counts every room in the data context, checked or not. If rooms exist but none
            // is checked, the method runs on and ends with the "no views" message.
            if (dataContext.Rooms.Count <= 0)
            {
                TaskDialog.Show("Aviso", "Não foram encontrados ambientes no projeto atual.");
                return false;
            }
            ElementMulticategoryFilter multiFilter = new ElementMulticategoryFilter(new List<BuiltInCategory>() { BuiltInCategory.OST_Walls, BuiltInCategory.OST_Roofs, BuiltInCategory.OST_Ceilings, BuiltInCategory.OST_Floors });
            List<Element> elements = new FilteredElementCollector(doc).WhereElementIsNotElementType().WherePasses(multiFilter).ToList();
            Dictionary<Element, int> roomBounding = new Dictionary<Element, int>();
            if (elements.Count > 0)
            {
                // Walls, roofs, ceilings and floors are set to not room-bounding in their own
                // committed transaction, before the rooms' contents and boundaries are read. Each
                // one's value is kept and set back once the views are made or have failed.
                using (Transaction t = new Transaction(doc, "Set wall room bounding"))
                {
                    t.Start();
                    foreach (Element selectedElement in elements)
                    {
                        try
                        {
                            // The original value is stored before it is overwritten so the finally
                            // block can restore it. If reading throws, for example on an element
                            // without this parameter, the element never enters the dictionary and
                            // is not restored.
                            roomBounding[selectedElement] = selectedElement.get_Parameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING).AsInteger();
                            selectedElement.get_Parameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING).Set(0);
                        }
                        catch (Exception ex)
                        {
                            TaskDialog.Show("Erro", ex.Message);
                        }
                    }
                    t.Commit();
                }
            }
            List<CreateViewParameters> roomsParameters = new List<CreateViewParameters>();
            // Only rooms the user checked are processed; the IsChecked test decides which ones.
            List<Autodesk.Revit.DB.Architecture.Room> rooms = dataContext.Rooms.Where(x => x.IsChecked == true).Select(x => x.Room).ToList();
            foreach (Autodesk.Revit.DB.Architecture.Room room in rooms)
            {
                // The four lists returned here are merged into one list that later decides which
                // elements stay visible in the room's views. Any list may be null, and a room with
                // no elements at all is skipped.
                var insideRoomElements = RoomUtils.GetElementsInsideRoom(room, true, true);
                List<Autodesk.Revit.DB.Element> elementsInsideRoom = new List<Autodesk.Revit.DB.Element>();
                if (insideRoomElements.Item1 != null)
                    elementsInsideRoom.AddRange(insideRoomElements.Item1);
                if (insideRoomElements.Item2 != null)
                    elementsInsideRoom.AddRange(insideRoomElements.Item2);
                if (insideRoomElements.Item3 != null)
                    elementsInsideRoom.AddRange(insideRoomElements.Item3);
                if (insideRoomElements.Item4 != null)
                    elementsInsideRoom.AddRange(insideRoomElements.Item4);
                if (elementsInsideRoom.Count < 1)
                    continue;
                IEnumerable<BoundingBoxXYZ> boundings = null;
                // When both IsHidraulic and IsElectric are set, the Item3 boxes overwrite the
                // Item1 boxes. When neither flag matches a non-null list, the room gets no views.
                if (dataContext.IsHidraulic && insideRoomElements.Item1 != null)
                    boundings = insideRoomElements.Item1.Select(element => element.get_BoundingBox(null));
                if (dataContext.IsElectric && insideRoomElements.Item3 != null)
                    boundings = insideRoomElements.Item3.Select(element => element.get_BoundingBox(null));
                if (boundings == null)
                    continue;
                List<XYZ> boundingXYZs = boundings.Select(x => x.Max).ToList();
                List<XYZ> boundingMinXYZs = boundings.Select(x => x.Min).ToList();
                // Average of the maximum corners and average of the minimum corners. For boxes
                // with max (2,2,2) and (4,4,4) and min (0,0,0) and (2,2,2), these are (3,3,3) and
                // (1,1,1).
                XYZ average = new XYZ(boundingXYZs.Average(x => x.X), boundingXYZs.Average(x => x.Y), boundingXYZs.Average(x => x.Z));
                XYZ averageMin = new XYZ(boundingMinXYZs.Average(x => x.X), boundingMinXYZs.Average(x => x.Y), boundingMinXYZs.Average(x => x.Z));
                // The midpoint of those two averages, (2,2,2) in the example above. The sections
                // fall back to it when ComputeCentroidOfElements returns null.
                XYZ averageBoundingBox = (average + averageMin) / 2;
                // The box is the union of all the chosen element boxes, and its top is raised by 3
                // / 4.572. Because 4.572 is a double, this is floating-point division, about
                // 0.656, not integer division.
                XYZ maxPoint = new XYZ(boundingXYZs.Max(x => x.X), boundingXYZs.Max(x => x.Y), boundingXYZs.Max(x => x.Z) + 3 / 4.572);
                XYZ minPoint = new XYZ(boundingMinXYZs.Min(x => x.X), boundingMinXYZs.Min(x => x.Y), boundingMinXYZs.Min(x => x.Z));
                BoundingBoxXYZ bounding = new BoundingBoxXYZ();
                bounding.Max = maxPoint;
                bounding.Min = minPoint;
                // roomBoundingBox is the room's own axis-aligned box, used for the plan crop and
                // the sections' height. boundingBox is the element union, used only by the
                // isometric view. roomID is kept as an int and turned back into an ElementId
                // later.
                roomsParameters.Add(new CreateViewParameters()
                {
                    boundingBox = bounding,
                    roomBoundingBox = room.get_BoundingBox(null),
                    elements = elementsInsideRoom,
                    name = room.Name,
                    average = averageBoundingBox,
                    roomID = room.Id.IntegerValue,
                    levelId = room.LevelId
                });
            }
            
            // All views for all rooms are made in this single transaction, so one failure discards
            // the whole run.
            using (Transaction trans = new Transaction(doc, "Create Room Views"))
            {
                trans.Start();
                try
                {
                    foreach (CreateViewParameters roomElements in roomsParameters)
                    {
                        // The slot index selects both the kind of view and its settings in
                        // ViewTemplates: 0 is the plan, 1 the isometric, 2 and 3 the two sections.
                        // ViewTemplates therefore needs at least four entries.
                        for (int type = 0; type < 4; type++)
                        {
                            if (!dataContext.ViewTemplates[type].IsChecked)
                                continue;
                            View view = null;
                            if (type == 0)
                            {
                                // The plan is created on the room's level, and the crop box must
                                // be active before its shape can be set.
                                view = ViewPlan.Create(doc, planType.Id, roomElements.levelId);
                                view.CropBoxVisible = true;
                                view.CropBoxActive = true;
                                ViewCropRegionShapeManager shapeManager = view.GetCropRegionShapeManager();
                                // The crop follows the room's axis-aligned extents rather than the
                                // element union box. For a room rotated in plan, the crop is
                                // therefore the enclosing upright rectangle.
                                CurveLoop cropRectangle = RoomUtils.GetBoundingBoxCurveLoop(roomElements.roomBoundingBox);

                                if (shapeManager.CanHaveShape)
                                    shapeManager.SetCropShape(cropRectangle);
                                else
                                    TaskDialog.Show("Aviso", "Não foi possível recortar a vista de planta");
                            }
                            else if (type == 1)
                            {

                                View3D isometric = View3D.CreateIsometric(doc, isometricType.Id);
                                // The isometric is clipped to the element union box with its
                                // raised top, not to the room's box.
                                isometric.SetSectionBox(roomElements.boundingBox);
                                view = isometric;
                            }
                            else if (type == 2)
                            {
                                var rb = roomElements.roomBoundingBox;
                                // The room is fetched again by id, and its boundary corners are
                                // fitted with a box by MathUtils.GetMinimumBoundingBox. The box's
                                // BasisX, BasisY, Min, Max and Size are then read in that box's
                                // own axes.
                                Room room = doc.GetElement(new ElementId(roomElements.roomID)) as Room;
                                var roomPoints = GetRoomDistinctPoints(room);
                                MathUtils.MinBoundingBoxResult minBoundingBox = MathUtils.GetMinimumBoundingBox(roomPoints);
                                // The room's elements are read again inside the transaction, and
                                // only the first list is passed on for the centroid.
                                var insideRoomElements = RoomUtils.GetElementsInsideRoom(room, true, true);
                                List<Autodesk.Revit.DB.Element> elementsInsideRoom = insideRoomElements.Item1;
                                // The centroid is weighted by each element's bounding-box volume.
                                // Without hydraulic elements, or with no volume, the centre of the
                                // room's elements stands in for it.
                                XYZ centroid = ComputeCentroidOfElements(elementsInsideRoom) ?? roomElements.average;
                             

                                // Expressing the centroid in the fitted box's axes lets it be
                                // compared directly with the box's Min and Max.
                                XYZ centroidInMinBBasis = MathUtils.TransformVectorToNewBasis(centroid, minBoundingBox.BasisX, minBoundingBox.BasisY, XYZ.BasisZ); 
                                var size = minBoundingBox.Size;
                                // When the box is longer along its X, the test asks whether the
                                // centroid is nearer Max.Y than Min.Y; otherwise it asks whether
                                // it is farther from Max.X than Min.X. Example: size (10,4), Min.Y
                                // 0, Max.Y 4 and centroid Y 3.5 give 0.5 < 3.5, so the flag is
                                // true.
                                bool invertZAxis = size.X > size.Y ? Math.Abs(centroidInMinBBasis.Y - minBoundingBox.Max.Y) < Math.Abs(centroidInMinBBasis.Y - minBoundingBox.Min.Y) : Math.Abs(centroidInMinBBasis.X - minBoundingBox.Max.X) > Math.Abs(centroidInMinBBasis.X - minBoundingBox.Min.X);
                                // Basis X lies along the longer side, so this section cuts
                                // lengthwise. Negating X also negates Z = X × Y, so the flag
                                // chooses which of the two opposite horizontal directions the
                                // section faces.
                                XYZ newBasisX = (size.X > size.Y ? minBoundingBox.BasisX : minBoundingBox.BasisY) * (invertZAxis ? -1 : 1);
                                XYZ newBasisY = XYZ.BasisZ;
                                XYZ newBasisZ = newBasisX.CrossProduct(newBasisY);

                                // With the origin at zero, the box's Min and Max are model
                                // coordinates projected onto the new axes. In those axes, X runs
                                // along the wall, Y is vertical and Z runs across the room.
                                Autodesk.Revit.DB.Transform newSectionBoxBasis = Autodesk.Revit.DB.Transform.Identity;
                                newSectionBoxBasis.Origin = XYZ.Zero;
                                newSectionBoxBasis.BasisX = newBasisX;
                                newSectionBoxBasis.BasisY = newBasisY;
                                newSectionBoxBasis.BasisZ = newBasisZ;

                                // The fitted box's plan corners are combined with the room box's
                                // bottom and top heights. They are then rewritten from the fitted
                                // basis into the section basis.
                                XYZ minSectionBbPoint = MathUtils.TransformVectorBetweenBasis(new XYZ(minBoundingBox.Min.X, minBoundingBox.Min.Y, rb.Min.Z), minBoundingBox.BasisX, minBoundingBox.BasisY, XYZ.BasisZ, newSectionBoxBasis.BasisX, newSectionBoxBasis.BasisY, newSectionBoxBasis.BasisZ);
                                XYZ maxSectionBbPoint = MathUtils.TransformVectorBetweenBasis(new XYZ(minBoundingBox.Max.X, minBoundingBox.Max.Y, rb.Max.Z), minBoundingBox.BasisX, minBoundingBox.BasisY, XYZ.BasisZ, newSectionBoxBasis.BasisX, newSectionBoxBasis.BasisY, newSectionBoxBasis.BasisZ);

                                // Encontrar os valores mínimos e máximos para formar a nova caixa ortogonal
                                XYZ realMinPoint = new XYZ(Math.Min(minSectionBbPoint.X, maxSectionBbPoint.X),
                                                           Math.Min(minSectionBbPoint.Y, maxSectionBbPoint.Y),
                                                           Math.Min(minSectionBbPoint.Z, maxSectionBbPoint.Z));
                                XYZ realMaxPoint = new XYZ(Math.Max(minSectionBbPoint.X, maxSectionBbPoint.X),
                                                           Math.Max(minSectionBbPoint.Y, maxSectionBbPoint.Y),
                                                           Math.Max(minSectionBbPoint.Z, maxSectionBbPoint.Z));
                                // Criar a caixa ortogonal
                                BoundingBoxXYZ sectionBox = new BoundingBoxXYZ
                                {
                                    Min = realMinPoint,
                                    Max = realMaxPoint,
                                    Transform = newSectionBoxBasis
                                };
                                // The section's depth along Z spans the fitted box's other
                                // horizontal extent, so the cut covers the whole room width.
                                ViewSection viewSection = ViewSection.CreateSection(doc, sectionType.Id, sectionBox);
                                view = viewSection;
                                if (dataContext.HideSectionsInPlan)
                                {
                                    // The flag only sets this parameter on the new section view.
                                    view.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE).Set(1);
                                }
                            }
                            else if (type == 3)
                            {
                                var rb = roomElements.roomBoundingBox;
                                Room room = doc.GetElement(new ElementId(roomElements.roomID)) as Room;
                                var roomPoints = GetRoomDistinctPoints(room);
                                MathUtils.MinBoundingBoxResult minBoundingBox = MathUtils.GetMinimumBoundingBox(roomPoints);
                                var insideRoomElements = RoomUtils.GetElementsInsideRoom(room, true, true);
                                List<Autodesk.Revit.DB.Element> elementsInsideRoom = insideRoomElements.Item1;
                                XYZ centroid = ComputeCentroidOfElements(elementsInsideRoom) ?? roomElements.average;

                                XYZ centroidInMinBBasis = MathUtils.TransformVectorToNewBasis(centroid, minBoundingBox.BasisX, minBoundingBox.BasisY, XYZ.BasisZ);
                                var size = minBoundingBox.Size;
                                bool invertZAxis = size.X > size.Y ? Math.Abs(centroidInMinBBasis.Y - minBoundingBox.Max.Y) < Math.Abs(centroidInMinBBasis.Y - minBoundingBox.Min.Y) : Math.Abs(centroidInMinBBasis.X - minBoundingBox.Max.X) > Math.Abs(centroidInMinBBasis.X - minBoundingBox.Min.X);
                                bool invertXAxis = false;
                                // Basis X here is the axis perpendicular to the one chosen in slot
                                // 2, giving a crosswise section. Because invertXAxis is fixed at
                                // false, the invertZAxis value computed above is not applied, and
                                // the facing comes from the cross product alone. When size.X
                                // equals size.Y, slots 2 and 3 both take BasisY and cut along the
                                // same axis.
                                XYZ newBasisX = (size.Y > size.X ? minBoundingBox.BasisX : minBoundingBox.BasisY) * (invertXAxis ? -1 : 1);
                                XYZ newBasisY = XYZ.BasisZ;
                                XYZ newBasisZ = newBasisX.CrossProduct(newBasisY);
                                Autodesk.Revit.DB.Transform newSectionBoxBasis = Autodesk.Revit.DB.Transform.Identity;
                                newSectionBoxBasis.Origin = XYZ.Zero;
                                newSectionBoxBasis.BasisX = newBasisX;
                                newSectionBoxBasis.BasisY = newBasisY;
                                newSectionBoxBasis.BasisZ = newBasisZ;

                                XYZ minSectionBbPoint = MathUtils.TransformVectorBetweenBasis(new XYZ(minBoundingBox.Min.X, minBoundingBox.Min.Y, rb.Min.Z), minBoundingBox.BasisX, minBoundingBox.BasisY, XYZ.BasisZ, newSectionBoxBasis.BasisX, newSectionBoxBasis.BasisY, newSectionBoxBasis.BasisZ);
                                XYZ maxSectionBbPoint = MathUtils.TransformVectorBetweenBasis(new XYZ(minBoundingBox.Max.X, minBoundingBox.Max.Y, rb.Max.Z), minBoundingBox.BasisX, minBoundingBox.BasisY, XYZ.BasisZ, newSectionBoxBasis.BasisX, newSectionBoxBasis.BasisY, newSectionBoxBasis.BasisZ);

                                // Encontrar os valores mínimos e máximos para formar a nova caixa ortogonal
                                XYZ realMinPoint = new XYZ(Math.Min(minSectionBbPoint.X, maxSectionBbPoint.X),
                                                           Math.Min(minSectionBbPoint.Y, maxSectionBbPoint.Y),
                                                           Math.Min(minSectionBbPoint.Z, maxSectionBbPoint.Z));
                                XYZ realMaxPoint = new XYZ(Math.Max(minSectionBbPoint.X, maxSectionBbPoint.X),
                                                           Math.Max(minSectionBbPoint.Y, maxSectionBbPoint.Y),
                                                           Math.Max(minSectionBbPoint.Z, maxSectionBbPoint.Z));

                                BoundingBoxXYZ sectionBox2 = new BoundingBoxXYZ
                                {
                                    Min = realMinPoint,
                                    Max = realMaxPoint,
                                    Transform = newSectionBoxBasis
                                };
                                ViewSection viewSection2 = ViewSection.CreateSection(doc, sectionType.Id, sectionBox2);
                                view = viewSection2;
                                if (dataContext.HideSectionsInPlan)
                                {
                                    view.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE).Set(1);
                                }
                            }
                            // Prefix and suffix are joined with " - " only when present. For
                            // example, prefix "P", room "Sala" and suffix "S" give "P - Sala - S",
                            // and with no prefix the result is "Sala - S".
                            string name = string.IsNullOrEmpty(dataContext.ViewTemplates[type].Prefix) ? roomElements.name : dataContext.ViewTemplates[type].Prefix + " - " + roomElements.name;
                            name = string.IsNullOrEmpty(dataContext.ViewTemplates[type].Suffix) ? name : name + " - " + dataContext.ViewTemplates[type].Suffix;
                            try
                            {
                                // Any exception from the rename lands in the catch, and a name
                                // already used by another view is the case it handles.
                                view.Name = name;
                            }
                            catch
                            {
                                // With ReplaceWithSameName set, the existing view with that name
                                // is deleted and the document regenerated before the rename is
                                // tried again. Otherwise ViewUtils.GetViewUniqueName supplies a
                                // different name.
                                if (dataContext.ReplaceWithSameName)
                                {
                                    View repeatedView = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views)
                                  .WhereElementIsNotElementType()
                                  .Cast<View>().FirstOrDefault(x => x.Name.Equals(name));
                                    doc.Delete(repeatedView.Id);
                                    doc.Regenerate();
                                    view.Name = name;
                                }
                                else
                                {
                                    view.Name = ViewUtils.GetViewUniqueName(name, doc);
                                }
                                
                            }
                            ;
                            view.Discipline = Autodesk.Revit.DB.ViewDiscipline.Coordination;

                            // ApplyViewTemplateParameters copies the template's parameter values
                            // once and does not link the view to the template. The scale is set
                            // after it, so the slot's ViewScale wins over the template's scale.
                            if (definedViewTemplateForPrefixes != null)
                                view.ApplyViewTemplateParameters(definedViewTemplateForPrefixes);
                            // The null-conditional skips views that have no scale parameter.
                            view.get_Parameter(BuiltInParameter.VIEW_SCALE)?.Set(dataContext.ViewTemplates[type].ViewScale);

                            // Some views reject a detail level change; that failure is ignored and
                            // the view is kept.
                            try
                            {
                                view.DetailLevel = ViewDetailLevel.Fine;
                            }
                            catch { }
                            try
                            {
                                // Every element visible in the new view that is not among the
                                // room's merged elements, and that can be hidden, becomes a
                                // candidate to hide. Matching is by Id against the whole room list
                                // for each element.
                                var elementsInView = ViewUtils.GetAllElementsInView(doc, view).Where(item => roomElements.elements.All(item2 => item2.Id != item.Id)).Where(x => x.CanBeHidden(view)).ToList();
                                List<ElementId> ids = new List<ElementId>();
                                Category elevationCategory = Category.GetCategory(doc, BuiltInCategory.OST_Elev);
                                foreach (var element in elementsInView)
                                {
                                    // Elements without a category and elevation markers are left
                                    // visible; everything else collected above is hidden.
                                    if (element?.Category?.Id != null)
                                    {
                                        if (element.Category.Id != elevationCategory.Id)
                                        {
                                            ids.Add(element.Id);
                                        }
                                    }
                                }
                                if (ids.Count > 0)
                                {
                                    view.HideElements(ids);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A hiding failure only shows a message, and the view is still
                                // added to the results.
                                TaskDialog.Show("Não foi possível esconder alguns elementos", ex.Message);
                            }
                            // RoomId packs the room id and slot together; for example, room 1234
                            // in slot 2 gives 12342.
                            results.Add(new CreateIsometricResult
                            {
                                RoomId = roomElements.roomID * 10 + type,
                                ShouldDelete = false,
                                View = view
                            });
                            
                        }
                    }
                    // Every result is created with ShouldDelete false, so this loop deletes
                    // nothing at present.
                    doc.Regenerate();
                    foreach (var result in results)
                    {
                        if (result.ShouldDelete)
                            doc.Delete(result.View.Id);
                    }
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    // Rolling back discards every view created in this run, not just the one that
                    // failed. The room-bounding values are set back below, so a failure leaves the
                    // document as it was before the command.
                    if (trans.HasStarted())
                        trans.RollBack();
                    TaskDialog dialog = new TaskDialog("Aviso");
                    dialog.MainInstruction = "Não foi possível utilizar a ferramenta. Entre em contato com a equipe ElleTor.";
                    dialog.MainContent = ex.Message;
                    dialog.Show();
                    return false;
                }
                finally
                {
                    // Whether the views were made or rolled back, the room-bounding values are
                    // set back.
                    using (Transaction t = new Transaction(doc, "Set wall room bounding"))
                    {
                        t.Start();
                        // Only elements whose original value was read are in the dictionary, so
                        // only those are set back.
                        foreach (var bounding in roomBounding)
                            bounding.Key.get_Parameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING).Set(bounding.Value);
                        t.Commit();
                    }
                }
                
            }

            // Every result is added with ShouldDelete false, so this count equals the number of
            // views created.
            if (results.Count(x => !x.ShouldDelete) == 0)
            {
                // Although no views were made, the method still returns true.
                TaskDialog.Show("Aviso", "Nenhuma vista foi gerada. Já existem vistas 3D no seu navegador atreladas a cada ambiente do seu projeto.");
                return true;
            }
            else
            {
                TaskDialog.Show("Sucesso", results.Count(x => !x.ShouldDelete).ToString() + " vista(s) por ambiente gerada(s) com sucesso.");
                return true;
            }
        }



        /// <summary>
        /// Returns one curve list per boundary loop, in the order Revit reports them, using default
        /// boundary options. A null result from Revit gives an empty list.
        /// </summary>
        private static List<List<Curve>> GetRoomBoundaries(Room room)
        {
            // Configurar opções para delimitadores de espaço
            SpatialElementBoundaryOptions opts = new SpatialElementBoundaryOptions();
            List<List<Curve>> boundaries = new List<List<Curve>>();

            // Obtém os delimitadores do ambiente
            IList<IList<BoundarySegment>> segments = room.GetBoundarySegments(opts);

            if (segments == null)
            {
                return boundaries; // Sem delimitadores encontrados
            }

            // Itera sobre os delimitadores e coleta as curvas
            foreach (IList<BoundarySegment> boundary in segments)
            {
                List<Curve> curves = new List<Curve>();

                foreach (BoundarySegment segment in boundary)
                {
                    Curve curve = segment.GetCurve();
                    curves.Add(curve);
                }

                boundaries.Add(curves);
            }

            return boundaries;
        }

        /// <summary>
        /// Consecutive segments share endpoints, so each corner appears twice before deduplication.
        /// The IsAlmostEqualTo scan keeps the first copy and preserves order, and it compares each
        /// point with all points kept so far. Only endpoints are taken, so the bulge of an arc
        /// segment is not included.
        /// </summary>
        private static List<XYZ> GetRoomDistinctPoints(Room room)
        {
            List<List<Curve>> boundariesList = GetRoomBoundaries(room);
            List<XYZ> distinctPoints = boundariesList
            .SelectMany(curves => curves) // Flatten the list of lists into a list of curves
            .SelectMany(curve =>
            {
                XYZ startPoint = curve.GetEndPoint(0);
                XYZ endPoint = curve.GetEndPoint(1);
                return new List<XYZ> { startPoint, endPoint };
            })
            .ToList();
            List<XYZ> uniquePoints = new List<XYZ>();

            foreach (var point in distinctPoints)
            {
                if (!uniquePoints.Any(otherPoint => point.IsAlmostEqualTo(otherPoint)))
                {
                    uniquePoints.Add(point);
                }
            }

            return uniquePoints;
        }


        /// <summary>
        /// Averages the centres of the element bounding boxes, weighted by box volume. For example,
        /// centre (0,0,0) with volume 1 and centre (4,0,0) with volume 3 give (12,0,0) / 4 =
        /// (3,0,0). A null or empty list, or boxes whose volumes sum to zero, give null. Elements
        /// with no bounding box are skipped, and a flat box weighs nothing.
        /// </summary>
        public static XYZ ComputeCentroidOfElements(List<Element> elements)
        {
            double totalVolume = 0;
            XYZ weightedSum = new XYZ(0, 0, 0);

            foreach (Element element in elements ?? new List<Element>())
            {
                BoundingBoxXYZ boundingBox = element.get_BoundingBox(null);

                if (boundingBox != null)
                {
                    // Calcula o volume aproximado baseado na bounding box (opcional)
                    double volume = (boundingBox.Max.X - boundingBox.Min.X) *
                                    (boundingBox.Max.Y - boundingBox.Min.Y) *
                                    (boundingBox.Max.Z - boundingBox.Min.Z);

                    // Calcula o centro da bounding box do elemento
                    XYZ elementCentroid = (boundingBox.Min + boundingBox.Max) * 0.5;

                    // Adiciona o peso do elemento baseado no volume
                    weightedSum += elementCentroid.Multiply(volume);

                    // Acumula o volume total
                    totalVolume += volume;
                }
            }

            // Se nenhum volume foi encontrado, retorna null
            return totalVolume.Equals(0) ? null : weightedSum.Divide(totalVolume);
        }
    }
}
