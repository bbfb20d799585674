/*
 * Replaces the first pipe fitting on each supply path of selected plumbing fixtures with a
 * matching transition or threaded fitting type, and resizes that path. For each model entry it
 * finds the fixture instances of the entry's type and asks HidraulicUtils for their upstream
 * paths. It then drops paths that start with a sloped pipe, re-types the first fitting of each
 * remaining path, sets its flip parameter from the flow direction, and writes the entry's DN to
 * the fixture and to the first pipe. All edits share one transaction, so any exception discards
 * every change and skips the summary dialog.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace elletor.core
{
    class AddBushings
    {
        /// <summary>
        /// Keys are substrings matched against the family name of the fitting already placed.
        /// Values are the replacement symbol written as "FamilyName:TypeName", the same form built
        /// from each loaded FamilySymbol when searching for it.
        /// </summary>
        static readonly Dictionary<string, string> FITTING_REPLACE_RULES = new Dictionary<string, string>
        {
            { 
                "Soldavel_Joelho", 
                "AF_Soldavel_Joelho 90 com Bucha de Latao:Standard" 
            },
            { 
                "Soldavel_Te", 
                "AF_Soldavel_Te com Bucha de Latao:Standard" 
            },
            { 
                "Aquatherm_Joelho", 
                "AQ_Aquatherm_Joelho 90 de Transicao:Standard" 
            },
            { 
                "Aquatherm_Te", 
                "AQ_Aquatherm_Te de Transicao:Standard" 
            },
            {
                "PPR_Joelho",
                "AQ_PPR_Joelho 90 Rosca Femea:Standard"
            },
            {
                "PPR_Te",
                "AQ_PPR_Te com Rosca Central Femea:Standard"
            }
        };


        /// <summary>
        /// Each entry's Element is compared by Id with the fixture instances' symbol Id. Dn is
        /// multiplied by 0.0032808399 (1/304.8), so it is read as millimetres and written in feet.
        /// </summary>
        public static void Execute(List<AddBushingsModel> model, UIDocument uiDocument)
        {
            Document document = uiDocument.Document;

            List<Element> newBushings = new List<Element>();

            // The transaction is started only just before the first type change, so if no fitting
            // qualifies nothing is started or committed.
            using (Transaction transaction = new Transaction(document, "Add bushings"))
            {
                try
                {
                    foreach (AddBushingsModel bushingData in model)
                    {
                        // Only instances of exactly this fixture type are gathered; an entry with
                        // no placed instances is skipped.
                        var fixtureInstances = new FilteredElementCollector(document)
                            .OfCategory(BuiltInCategory.OST_PlumbingFixtures)
                            .WhereElementIsNotElementType()
                            .Where(x => ((FamilyInstance)x).Symbol.Id.IntegerValue == bushingData.Element.Id.IntegerValue)
                            .ToList();
                        if (fixtureInstances.Count() == 0) continue;
                        // ElementsUpstream holds one element list per path and FinalSanitaryUnits
                        // one fixture per path, paired by index; everything below relies on index
                        // i meaning the same path in both lists.
                        var sanitaryUnits = HidraulicUtils.GetListElementUpstream(fixtureInstances, true);

                        // A reported error or a missing path list skips only this entry after
                        // showing the message; the other entries still run.
                        if (!string.IsNullOrEmpty(sanitaryUnits.ErrorMessage?.Message) || sanitaryUnits.ElementsUpstream == null)
                        {
                            ErrorMessage.Show(sanitaryUnits.ErrorMessage, uiDocument);
                            continue;
                        }

                        var validSanitaryUnits = sanitaryUnits.ElementsUpstream;
                        var finalSanitaryUnits = sanitaryUnits.FinalSanitaryUnits;

                        // Remove unwanted fixtures from paths
                        for (int i = validSanitaryUnits.Count - 1; i >= 0; i--)
                        {
                            // Both lists are trimmed by the same index so they stay aligned.
                            if (ShouldRemovePath(validSanitaryUnits[i]))
                            {
                                validSanitaryUnits.RemoveAt(i);
                                finalSanitaryUnits.RemoveAt(i);
                            }
                        }

                        // List of first fitting for each path
                        var firstFittings = new List<Element>();
                        // Every path adds exactly one slot, either its first pipe fitting or null,
                        // so firstFittings stays index-aligned with the two path lists.
                        foreach (var path in validSanitaryUnits)
                        {
                            if (path.Any(element => element.Category.Id == Category.GetCategory(document, BuiltInCategory.OST_PipeFitting).Id))
                                firstFittings.Add(path.First(element => element.Category.Id == Category.GetCategory(document, BuiltInCategory.OST_PipeFitting).Id));
                            else
                                firstFittings.Add(null);
                        }

                        // The target types are gathered once per entry and limited to those named
                        // in the rule values.
                        var fittingTypes = new FilteredElementCollector(document)
                            .OfCategory(BuiltInCategory.OST_PipeFitting)
                            .WhereElementIsElementType()
                            .ToElements()
                            .Where(element => FITTING_REPLACE_RULES.Values.Contains((element as Autodesk.Revit.DB.FamilySymbol).FamilyName + ":" + element.Name))
                            .ToList();

                        for (int i = 0; i < firstFittings.Count(); i++)
                        {
                            if (firstFittings[i] == null) continue;

                            Element firstFitting = firstFittings[i];
                            Family family = (firstFitting as Autodesk.Revit.DB.FamilyInstance).Symbol.Family;

                            // A fitting whose family name contains no rule key is left untouched.
                            // A fitting that is already a target family still contains its key
                            // (for example "AF_Soldavel_Joelho…" contains "Soldavel_Joelho"), so
                            // it is re-typed to the same type and its flip and DN are refreshed.
                            if (!FITTING_REPLACE_RULES.Keys.Any(key => family.Name.Contains(key))) continue;
                            var typeToReplace = FITTING_REPLACE_RULES.Keys.First(key => family.Name.Contains(key));
                            string newTypeName = FITTING_REPLACE_RULES[typeToReplace];
                            var newType = fittingTypes.FirstOrDefault(type => (type as Autodesk.Revit.DB.FamilySymbol)?.FamilyName + ":" + type.Name == newTypeName);

                            // A path is skipped when the replacement type is not loaded in the
                            // project.
                            if (newType == null) continue;

                            if (!transaction.HasStarted()) transaction.Start();
                            firstFitting.ChangeTypeId(newType.Id);

                            // The parameter is found by its display name, and the first name is
                            // preferred.
                            var flipParameter = GetParameter(firstFitting, "Inverter Sentido") ?? GetParameter(firstFitting, "Inverter Sentido da Bucha");
                            // The new type is applied before this check, so the flip is set on the
                            // new fitting.
                            bool mustBeInverted = BushingMustBeInverted(firstFitting);

                            if (mustBeInverted)
                            {
                                if (flipParameter != null && !flipParameter.IsReadOnly)
                                    flipParameter?.Set(1);
                            }
                            else
                            {
                                if (flipParameter != null && !flipParameter.IsReadOnly)
                                    flipParameter?.Set(0);
                            }

                            // The size writes have their own empty catch, so a failure here keeps
                            // the type change and flip. Example: Dn 25 gives 25 × 0.0032808399 ≈
                            // 0.0820 ft.
                            try
                            {
                                double newDnFeet = bushingData.Dn * 0.0032808399;

                                // Only the first of these names found on the fixture is set. Hot
                                // water is looked up separately, so both diameters can receive the
                                // same value.
                                var dnParam = finalSanitaryUnits[i].LookupParameter("DN") ?? finalSanitaryUnits[i].LookupParameter("Diâmetro Água Fria") ?? finalSanitaryUnits[i].LookupParameter("Diâmetro Ponto de Água") ?? finalSanitaryUnits[i].LookupParameter("DN AF");
                                if (dnParam != null && !dnParam.IsReadOnly) dnParam.Set(newDnFeet);

                                var dnHotParam = finalSanitaryUnits[i].LookupParameter("Diâmetro Água Quente") ?? finalSanitaryUnits[i].LookupParameter("DN AQ");
                                if (dnHotParam != null && !dnHotParam.IsReadOnly) dnHotParam.Set(newDnFeet);

                                // Only the first pipe on the path is resized. A path with no pipe
                                // throws here and the inner catch absorbs it.
                                validSanitaryUnits[i].First(x => x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves).get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM)?.Set(newDnFeet);
                            }
                            catch { }

                            // Counted only when the old family is not one of the target
                            // families, so fittings that already had a bushing are not counted again.
                            if (!FITTING_REPLACE_RULES.Values.Any(key => key.Split(':')[0] == family.Name)) newBushings.Add(firstFitting);
                        }
                    }

                    // The commit happens only when at least one fitting was re-typed.
                    if(transaction.HasStarted()) transaction.Commit();

                }
                catch
                {
                    // Returning here also skips the dialog and the usage record.
                    if(transaction.HasStarted()) transaction.RollBack();
                    return;
                }
            }

            TaskDialog.Show("Bucha de latão", newBushings.Count == 0 ? "Nenhuma bucha de latão adicionada" : $"{newBushings.Count} bucha(s) de latão adicionada(s)");
            UseInfo.AddToolUseInfo(ToolsCode.BuchaLatao.ToString());
        }

        /// <summary>
        /// Scans the parameters in order and returns the first one whose definition name matches
        /// exactly, or null.
        /// </summary>
        private static Parameter GetParameter(Element element, string parameterName)
        {
            foreach (Parameter p in element.Parameters)
            {
                if (p.Definition.Name == parameterName)
                    return p;
            }
            return null;
        }

        /// <summary>
        /// The X axis of the fitting's transform is compared with the flow direction. Example: 30°
        /// gives true, while 150° or exactly 90° gives false. A missing flow direction or a
        /// non-FamilyInstance returns false.
        /// </summary>
        internal static bool BushingMustBeInverted(Element bushing)
        {
            var flowDirection = PipeSystemUtils.GetFlowDirection(bushing);
            if (flowDirection == null) return false;
            var xAxis = (bushing as FamilyInstance)?.GetTransform().BasisX;
            var angleTo = xAxis?.AngleTo(flowDirection) * 180 / Math.PI;
            return angleTo != null && angleTo < 90;
        }

        /// <summary>
        /// A path is dropped only when its first element is a pipe whose ends differ in height by
        /// more than 0.16 ft (about 4.9 cm). A path starting with anything else, or an empty path,
        /// is kept.
        /// </summary>
        private static bool ShouldRemovePath(List<Element> elements)
        {
            if (elements.FirstOrDefault() is Autodesk.Revit.DB.Plumbing.Pipe pipe)
            {
                Curve curve = (pipe.Location as LocationCurve).Curve;
                var dz = Math.Abs(curve.GetEndPoint(0).Z - curve.GetEndPoint(1).Z);
                return dz > 0.16;
            }
            return false;
        }
    }
}
