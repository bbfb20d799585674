/*
 * Creates and manages Revit views. One helper makes a view name unique, two gather the elements
 * visible in a view, and two methods build a colour-coded isometric 3D "calculation" view: one by
 * pipe section, one by pressure. Both builders follow the same order: remove any earlier view
 * named defaultViewName, find the named view template or import it, create the isometric view and
 * clear its template in one transaction, then apply the template and per-element graphic overrides
 * in a second transaction. CreateSectionsView then adds text-note labels in a third transaction.
 * Unlisted elements are faded, and in the sections view they are also hidden where possible.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;


namespace elletor.core
{
    public class ViewUtils
    {
        /// <summary>
        /// Returns name unchanged if no view has it; otherwise it changes the name and checks
        /// again. A name ending in a digit has that digit incremented, so "Plan 3" becomes "Plan
        /// 4", and "Plan 9" becomes "Plan 10", whose last digit 0 then becomes 1 on the next clash.
        /// Any other name gets " 1", then " 2" and so on. For example, "Vista" becomes "Vista 1",
        /// and if that is taken, "Vista 2".
        /// </summary>
        public static string GetViewUniqueName(string name, Document doc)
        {
            int suffix = 1;
            // Limits the loop. The counter is decremented before the check, so at most 99 renames
            // are tried before the method gives up.
            int attemptsLeft = 100;

            // Names of every View element, view templates included, are read once into a list.
            // Views created later are not seen by the loop.
            var viewNames = new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().Select(x => x.Name).ToList();

            while (viewNames.Contains(name))
            {
                attemptsLeft--;
                // Fallback after too many clashes: " *" is appended and returned without checking
                // whether that name is free.
                if (attemptsLeft == 0) return name + " *";
                if (Char.IsDigit(name[name.Length - 1]))
                {
                    int lastDigit = Int32.Parse(name[name.Length - 1].ToString());
                    name = name.Remove(name.Length - 1) + (lastDigit + 1).ToString();
                }
                else { name = name + " " + suffix.ToString(); suffix++; }
            }
            return name;
        }

        /// <summary>
        /// The collector is scoped to view.Id, so it yields only elements visible in that view.
        /// </summary>
        public static List<Element> GetAllElementsInView(Document doc, View view)
            => new FilteredElementCollector(doc, view.Id).ToList();

        /// <summary>
        /// Keyed by the integer element id. Ids are unique within a document, so ToDictionary gets
        /// no duplicate keys. Element types are excluded before the category filter.
        /// </summary>
        public static Dictionary<int, Element> GetAllElementsInViewByCategory(Document doc, View view, BuiltInCategory category)
            => new FilteredElementCollector(doc, view.Id).WhereElementIsNotElementType().OfCategory(category).ToDictionary(e => e.Id.IntegerValue);

        #region Visualizador
        /// <summary>
        /// Both builders look up the previous calculation view by this name, and CreateSectionsView
        /// gives its new view this name.
        /// </summary>
        static string defaultViewName { get { return "ElleTor: Vista de cálculo"; } }

        /// <summary>
        /// Builds the sections view: pipes of each Section_Data are painted in a cycling colour,
        /// the other elements of each section keep their template look, and everything else in the
        /// view is faded and hidden where Revit allows. Finally, section end names are written as
        /// text notes.
        /// </summary>
        public static void CreateSectionsView(UIDocument uidoc, List<Section_Data> sections)
        {
            // Six-colour palette, taken in order per section and restarted after the sixth, so
            // section 7 gets the first colour again.
            List<Color> colors = new List<Color>()
            {
                new Color(34, 37, 77),
                new Color(30, 92, 168),
                new Color(144, 88, 159),
                new Color(236, 101, 162),
                new Color(243, 160, 180),
                new Color(250, 200, 200),
            };

            var doc = uidoc.Document;

            var viewFamilyType = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().FirstOrDefault(x => x.ViewFamily == ViewFamily.ThreeDimensional);
            View3D oldview3d = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().FirstOrDefault(x => x.Name.Equals(defaultViewName));

            if (oldview3d != null)
            {
                var oldview = uidoc.GetOpenUIViews().FirstOrDefault(x => x.ViewId == oldview3d.Id);
                if (oldview != null) oldview.Close();
                using (Transaction trans = new Transaction(doc, "Delete old view"))
                {
                    trans.Start();
                    doc.Delete(oldview3d.Id);
                    trans.Commit();
                }
            }

            View _otherview;
            try
            {
                // First throws when no template with this name exists; the catch then imports it.
                _otherview = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).Cast<View>().Where(x => x.IsTemplate).First(x => x.Name == "ElleTor - Visualizador de Calculo");
            }
            catch
            {
                string path;
                int rvtversion = RevitInfo.versionNum;
                // Steps back one version at a time until a template address answers or 2020 is
                // reached. path keeps the last address tried, which the import below uses.
                while (!ConnectionStatus.CheckUrlStatus(path = Properties.Settings.Default.templatesStorageUrl + @"templates/rte/" + rvtversion.ToString() + @"/ModeloSemLinha/ModeloSemLinhas.rvt") && rvtversion > 2020)
                    rvtversion--;
                // Imports the template from the last address tried and searches again. If the
                // import did not add the template, this First throws out of the method.
                ImportTemplate.ImportViewConfigTemplate(uidoc.Application, path, "ModeloSemLinha", "ElleTor - Visualizador de Calculo");
                _otherview = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).Cast<View>().Where(x => x.IsTemplate).First(x => x.Name == "ElleTor - Visualizador de Calculo");
            }

            if (viewFamilyType == null) return;

            // First solid fill pattern in the document. It is used by every override below, and
            // the method throws here if none exists.
            FillPatternElement solidFillPattern = new FilteredElementCollector(doc).OfClass(typeof(FillPatternElement)).Cast<FillPatternElement>().First(a => a.GetFillPattern().IsSolidFill);

            View3D iso = null;
            using (Transaction trans = new Transaction(doc, "Set Element Override"))
            {
                trans.Start();
                // The view is created and its template parameter set to the invalid id in one
                // committed transaction. Any failure while clearing the template is ignored.
                iso = View3D.CreateIsometric(doc, viewFamilyType.Id);
                try
                {
                    iso.get_Parameter(BuiltInParameter.VIEW_TEMPLATE).Set(new ElementId(-1));
                }
                catch { }
                trans.Commit();
            }

            if (iso == null) return;

            // Elements visible in the fresh view, gathered before the template is applied. These
            // are the candidates for hiding and fading.
            var viewelements = new FilteredElementCollector(doc, iso.Id).ToList();
            List<int> verifiedIDs = new List<int>();

            // Asks the UI to make the new view active.
            uidoc.RequestViewChange(iso);
            using (Transaction trans = new Transaction(doc, "Set Element Override"))
            {
                trans.Start();

                try
                {
                    // Renaming fails if the name is still taken. The failure is swallowed, and the
                    // view keeps the name Revit gave it.
                    iso.Name = defaultViewName;
                }
                catch (Exception)
                {
                }

                if (iso.CanModifyDetailLevel()) iso.DetailLevel = ViewDetailLevel.Fine;
                // The display style parameter is written as an integer enum value; HLR is hidden
                // line.
                if (iso.CanModifyDisplayStyle()) iso.get_Parameter(BuiltInParameter.MODEL_GRAPHICS_STYLE).Set((int)DisplayStyle.HLR);

                iso.ViewTemplateId = _otherview.Id;
                // Scale 50, i.e. 1:50.
                iso.Scale = 50;

                // A single settings object is refilled with each section's colour before that
                // section's pipes are overridden.
                OverrideGraphicSettings overrideColor = new OverrideGraphicSettings();
                Color sectionColor = new Color(254, 217, 15);

                OverrideGraphicSettings faded = new OverrideGraphicSettings();
                Color colorFaded = new Color(215, 215, 215);
                faded.SetProjectionLineColor(colorFaded);
                faded.SetCutLineColor(colorFaded);
                faded.SetSurfaceForegroundPatternId(solidFillPattern.Id);
                faded.SetSurfaceBackgroundPatternId(solidFillPattern.Id);
                // Faded look: pale grey lines and solid fills, halftone, 95 % surface
                // transparency.
                faded.SetHalftone(true);
                faded.SetSurfaceForegroundPatternColor(colorFaded);
                faded.SetSurfaceBackgroundPatternColor(colorFaded);
                faded.SetSurfaceTransparency(95);
                faded.SetCutBackgroundPatternColor(colorFaded);
                faded.SetCutForegroundPatternColor(colorFaded);

                int index = 0;
                foreach(var section in sections)
                {
                    sectionColor = colors[index];

                    overrideColor.SetProjectionLineColor(sectionColor);
                    overrideColor.SetCutLineColor(sectionColor);

                    overrideColor.SetSurfaceForegroundPatternId(solidFillPattern.Id);
                    overrideColor.SetSurfaceBackgroundPatternId(solidFillPattern.Id);
                    overrideColor.SetSurfaceForegroundPatternColor(sectionColor);
                    overrideColor.SetSurfaceBackgroundPatternColor(sectionColor);
                    overrideColor.SetCutBackgroundPatternColor(sectionColor);
                    overrideColor.SetCutForegroundPatternColor(sectionColor);

                    // Only Pipe elements get the section colour. Every element's id goes into
                    // verifiedIDs so that it is neither hidden nor faded below, and the
                    // sub-components of family instances are included as well.
                    foreach (var el in section.Elements)
                    {
                        if (el is Pipe)
                        {
                            iso.SetElementOverrides(el.Id, overrideColor);
                            verifiedIDs.Add(el.Id.IntegerValue);
                        }
                        else
                        {
                            verifiedIDs.Add(el.Id.IntegerValue);
                            if (el is FamilyInstance instance)
                            {
                                foreach (var c in instance.GetSubComponentIds()) { verifiedIDs.Add(c.IntegerValue); }
                            }
                        }
                    }

                    // Wraps the palette index. For example, with 8 sections the indices used are
                    // 0,1,2,3,4,5,0,1.
                    if (index == colors.Count - 1) index = 0;
                    else index++;
                }

                var hidearray = new List<ElementId>();
                // Each element not belonging to a section is faded. If it can be hidden, it is
                // also added to the hide list, so elements that cannot be hidden still show in
                // grey.
                foreach (var el in viewelements)
                    if (!verifiedIDs.Contains(el.Id.IntegerValue))
                    {
                        if (el.CanBeHidden(iso))
                        {
                            hidearray.Add(el.Id);
                        }
                        iso.SetElementOverrides(el.Id, faded);
                    }

                iso.HideElements(hidearray);
                trans.Commit();
                trans.Dispose();
            }

            //UI

            var textNoteTypeId = uidoc.Document.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);
            using (Transaction trans = new Transaction(uidoc.Document, "Creating a Text note"))
            {
                trans.Start();
                for (int i = 0; i < sections.Count; i++)
                {
                    // The connectors' First and Last are used as text positions for the section's
                    // ends.
                    var connectors = PipeSystemUtils.OuterMostConnectors(sections[i].Elements, null);

                    // Labels assume consecutive sections share ends. The first section gets labels
                    // at both ends, the later ones only at their last end. For example, names
                    // "A-B" then "B-C" give labels A, B and C. The text before the first '-' and
                    // after the last '-' is used; a name without '-' yields the whole name at both
                    // ends.
                    if (i == 0)
                    {
                        TextNote.Create(uidoc.Document, iso.Id, connectors.First(), sections[i].Name.Split('-').First(), textNoteTypeId);

                        TextNote.Create(uidoc.Document, iso.Id, connectors.Last(), sections[i].Name.Split('-').Last(), textNoteTypeId);

                    }
                    else
                    {
                        TextNote.Create(uidoc.Document, iso.Id, connectors.Last(), sections[i].Name.Split('-').Last(), textNoteTypeId);
                    }
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// Builds the pressure view: pipes in each SanitaryUnitMemorial are coloured by the
        /// downstream pressure parameter, each fixture (utPoint) by the number stored in its
        /// calculated loss coefficient, and elements upstream of no memorial are faded. Nothing is
        /// hidden here, and the view is not renamed.
        /// </summary>
        public static void CreatePressureView(UIDocument uidoc, List<SanitaryUnitMemorial> memorial)
        {
            Document doc = uidoc.Document;

            var viewFamilyType = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().FirstOrDefault(x => x.ViewFamily == ViewFamily.ThreeDimensional);
            View3D oldview3d = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().FirstOrDefault(x => x.Name.Equals(defaultViewName));

            if (oldview3d != null)
            {
                var oldview = uidoc.GetOpenUIViews().FirstOrDefault(x => x.ViewId == oldview3d.Id);
                if (oldview != null) oldview.Close();
                using (Transaction trans = new Transaction(doc, "Delete old view"))
                {
                    trans.Start();
                    doc.Delete(oldview3d.Id);
                    trans.Commit();
                }
            }

            View otherview;
            try
            {
                otherview = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).Cast<View>().Where(x => x.IsTemplate).First(x => x.Name == "ElleTor - Visualizador de Calculo");
            }
            catch
            {
                string path;
                // Same template fallback as in CreateSectionsView: it steps back one version at a
                // time until an address answers or 2020 is reached, and imports from the last
                // address tried.
                int rvtversion = RevitInfo.versionNum;
                while (!ConnectionStatus.CheckUrlStatus(path = Properties.Settings.Default.templatesStorageUrl + @"templates/rte/" + rvtversion.ToString() + @"/ModeloSemLinha/ModeloSemLinhas.rvt") && rvtversion > 2020)
                    rvtversion--;
                ImportTemplate.ImportViewConfigTemplate(uidoc.Application, path, "ModeloSemLinha", "ElleTor - Visualizador de Calculo");
                otherview = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).Cast<View>().Where(x => x.IsTemplate).First(x => x.Name == "ElleTor - Visualizador de Calculo");
            }

            var verifiedIDs = new List<int>();

            //ELEMENTOS INDIVIDUAIS PARA NÃO VERIFICAR QUANTO A PRESSÃO
            var elements = memorial.SelectMany(x => x.elementsUpstream.Select(a => a)).Distinct().ToList();
            foreach (var el in elements)
            {
                if (el is FamilyInstance)
                {
                    verifiedIDs.AddRange(((FamilyInstance)el).GetSubComponentIds().Select(x => x.IntegerValue).ToList());
                }
            }
            verifiedIDs.Distinct();

            View3D iso = null;
            // Without a 3D view family type, iso stays null and the method ends after the template
            // step.
            if (viewFamilyType != null)
            {

                using (Transaction trans = new Transaction(doc, "Set Element Override"))
                {
                    trans.Start();
                    iso = View3D.CreateIsometric(doc, viewFamilyType.Id);
                    try
                    {
                        iso.get_Parameter(BuiltInParameter.VIEW_TEMPLATE).Set(new ElementId(-1));
                    }
                    catch { }
                    trans.Commit();
                }
            }

            if (iso != null)
            {
                FillPatternElement solidFillPattern = new FilteredElementCollector(doc).OfClass(typeof(FillPatternElement)).Cast<FillPatternElement>().First(a => a.GetFillPattern().IsSolidFill);
                var viewElements = new FilteredElementCollector(doc, iso.Id).ToList();
                // Integer ids of every upstream element across all memorials, with duplicates
                // removed.
                var verifiedElementsIds = memorial.SelectMany(x => x.elementsUpstream.Select(y => y.Id.IntegerValue)).Distinct().ToList();

                // Asks the UI to make the new view active.
                uidoc.RequestViewChange(iso);


                using (Transaction trans = new Transaction(doc, "Set Element Override"))
                {

                    trans.Start();

                    if (iso.CanModifyDetailLevel()) iso.DetailLevel = ViewDetailLevel.Fine;
                    if (iso.CanModifyDisplayStyle()) iso.get_Parameter(BuiltInParameter.MODEL_GRAPHICS_STYLE).Set((int)DisplayStyle.HLR);

                    iso.ViewTemplateId = otherview.Id;

                    // Six colour overrides follow. The strong shades are for pipes and the light
                    // shades for fixtures, each in red, green and yellow.
                    OverrideGraphicSettings overrideGreen = new OverrideGraphicSettings();
                    Color mycolorGreen = new Color(0, 255, 0);
                    overrideGreen.SetProjectionLineColor(mycolorGreen);
                    overrideGreen.SetSurfaceForegroundPatternColor(mycolorGreen);
                    overrideGreen.SetSurfaceForegroundPatternId(solidFillPattern.Id);
                    overrideGreen.SetSurfaceBackgroundPatternId(solidFillPattern.Id);
                    overrideGreen.SetSurfaceBackgroundPatternColor(mycolorGreen);
                    overrideGreen.SetCutBackgroundPatternColor(mycolorGreen);
                    overrideGreen.SetCutForegroundPatternColor(mycolorGreen);

                    OverrideGraphicSettings overrideLGreen = new OverrideGraphicSettings();
                    Color mycolorLGreen = new Color(193, 255, 187);
                    overrideLGreen.SetProjectionLineColor(mycolorLGreen);
                    overrideLGreen.SetSurfaceForegroundPatternColor(mycolorLGreen);
                    overrideLGreen.SetSurfaceForegroundPatternId(solidFillPattern.Id);
                    overrideLGreen.SetSurfaceBackgroundPatternId(solidFillPattern.Id);
                    overrideLGreen.SetSurfaceBackgroundPatternColor(mycolorLGreen);
                    overrideLGreen.SetCutBackgroundPatternColor(mycolorLGreen);
                    overrideLGreen.SetCutForegroundPatternColor(mycolorLGreen);

                    OverrideGraphicSettings overrideRed = new OverrideGraphicSettings();
                    Color mycolorRed = new Color(250, 0, 15);
                    overrideRed.SetProjectionLineColor(mycolorRed);
                    overrideRed.SetSurfaceForegroundPatternColor(mycolorRed);
                    overrideRed.SetSurfaceBackgroundPatternColor(mycolorRed);
                    overrideRed.SetSurfaceForegroundPatternId(solidFillPattern.Id);
                    overrideRed.SetSurfaceBackgroundPatternId(solidFillPattern.Id);
                    overrideRed.SetCutBackgroundPatternColor(mycolorRed);
                    overrideRed.SetCutForegroundPatternColor(mycolorRed);

                    OverrideGraphicSettings overrideLRed = new OverrideGraphicSettings();
                    Color mycolorLRed = new Color(239, 170, 170);
                    overrideLRed.SetProjectionLineColor(mycolorLRed);
                    overrideLRed.SetSurfaceForegroundPatternColor(mycolorLRed);
                    overrideLRed.SetSurfaceBackgroundPatternColor(mycolorLRed);
                    overrideLRed.SetSurfaceForegroundPatternId(solidFillPattern.Id);
                    overrideLRed.SetSurfaceBackgroundPatternId(solidFillPattern.Id);
                    overrideLRed.SetCutBackgroundPatternColor(mycolorLRed);
                    overrideLRed.SetCutForegroundPatternColor(mycolorLRed);

                    OverrideGraphicSettings overrideYellow = new OverrideGraphicSettings();
                    Color mycolorYellow = new Color(254, 217, 15);
                    overrideYellow.SetProjectionLineColor(mycolorYellow);
                    overrideYellow.SetCutLineColor(mycolorYellow);
                    overrideYellow.SetSurfaceForegroundPatternId(solidFillPattern.Id);
                    overrideYellow.SetSurfaceBackgroundPatternId(solidFillPattern.Id);
                    overrideYellow.SetSurfaceForegroundPatternColor(mycolorYellow);
                    overrideYellow.SetSurfaceBackgroundPatternColor(mycolorYellow);
                    overrideYellow.SetCutBackgroundPatternColor(mycolorYellow);
                    overrideYellow.SetCutForegroundPatternColor(mycolorYellow);

                    OverrideGraphicSettings overrideLYellow = new OverrideGraphicSettings();
                    Color mycolorLYellow = new Color(247, 233, 138);
                    overrideLYellow.SetProjectionLineColor(mycolorLYellow);
                    overrideLYellow.SetCutLineColor(mycolorLYellow);
                    overrideLYellow.SetSurfaceForegroundPatternId(solidFillPattern.Id);
                    overrideLYellow.SetSurfaceBackgroundPatternId(solidFillPattern.Id);
                    overrideLYellow.SetSurfaceForegroundPatternColor(mycolorLYellow);
                    overrideLYellow.SetSurfaceBackgroundPatternColor(mycolorLYellow);
                    overrideLYellow.SetCutBackgroundPatternColor(mycolorLYellow);
                    overrideLYellow.SetCutForegroundPatternColor(mycolorLYellow);

                    // Faded look for elements outside any memorial: pale grey, halftone, 95 %
                    // transparency.
                    OverrideGraphicSettings overridePassed = new OverrideGraphicSettings();
                    Color mycolorPass = new Color(225, 225, 225);
                    overridePassed.SetProjectionLineColor(mycolorPass);
                    overridePassed.SetCutLineColor(mycolorPass);
                    overridePassed.SetSurfaceForegroundPatternId(solidFillPattern.Id);
                    overridePassed.SetSurfaceBackgroundPatternId(solidFillPattern.Id);
                    overridePassed.SetHalftone(true);
                    overridePassed.SetSurfaceForegroundPatternColor(mycolorPass);
                    overridePassed.SetSurfaceBackgroundPatternColor(mycolorPass);
                    overridePassed.SetSurfaceTransparency(95);
                    overridePassed.SetCutBackgroundPatternColor(mycolorPass);
                    overridePassed.SetCutForegroundPatternColor(mycolorPass);

                    // Fading runs before the pipe and fixture colours, so upstream elements never
                    // get it. A pipe listed in several memorials takes the colour set for it last.
                    foreach (var el in viewElements)
                    {
                        if (!verifiedElementsIds.Contains(el.Id.IntegerValue) && !verifiedIDs.Contains(el.Id.IntegerValue)) iso.SetElementOverrides(el.Id, overridePassed);
                    }

                    //PIPES
                    foreach (var mem in memorial)
                    {
                        foreach (var el in mem.pipes)
                        {

                            // LookupParameter yields null when the pipe has no such parameter; the
                            // ?. then gives null and the pipe is skipped.
                            double? pressure = el.LookupParameter("PRESSÃO JUSANTE (mca)")?.AsDouble();
                            if (pressure is null) continue;

                            // Thresholds: above 40 is red, above 1 up to 40 is green, and 1 or
                            // less is yellow. For example, 40 gives green and exactly 1 gives
                            // yellow.
                            if (pressure > 40) iso.SetElementOverrides(el.Id, overrideRed);
                            else if (pressure > 1) iso.SetElementOverrides(el.Id, overrideGreen);
                            else iso.SetElementOverrides(el.Id, overrideYellow);
                        }

                        //SAP

                        var wp = mem.utPoint.get_Parameter(BuiltInParameter.RBS_CALCULATED_LOSS_COEFFICIENT).AsString();

                        // Fixtures with an empty pressure value are skipped; any other text
                        // must parse as a number, or Double.Parse throws and the transaction is
                        // left uncommitted.
                        if (string.IsNullOrEmpty(wp)) continue;

                        // Double.Parse uses the current culture, so the decimal separator expected
                        // in the text follows the machine's settings.
                        double value = Double.Parse(wp);
                        // Fixture thresholds differ from pipes at 1: above 40 is light red, 1 up
                        // to 40 is light green, below 1 is light yellow. For example, 1 gives
                        // light green here, whereas a pipe at 1 is yellow. The fixture and its
                        // sub-components get the same colour.
                        if (value > 40)
                        {
                            iso.SetElementOverrides(mem.utPoint.Id, overrideLRed);
                            // In the red branch only, a failure while casting or colouring the
                            // sub-components is swallowed.
                            try { ((FamilyInstance)mem.utPoint).GetSubComponentIds().ToList().ForEach(x => iso.SetElementOverrides(x, overrideLRed)); } catch { }
                        }
                        else if (value >= 1)
                        {
                            iso.SetElementOverrides(mem.utPoint.Id, overrideLGreen);
                            ((FamilyInstance)mem.utPoint).GetSubComponentIds().ToList().ForEach(x => iso.SetElementOverrides(x, overrideLGreen));
                        }
                        else
                        {
                            iso.SetElementOverrides(mem.utPoint.Id, overrideLYellow);
                            ((FamilyInstance)mem.utPoint).GetSubComponentIds().ToList().ForEach(x => iso.SetElementOverrides(x, overrideLYellow));
                        }
                    }

                    // All overrides become visible together when this single transaction commits.
                    trans.Commit();
                    trans.Dispose();
                }
            }
        }
        #endregion
    }
}
