/*
 * Builds a plumbing bill of materials from a Revit document by running one
 * FilteredElementCollector query per group (sheets, supply, sewer and rainwater pipes and
 * fittings, valves, pumps, fixtures, reservoirs, pools) and filling the matching lists of an
 * AllElementsToReport. Each group is chosen by a prefix at the start of a family or type name.
 * Pipes are handled type by type: TypeHasInstances keeps pipe types that have tagged instances,
 * TypeInstances fetches those instances, and their lengths are summed per system name and
 * diameter. Other elements are counted per name and description. GetElementTypeInfo and
 * GetElementInfo then turn one type or one element per name into catalog data read from ElleTor
 * shared parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using elletor.core.Utils;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace elletor.core.Relatorios
{
    /// <summary>
    /// Stateless holder of static helpers; every call builds its own collectors and filters from
    /// the Document it is given, so calls can be made in any order.
    /// </summary>
    public class ReportData
    {
        // método que busca as informações para o projeto
        public static AllElementsToReport GetElementsInProject(Document doc)
        {
            // Starts with every list unset; a list is assigned only when its query finds at least
            // one element, so callers see unassigned lists for absent groups.
            AllElementsToReport allElements = new AllElementsToReport();
            // Revit collectors narrow in place with each OfCategory, OfClass or WherePasses call,
            // so each group below gets a fresh collector instead of reusing this one.
            FilteredElementCollector col = new FilteredElementCollector(doc);

            List<Element> sheets = col.OfCategory(BuiltInCategory.OST_Sheets).ToList();
            // Builds labels such as "Folha A01 - Planta" from sheet number and name; a missing
            // parameter becomes an empty piece because string concatenation treats null as "".
            List<string> sheetLabels = sheets.Select(x => "Folha " + x.get_Parameter(BuiltInParameter.SHEET_NUMBER)?.AsString() + " - " + x.get_Parameter(BuiltInParameter.SHEET_NAME)?.AsString()).ToList();
            // Ordering is left to StringUtils.OrderStrings, and the result is copied into a new
            // list.
            allElements.AllSheets = StringUtils.OrderStrings(sheetLabels).ToList();

            // Reassigned because the previous collector is already narrowed to sheets; reusing it
            // would intersect the pipe query with the sheet category.
            col = new FilteredElementCollector(doc);
            #region Filtros
            // Each prefix gets two rules, one on the type name and one on the family name, because
            // pipe types are matched by type name and fittings by family name.
            FilterRule aqua = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ALL_MODEL_TYPE_NAME), "AQ_");
            FilterRule aqua2 = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ALL_MODEL_FAMILY_NAME), "AQ_");
            ElementParameterFilter aq1 = new ElementParameterFilter(aqua);
            ElementParameterFilter aq2 = new ElementParameterFilter(aqua2);
            FilterRule foraqua = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ALL_MODEL_TYPE_NAME), "AF_");
            FilterRule foraqua2 = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ALL_MODEL_FAMILY_NAME), "AF_");
            ElementParameterFilter aqforaq1 = new ElementParameterFilter(foraqua);
            ElementParameterFilter aqforaq2 = new ElementParameterFilter(foraqua2);
            FilterRule acone = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ALL_MODEL_TYPE_NAME), "ACO_");
            FilterRule acone2 = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ALL_MODEL_FAMILY_NAME), "ACO_");
            ElementParameterFilter aconeesgoto1 = new ElementParameterFilter(acone);
            ElementParameterFilter aconeesgoto2 = new ElementParameterFilter(acone2);

            // Ties the three type-name filters into one OR, so a type matches when its name starts
            // with AQ_, AF_ or ACO_.
            ElementLogicalFilter aqOrAfTypeFilter = new LogicalOrFilter(aq1, aqforaq1);
            ElementLogicalFilter typeNameFilter = new LogicalOrFilter(aqOrAfTypeFilter, aconeesgoto1);
            // Same three prefixes joined on the family name, used by the fitting query below.
            ElementLogicalFilter aqOrAfFamilyFilter = new LogicalOrFilter(aq2, aqforaq2);
            ElementLogicalFilter familyNameFilter = new LogicalOrFilter(aqOrAfFamilyFilter, aconeesgoto2);


            #endregion


            // Pipe types whose type name has one of the three prefixes, kept only when
            // TypeHasInstances finds at least one pipe of that type carrying an ElleTor parameter;
            // this keeps unused types out of both pipe lists.
            List<ElementType> pipeTypesTubos = col.OfClass(typeof(PipeType)).WhereElementIsElementType().WherePasses(typeNameFilter).Cast<ElementType>().Where(elementType => TypeHasInstances(elementType, BuiltInCategory.OST_PipeCurves)).ToList();
            if (pipeTypesTubos.Any())
            {

                // TypeInstances returns one list per type; SelectMany flattens them into a single
                // list of pipe instances.
                var elementInstances = pipeTypesTubos.Select(x => TypeInstances(x, doc, BuiltInCategory.OST_PipeCurves)).ToList().SelectMany(y => y).ToList ();

            // The cast to Pipe assumes every instance is a pipe, which holds because TypeInstances
            // is asked for OST_PipeCurves only. Name falls back to the element name when the
            // system name parameter is absent, and a 24.96 mm diameter rounds to 25, which
            // double.ToString prints as "25 mm" in the current culture.
            var separatedPipeElements = elementInstances.Select(x => {

                    return new ElementsInfo()
                    {
                        Name = ((Pipe)x).PipeType.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM)?.AsString() ?? x.Name,
                        Type = Math.Round(UnitUtils.ConvertFromInternalUnits(x.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble(), UnitTypes.Millimeters), 1).ToString()+ " mm",
                        Quantity = Math.Round(UnitUtils.ConvertFromInternalUnits(x.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble(), UnitTypes.Meters), 1)
                    };
                });
            // Sums lengths per name and diameter pair; each pipe was already rounded to 0.1 m, so
            // pipes of 1.24 m and 2.36 m become 1.2 and 2.4 and total 3.6, not 3.6 from the raw
            // 3.60.
            allElements.AFAQ_TubosItems = separatedPipeElements.GroupBy(g => new { g.Name, g.Type }).Select(gr => new ElementsInfo { Name = gr.Key.Name, Type = gr.Key.Type, Quantity = Math.Round(gr.Sum(i => i.Quantity),2) }).ToList();

            // One catalog entry per matching pipe type, independent of how many diameters it has.
            allElements.AFAQ_TubosConexoes = pipeTypesTubos.Select(x => GetElementTypeInfo(x,true)).ToList();
            }


            col = new FilteredElementCollector(doc);
            // Fittings whose family name starts with AQ_, AF_ or ACO_. Fittings are instances, so
            // the family name rule from familyNameFilter applies here, not the type name rule.
            List<Element> connectionTubos = col.OfCategory(BuiltInCategory.OST_PipeFitting).WhereElementIsNotElementType().WherePasses(familyNameFilter).ToList();

            // Without any match the ConexoesItems list stays unassigned rather than empty.
            if (connectionTubos.Any())
            {
                var connections = connectionTubos.Select(x =>
                {
                    // Name takes the type's ElleTor: Nome, then the family name, then the element
                    // name; only null moves to the next choice. Description uses the instance's
                    // ElleTor: Descrição when it is non-empty; otherwise it reads the
                    // ELEM_PARTITION_PARAM value, so the family-and-type fallback inside the first
                    // branch is not reached.
                    return new ElementsInfo()
                    {
                        Name = (x as FamilyInstance).Symbol.LookupParameter("ElleTor: Nome")?.AsString() ?? (x as FamilyInstance)?.Symbol?.FamilyName ?? x.Name,
                        Description = !string.IsNullOrEmpty(x.LookupParameter("ElleTor: Descrição")?.AsString()) ? x.LookupParameter("ElleTor: Descrição")?.AsString() ?? x.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM)?.AsString() : x.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM)?.AsString(),
                        Element = x
                    };
                });
                // Counts fittings per name and description; the description key is stored in Type,
                // and the first element of each group is kept as a sample for later lookups.
                allElements.AFAQ_ConexoesItems = connections.GroupBy(g => new { g.Name, g.Description }).Select(gr => new ElementsInfo { Name = gr.Key.Name, Type = gr.Key.Description, Quantity = gr.Count(), Element = gr.First().Element }).ToList();
            }


            // Fresh collector for the ESG_ sewer group, which repeats the supply pipe and fitting
            // steps with one prefix.
            col = new FilteredElementCollector(doc);

            // The type-name rule picks sewer pipe types and the family-name rule picks sewer
            // fittings below.
            FilterRule esgoto = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ALL_MODEL_TYPE_NAME), "ESG_");
            FilterRule esgoto2 = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ALL_MODEL_FAMILY_NAME), "ESG_");
            ElementParameterFilter esgTypeFilter = new ElementParameterFilter(esgoto);
            ElementParameterFilter esgFamilyFilter = new ElementParameterFilter(esgoto2);
            // Same instance check as the supply pipes, so sewer types without tagged pipes are
            // skipped.
            List<ElementType> pipeTypesEsgoto = col.OfClass(typeof(PipeType)).WhereElementIsElementType().WherePasses(esgTypeFilter).Cast<ElementType>().Where(elementType => TypeHasInstances(elementType, BuiltInCategory.OST_PipeCurves)).ToList();

            if (pipeTypesEsgoto.Any())
            {
                // Deferred per-type query; the ToList on the next line runs it once before
                // flattening.
                var elementsEsgoto = pipeTypesEsgoto.Select(x => TypeInstances(x, doc, BuiltInCategory.OST_PipeCurves));
                var ElementsEsgotoPipes = elementsEsgoto.ToList().SelectMany(y => y).ToList();
                // Same name, diameter and rounded-length mapping as the supply pipes.
                var separatedPipeElements = ElementsEsgotoPipes.Select(x => {
                    return new ElementsInfo()
                    {
                        Name = ((Pipe)x).PipeType.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM)?.AsString() ?? x.Name,
                        Type = Math.Round(UnitUtils.ConvertFromInternalUnits(x.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble(), UnitTypes.Millimeters), 1).ToString()+" mm",
                        Quantity = Math.Round(UnitUtils.ConvertFromInternalUnits(x.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble(), UnitTypes.Meters), 1)
                    };
                });
                // Sums sewer lengths per system name and diameter, rounded to two decimals after
                // summing.
                allElements.ESG_TubosItems = separatedPipeElements.GroupBy(g => new { g.Name, g.Type }).Select(gr => new ElementsInfo { Name = gr.Key.Name, Type = gr.Key.Type, Quantity = Math.Round(gr.Sum(i => i.Quantity),2) }).ToList();

                // One catalog entry per sewer pipe type.
                allElements.ESG_TubosConexoes = pipeTypesEsgoto.Select(x => GetElementTypeInfo(x,true)).ToList();
            }


            col = new FilteredElementCollector(doc);
            // Fittings matched on the ESG_ family name only.
            List<Element> connectionEsgoto = col.OfCategory(BuiltInCategory.OST_PipeFitting).WhereElementIsNotElementType().WherePasses(esgFamilyFilter).ToList();

            if (connectionEsgoto.Any())
            {
                // Same name and description choices as the supply fittings, including the
                // partition fallback when the description is empty.
                var connectionsEsgoto = connectionEsgoto.Select(x =>
                {
                    return new ElementsInfo()
                    {
                        Name = (x as FamilyInstance).Symbol.LookupParameter("ElleTor: Nome")?.AsString() ?? (x as FamilyInstance)?.Symbol?.FamilyName ?? x.Name,
                        Description = !string.IsNullOrEmpty(x.LookupParameter("ElleTor: Descrição")?.AsString()) ? x.LookupParameter("ElleTor: Descrição")?.AsString() ?? x.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM)?.AsString() : x.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM)?.AsString(),
                        Element = x
                    };
                });
                // Sewer fittings counted per name and description, keeping one sample element per
                // group.
                allElements.ESG_ConexoesItems = connectionsEsgoto.GroupBy(g => new { g.Name, g.Description }).Select(gr => new ElementsInfo { Name = gr.Key.Name, Type = gr.Key.Description, Quantity = gr.Count(), Element = gr.First().Element }).ToList();
            }


            // Fresh collector for the PLUV_ rainwater group.
            col = new FilteredElementCollector(doc);
            #region Filtros
            FilterRule pluviais = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ALL_MODEL_TYPE_NAME), "PLUV_");
            FilterRule pluviais2 = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ALL_MODEL_FAMILY_NAME), "PLUV_");
            ElementParameterFilter pluv1 = new ElementParameterFilter(pluviais);
            ElementParameterFilter pluv2 = new ElementParameterFilter(pluviais2);
            #endregion
            // Rainwater pipe types are matched by type name and must have tagged pipe instances.
            List<ElementType> pipeTypesPluv = col.OfClass(typeof(PipeType)).WhereElementIsElementType().WherePasses(pluv1).Cast<ElementType>().Where(elementType => TypeHasInstances(elementType, BuiltInCategory.OST_PipeCurves)).ToList();
            if (pipeTypesPluv.Any())
            {

                // Flattens the per-type instance lists into one list of rainwater pipes.
                var elementInstances = pipeTypesPluv.Select(x => TypeInstances(x,doc,BuiltInCategory.OST_PipeCurves)).ToList().SelectMany(y => y).ToList();

                var separatedPipeElements = elementInstances.Select(x => {
                    // Diameter in millimetres rounded to one decimal, kept as text so it can serve
                    // as a grouping key.
                    var diameter = Math.Round(UnitUtils.ConvertFromInternalUnits(x.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble(), UnitTypes.Millimeters), 1).ToString();
                    return new ElementsInfo()
                    {
                        Name = ((Pipe)x).PipeType.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM)?.AsString() ?? x.Name,
                        Type = diameter + " mm",
                        Quantity = Math.Round(UnitUtils.ConvertFromInternalUnits(x.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble(), UnitTypes.Meters), 1)
                    };
                });
                // Rainwater lengths summed per system name and diameter.
                allElements.PLUV_TubosItems = separatedPipeElements.GroupBy(g => new { g.Name, g.Type }).Select(gr => new ElementsInfo { Name = gr.Key.Name, Type = gr.Key.Type, Quantity = Math.Round(gr.Sum(i => i.Quantity),2) }).ToList();

                // One catalog entry per rainwater pipe type.
                allElements.PLUV_TubosConexoes = pipeTypesPluv.Select(x => GetElementTypeInfo(x,true)).ToList();
            }


            col = new FilteredElementCollector(doc);
            // Rainwater fittings matched by the PLUV_ family-name filter.
            List<Element> connectionTubosPluv = col.OfCategory(BuiltInCategory.OST_PipeFitting).WhereElementIsNotElementType().WherePasses(pluv2).ToList();

            if (connectionTubosPluv.Any())
            {
                // Same name and description rules as the other fitting groups.
                var connections = connectionTubosPluv.Select(x =>
                {
                    return new ElementsInfo()
                    {
                        Name = (x as FamilyInstance).Symbol.LookupParameter("ElleTor: Nome")?.AsString() ?? (x as FamilyInstance)?.Symbol?.FamilyName ?? x.Name,
                        Description = !string.IsNullOrEmpty(x.LookupParameter("ElleTor: Descrição")?.AsString()) ? x.LookupParameter("ElleTor: Descrição")?.AsString() ?? x.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM)?.AsString() : x.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM)?.AsString(),
                        Element = x
                    };
                });
                // Rainwater fittings counted per name and description.
                allElements.PLUV_ConexoesItems = connections.GroupBy(g => new { g.Name, g.Description }).Select(gr => new ElementsInfo { Name = gr.Key.Name, Type = gr.Key.Description, Quantity = gr.Count(), Element = gr.First().Element }).ToList();
            }


            //COLETA VALVULAS E MOSTRA

            col = new FilteredElementCollector(doc);
            // Valves are pipe accessories whose family starts with VLV_; only the family parameter
            // is tested here.
            FilterRule valveRule = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM), "VLV_");
            ElementParameterFilter valvula = new ElementParameterFilter(valveRule);
            List<Element> valves = col.OfCategory(BuiltInCategory.OST_PipeAccessory).WhereElementIsNotElementType().WherePasses(valvula).ToList();
            if (valves.Any())
            {
                // Unlike fittings, Description uses ?? only, so an empty ElleTor: Descrição is
                // kept, and the fallback reads the display text of the partition parameter via
                // AsValueString.
                var elementsValves = valves.Select(x => {
                    return new ElementsInfo()
                    {
                        Name = (x as FamilyInstance).Symbol.LookupParameter("ElleTor: Nome")?.AsString() ?? (x as FamilyInstance)?.Symbol?.FamilyName ?? x.Name,
                        Description = x.LookupParameter("ElleTor: Descrição")?.AsString() ?? x.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM)?.AsValueString(),
                        Element = x
                    };
                });
                // Counts valves per name and description, keeping one sample element per group.
                allElements.AcessoriosValvulasItems = elementsValves.GroupBy(g => new { g.Name, g.Description }).Select(gr => new ElementsInfo { Name = gr.Key.Name, Type = gr.Key.Description, Quantity = gr.Count(), Element = gr.First().Element }).ToList();
                // Regroups the counted rows by name alone and feeds the first sample element of
                // each name to GetElementInfo, giving one catalog entry per valve name even when
                // that name has several descriptions.
                allElements.AcessoriosValvulas = allElements.AcessoriosValvulasItems.GroupBy(x => x.Name).ToList().Select(y => y.First().Element).Select(GetElementInfo).ToList();
            }


            // Análoga a parte de Valvulas

            col = new FilteredElementCollector(doc);
            // Pumps are pipe accessories whose family starts with BMB_, processed the same way as
            // valves.
            FilterRule pumpRule = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM), "BMB_");
            ElementParameterFilter bombas = new ElementParameterFilter(pumpRule);
            // Only instances are collected, so the count reflects placed pumps.
            List<Element> Bombas = col.OfCategory(BuiltInCategory.OST_PipeAccessory).WhereElementIsNotElementType().WherePasses(bombas).ToList();
            if (Bombas.Any())
            {
                // Same name and description rules as the valves.
                var elementsPumps = Bombas.Select(x => {
                    return new ElementsInfo()
                    {
                        Name = (x as FamilyInstance).Symbol.LookupParameter("ElleTor: Nome")?.AsString() ?? (x as FamilyInstance)?.Symbol?.FamilyName ?? x.Name,
                        Description = x.LookupParameter("ElleTor: Descrição")?.AsString() ?? x.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM)?.AsValueString(),
                        Element = x
                    };
                });
                // Pumps counted per name and description.
                allElements.BombasItems = elementsPumps.GroupBy(g => new { g.Name, g.Description }).Select(gr => new ElementsInfo { Name = gr.Key.Name, Type = gr.Key.Description, Quantity = gr.Count(), Element = gr.First().Element }).ToList();
                // One catalog entry per pump name, built from the first sample element.
                allElements.Bombas = allElements.BombasItems.GroupBy(x => x.Name).ToList().Select(y => y.First().Element).Select(GetElementInfo).ToList();
            }


            // Análoga a parte de Valvulas
            
            //PetPEQ
            col = new FilteredElementCollector(doc);
            // Each NotBegins rule excludes one prefix; these exclusions keep reservoirs, pools and
            // other prefixed items out of the general fixture list.
            FilterRule uti = ParametersUtils.CreateNotBeginsFilterRule(new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM), "UT_");
            ElementParameterFilter itenUtils = new ElementParameterFilter(uti);
            
            // Separate positive rule for UT_ families, used to add those fixtures back after the
            // exclusion query.
            FilterRule petpeqA = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM), "UT_");
            ElementParameterFilter petpeqB = new ElementParameterFilter(petpeqA);

            FilterRule res = ParametersUtils.CreateNotBeginsFilterRule(new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM), "RES_");
            ElementParameterFilter reserv = new ElementParameterFilter(res);
            FilterRule psc = ParametersUtils.CreateNotBeginsFilterRule(new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM), "PISC_");
            ElementParameterFilter piscina = new ElementParameterFilter(psc);
            FilterRule an = ParametersUtils.CreateNotBeginsFilterRule(new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM), "AN_");
            ElementParameterFilter anelromp = new ElementParameterFilter(an);
            FilterRule pq = ParametersUtils.CreateNotBeginsFilterRule(new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM), "PÇ_");
            ElementParameterFilter peca = new ElementParameterFilter(pq);
            // AND of all five exclusions: a fixture passes only when its family starts with none
            // of UT_, RES_, PISC_, AN_ or PÇ_.
            LogicalAndFilter noExcludedPrefixFilter = new LogicalAndFilter(new List<ElementFilter>() { itenUtils,reserv, piscina, anelromp, peca });

            // Plumbing fixture instances that pass every exclusion.
            List<Element> fixtures = col.OfCategory(BuiltInCategory.OST_PlumbingFixtures).WhereElementIsNotElementType().WherePasses(noExcludedPrefixFilter).ToList();
            
            //PetPEq
            FilteredElementCollector colpetpeq = new FilteredElementCollector(doc);
            // UT_ fixtures collected on their own; they cannot pass the exclusion filter above, so
            // adding them creates no duplicates.
            List<Element> petpeq = colpetpeq.OfCategory(BuiltInCategory.OST_PlumbingFixtures).WhereElementIsNotElementType().WherePasses(petpeqB).ToList();
            try
            {
                // Appends the UT_ fixtures after the others, so their groups come last in the
                // grouped output.
                fixtures.AddRange(petpeq);
            }
            catch { }
            //petPEQ


            if (fixtures.Any())
            {
                // Same name and description rules as valves and pumps.
                var elementsFixtures = fixtures.Select(x => {
                    return new ElementsInfo()
                    {
                        Name = (x as FamilyInstance).Symbol.LookupParameter("ElleTor: Nome")?.AsString() ?? (x as FamilyInstance)?.Symbol?.FamilyName ?? x.Name,
                        Description = x.LookupParameter("ElleTor: Descrição")?.AsString() ?? x.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM)?.AsValueString(),
                        Element = x
                    };
                });
                // Fixtures counted per name and description.
                allElements.PecasHidrossanitariasItems = elementsFixtures.GroupBy(g => new { g.Name, g.Description }).Select(gr => new ElementsInfo { Name = gr.Key.Name, Type = gr.Key.Description, Quantity = gr.Count(), Element = gr.First().Element }).ToList();
                // One catalog entry per fixture name, taken from the first sample element of that
                // name.
                allElements.PecasHidrossanitarias = allElements.PecasHidrossanitariasItems.GroupBy(x => x.Name).ToList().Select(y => y.First().Element).Select(GetElementInfo).ToList();
            }

            //Personalizado
            col = new FilteredElementCollector(doc);
            // Reservoirs are the RES_ plumbing fixtures that the general fixture list excludes.
            FilterRule reservoirRule = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM), "RES_");
            ElementParameterFilter reservoirFilter = new ElementParameterFilter(reservoirRule);
            // Instances only, so each placed reservoir is counted.
            List<Element> Reservatorios = col.OfCategory(BuiltInCategory.OST_PlumbingFixtures).WhereElementIsNotElementType().WherePasses(reservoirFilter).ToList();
            if (Reservatorios.Any())
            {
                // Same name and description rules as the other accessory groups.
                var elementsReservoirs = Reservatorios.Select(x => {
                    return new ElementsInfo()
                    {
                        Name = (x as FamilyInstance).Symbol.LookupParameter("ElleTor: Nome")?.AsString() ?? (x as FamilyInstance)?.Symbol?.FamilyName ?? x.Name,
                        Description = x.LookupParameter("ElleTor: Descrição")?.AsString() ?? x.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM)?.AsValueString(),
                        Element = x
                    };
                });
                // Reservoirs counted per name and description.
                allElements.ReservatoriosItems = elementsReservoirs.GroupBy(x => new { x.Name, x.Description }).Select(gr => new ElementsInfo { Name = gr.Key.Name, Type = gr.Key.Description, Quantity = gr.Count(), Element = gr.First().Element }).ToList();
                // One catalog entry per reservoir name.
                allElements.Reservatorios = allElements.ReservatoriosItems.GroupBy(x => x.Name).ToList().Select(y => y.First().Element).Select(GetElementInfo).ToList();
            }

            //Personalizado
            col = new FilteredElementCollector(doc);
            // Pools are matched by the PISC_ family prefix.
            FilterRule poolRule = ParametersUtils.CreateBeginsFilterRule(new ElementId(BuiltInParameter.ELEM_FAMILY_PARAM), "PISC_");
            ElementParameterFilter poolFilter = new ElementParameterFilter(poolRule);
            // ElementMulticategoryFilter accepts elements from either category, so PISC_ families
            // modeled as fixtures or as pipe accessories both count.
            FilteredElementCollector piscinas = col.WherePasses(new ElementMulticategoryFilter(new List<BuiltInCategory>
            {
                BuiltInCategory.OST_PlumbingFixtures,
                BuiltInCategory.OST_PipeAccessory
            })).WhereElementIsNotElementType().WherePasses(poolFilter);

            // Runs the query once; the collector itself is not enumerated again.
            List<Element> Piscinas = piscinas.ToList();
            if (Piscinas.Any())
            {
                // Same name and description rules as the other accessory groups.
                var elementsPools = Piscinas.Select(x => {
                    return new ElementsInfo()
                    {
                        Name = (x as FamilyInstance).Symbol.LookupParameter("ElleTor: Nome")?.AsString() ?? (x as FamilyInstance)?.Symbol?.FamilyName ?? x.Name,
                        Description = x.LookupParameter("ElleTor: Descrição")?.AsString() ?? x.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM)?.AsValueString(),
                        Element = x
                    };
                });
                // Pools counted per name and description.
                allElements.PiscinasItems = elementsPools.GroupBy(g => new { g.Name, g.Description }).Select(gr => new ElementsInfo { Name = gr.Key.Name, Type = gr.Key.Description, Quantity = gr.Count(), Element = gr.First().Element }).ToList();
                // One catalog entry per pool name.
                allElements.Piscinas = allElements.PiscinasItems.GroupBy(x => x.Name).ToList().Select(y => y.First().Element).Select(GetElementInfo).ToList();
            }

            // Lists for groups with no matches remain unassigned in the returned object.
            return allElements;
        }

        /// <summary>
        /// Coletar as informações sobre os tipos de elementos existentes
        /// Pegando geralmente de Components
        /// </summary>
        /// <param name="type">Tipo</param>
        /// <returns>Retorna info do elemento ElementInfoToReport</returns>
        private static ElementInfoToReport GetElementTypeInfo(ElementType type, bool isPipe = false)
        {
            // Fields whose parameter is absent stay null; no placeholder text is used here, unlike
            // GetElementInfo.
            ElementInfoToReport info = new ElementInfoToReport();
            // Each call in this class passes true, so the family-name branch is not taken by the
            // shown calls.
            if (!isPipe)
                info.Name = type.FamilyName;
            else
            {
                // Only a null result moves to the next fallback, so an empty ElleTor: Nome is
                // kept as the name.
                info.Name = type.LookupParameter("ElleTor: Nome")?.AsString() ?? type.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM)?.AsString() ?? "Tubo";
            }
            // All four catalog fields come from the type itself, not from any instance.
            info.Description = type.LookupParameter("ElleTor: Informações")?.AsString();
            info.ImgURL = type.LookupParameter("ElleTor: Imagem")?.AsString();
            info.Catalog = type.LookupParameter("ElleTor: Catálogo")?.AsString();
            info.Execution = type.LookupParameter("ElleTor: Execução")?.AsString();

            return info;
        }

        /// <summary>
        /// Coleta as informações dos elementos solicitados, usado em projetos hidráulicos
        /// </summary>
        /// <param name="elem">Instancia do elemento</param>
        /// <returns>Retorna a info do elemento ElementInfoToReport</returns>
        private static ElementInfoToReport GetElementInfo(Element elem)
        {
            // Reads catalog data from the instance's type (Symbol) first; a non-FamilyInstance
            // element makes every Symbol read null, so only instance values and defaults remain.
            ElementInfoToReport info = new ElementInfoToReport();
            // Same name chain as the grouping step, so the name here matches the group key the
            // sample came from.
            info.Name = (elem as FamilyInstance)?.Symbol?.LookupParameter("ElleTor: Nome")?.AsString() ?? (elem as FamilyInstance)?.Symbol?.FamilyName ?? elem.Name;
            // Description tries the type's value, then the instance's, each only when non-empty,
            // and otherwise falls back to a fixed placeholder text.
            info.Description = !string.IsNullOrEmpty((elem as FamilyInstance)?.Symbol?.LookupParameter("ElleTor: Descrição")?.AsString()) ? (elem as FamilyInstance)?.Symbol?.LookupParameter("ElleTor: Descrição")?.AsString() : !string.IsNullOrEmpty(elem.LookupParameter("ElleTor: Descrição")?.AsString()) ? elem.LookupParameter("ElleTor: Descrição")?.AsString() : "Inserir a descrição do produto";
            // Image reads the type first and then the instance; with ??, an empty type value is
            // kept and does not fall through.
            info.ImgURL = (elem as FamilyInstance)?.Symbol?.LookupParameter("ElleTor: Imagem")?.AsString() ?? elem.LookupParameter("ElleTor: Imagem")?.AsString();
            // Catalog and execution links come from the type only and fall back to fixed
            // placeholder text when the parameter is absent.
            info.Catalog = (elem as FamilyInstance)?.Symbol?.LookupParameter("ElleTor: Catálogo")?.AsString() ?? "link para catalogo";
            info.Execution = (elem as FamilyInstance)?.Symbol?.LookupParameter("ElleTor: Execução")?.AsString() ?? "link para tutorial de execução";
            return info;
        }


        /// <summary>
        /// Retorna as instancias dos itens selecionados
        /// </summary>
        /// <param name="type">Tipo de elemento a ser coletados</param>
        /// <param name="doc">Document ativo onde esta presente os elementos</param>
        /// <param name="category">Categoria com intuito de ser mais efetivo em somente filtrar os elementos desta Categoria</param>
        /// <returns></returns>
        private static List<Element> TypeInstances(ElementType type, Document doc, BuiltInCategory category)
        {
            // Collector scoped to the given document; the type's own document is not consulted.
            FilteredElementCollector col = new FilteredElementCollector(doc);

            // SharedParameterApplicableRule passes elements that carry a shared parameter with
            // that name, so the OR keeps instances tagged with either ElleTor parameter.
            SharedParameterApplicableRule pname = new SharedParameterApplicableRule("ElleTor: Descrição");
            ElementParameterFilter filterDesc = new ElementParameterFilter(pname);
            SharedParameterApplicableRule pname1 = new SharedParameterApplicableRule("ElleTor: Tipo de sistema");
            ElementParameterFilter filterSystemType = new ElementParameterFilter(pname1);
            ElementLogicalFilter hasElleTorParameter = new LogicalOrFilter(filterDesc, filterSystemType);

            // Matches instances whose type id equals the given type, restricting the result to
            // that one pipe type.
            FilterRule typeIdRule = ParameterFilterRuleFactory.CreateEqualsRule(new ElementId(BuiltInParameter.SYMBOL_ID_PARAM), type.Id);
            ElementParameterFilter typeIdFilter = new ElementParameterFilter(typeIdRule);
            // Category, instance-only, tag and type filters are applied in sequence, each
            // narrowing the same collector.
            IList<Element> instances = col.OfCategory(category).WhereElementIsNotElementType().WherePasses(hasElleTorParameter).WherePasses(typeIdFilter).ToElements();

            // Copied into a List so callers can flatten and reenumerate it.
            return instances.ToList();
        }

        /// <summary>
        /// É necessário somente filtrar e criar as variaveis dos filtros e filtragem do filteredElementCollector
        /// </summary>
        /// <param name="type">Tipo de elemento filtrados</param>
        /// <param name="category">Categoria dos elemento a serem filtrados</param>
        /// <returns></returns>
        private static bool TypeHasInstances(ElementType type, BuiltInCategory category)
        {
            // Uses the type's own document, so no Document argument is needed.
            Document doc = type.Document;


            FilteredElementCollector col = new FilteredElementCollector(doc);          
                     
            // Same tag test as TypeInstances, so a type passes here exactly when TypeInstances
            // would return at least one element for it.
            SharedParameterApplicableRule pname = new SharedParameterApplicableRule("ElleTor: Descrição");
            ElementParameterFilter filterDesc = new ElementParameterFilter(pname);
            SharedParameterApplicableRule pname1 = new SharedParameterApplicableRule("ElleTor: Tipo de sistema");
            ElementParameterFilter filterSystemType = new ElementParameterFilter(pname1);
            ElementLogicalFilter hasElleTorParameter = new LogicalOrFilter(filterDesc, filterSystemType);

            // Restricts the instances to those of this type.
            FilterRule typeIdRule = ParameterFilterRuleFactory.CreateEqualsRule(new ElementId(BuiltInParameter.SYMBOL_ID_PARAM), type.Id);
            ElementParameterFilter typeIdFilter = new ElementParameterFilter(typeIdRule);
            // Materializes the full list just to test for emptiness.
            IList<Element> instances = col.OfCategory(category).WhereElementIsNotElementType().WherePasses(hasElleTorParameter).WherePasses(typeIdFilter).ToElements();

            // True when at least one tagged instance of the type exists in the category.
            return instances.Any();
        }
    }
}
