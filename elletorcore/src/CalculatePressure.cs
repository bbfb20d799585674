/*
 * Computes water pressures along supply paths for plumbing fixtures and returns the data for a
 * calculation memorial, or null when any check fails. The fixtures are either passed in or
 * collected from the model by family-name prefix. Each fixture is traced to a list of upstream
 * elements, and those paths are checked for open ends, end accessories and consecutive pipes.
 * Three transactions then copy pipe diameters onto accessories, set reducing-valve outlet
 * pressures, and write the main results onto pipes, accessories and fixtures. Everything
 * downstream relies on index alignment: path i, fixture i and result row i are treated as the same
 * route. Each early exit disposes the progress window, shows a dialog and returns null.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace elletor.core
{
    public class CalculatePressure
    {
        /// <summary>
        /// When _sanitaryUnits is supplied, model collection is skipped and that list is carried
        /// into the returned context. When it is null, fixtures are collected and the context
        /// receives null instead.
        /// </summary>
        public static MemorialDataContext? GetMemorial(UIDocument uidoc, List<Element>? _sanitaryUnits = null)
        {
            ProgressWindow? progressWindow = new ProgressWindow("Calcular Pressões:");
            Document document = uidoc.Document;
            bool sanitaryUnitsNotGiven = _sanitaryUnits == null;
            if (_sanitaryUnits == null)
            {

                progressWindow?.SetText("Coletando pontos de utilização...", 10);
                // The third argument makes the "UT_" prefix match case-sensitive, so a family
                // named "ut_Lavatorio" is not collected.
                FilterRule filterRule = ParameterFilterRuleFactory.CreateBeginsWithRule(new ElementId(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM), "UT_", true);
                ElementParameterFilter parameterFilter = new ElementParameterFilter(filterRule);
                _sanitaryUnits = new FilteredElementCollector(document)
                            .OfCategory(BuiltInCategory.OST_PlumbingFixtures)
                            .WhereElementIsNotElementType()
                            .WherePasses(parameterFilter)
                            .ToElements()
                            .ToList();
                if (_sanitaryUnits.Count == 0)
                {
                    progressWindow.Dispose();
                    TaskDialog.Show("Aviso", "Não foram encontradas peças hidrossanitárias que começam com UT_");
                    return null;
                }
            }
            // Elements that have been deleted or invalidated are dropped. A caller's list that
            // ends up empty, or was empty from the start, is caught by the check below.
            List<Element>? sanitaryUnits = _sanitaryUnits?.Where(element => element.IsValidObject)?.ToList();
            if (sanitaryUnits?.Count == 0)
            {
                progressWindow.Dispose();
                TaskDialog.Show("Erro", "Pontos de utilização não encontrados!");
                return null;
            }

            progressWindow?.SetText($"Encontrando elementos a montante de {sanitaryUnits.Count} peças", 10);
            // Each returned path is a list of elements for one fixture. Later code pairs
            // ElementsUpstream[i] with FinalSanitaryUnits[i], so the two lists must stay the same
            // length and order.
            ElementsUpstreamResult elementUpstreamResult = HidraulicUtils.GetListElementUpstream(sanitaryUnits, false);
            // A reported error message or a missing path list stops the run. An empty list gets
            // its own message asking the user to check that the piping reaches the reservoir.
            if (!string.IsNullOrEmpty(elementUpstreamResult.ErrorMessage?.Message) || elementUpstreamResult.ElementsUpstream == null)
            {
                progressWindow.Dispose();
                ErrorMessage.Show(elementUpstreamResult.ErrorMessage, uidoc);
                return null;
            }
            else if (elementUpstreamResult.ElementsUpstream?.Count == 0)
            {
                progressWindow.Dispose();
                TaskDialog.Show("Erro", "Não foi possível encontrar elementos a montante dos pontos de utilização. Verifique se a tubulação que sai dos pontos chega no reservatório!");
                return null;
            }
            List<List<Element>> elementsUpstream = elementUpstreamResult.ElementsUpstream;
            List<Element> finalSanitaryUnits = elementUpstreamResult.FinalSanitaryUnits;
            //Verificar se os elementos tem conectores desconectados, válvula com classificação de sistema inválida ou tubos em sequência
            List<Element> disconnectedTubes = new List<Element>();
            List<Element> pipeAccessorySysClassification = new List<Element>();
            List<Element> doubleTubes = new List<Element>();
            // The last element of a path is where tracing stopped. A pipe or flex pipe there with
            // any open connector is treated as disconnected. A pipe accessory there is reported as
            // disconnected if it has an open connector, and otherwise as having an invalid system
            // classification.
            foreach (List<Element> elements in elementsUpstream)
            {
                var last = elements.LastOrDefault();
                if (ElementUtils.IsOfCategory(last, BuiltInCategory.OST_PipeCurves) || ElementUtils.IsOfCategory(last, BuiltInCategory.OST_FlexPipeCurves))
                {
                    var connectors = PipeSystemUtils.GetConnectors(last);
                    if (connectors.Cast<Connector>().Any(c => !c.IsConnected))
                    {
                        disconnectedTubes.Add(elements.LastOrDefault());
                    }
                }
                else if (ElementUtils.IsOfCategory(last, BuiltInCategory.OST_PipeAccessory))
                {
                    var connectors = ((FamilyInstance)last).MEPModel.ConnectorManager.Connectors;
                    if (connectors.Cast<Connector>().Any(c => !c.IsConnected))
                    {
                        disconnectedTubes.Add(elements.LastOrDefault());
                    }
                    else
                    {
                        pipeAccessorySysClassification.Add(elements.LastOrDefault());
                    }

                }
                // isTube records, position by position, whether each element is a rigid pipe. A
                // rigid pipe that directly follows another rigid pipe is collected. For example,
                // [pipe, pipe, fitting] adds the second pipe. Flex pipes count as non-pipes here.
                List<bool> isTube = new List<bool>();

                for (int i = 0; i < elements.Count; i++)
                {
                    if (ElementUtils.IsOfCategory(elements[i], BuiltInCategory.OST_PipeCurves))
                    {
                        if (isTube.Any() && isTube.Last())
                        {
                            doubleTubes.Add(elements[i]);
                        }
                        isTube.Add(true);
                    }
                    else
                    {
                        isTube.Add(false);
                    }
                }
            }
            // Only one category of problem is reported per run, in this order of priority:
            // disconnected elements, then accessory classification, then consecutive pipes.
            if (disconnectedTubes.Count > 0)
            {
                progressWindow.Dispose();
                FailureHandling.ShowDisconnectedTubeError(disconnectedTubes, document);
                TaskDialog.Show("ERRO", $"Não foi possível efetuar os cálculos pois alguns elementos estão desconectados.");
                return null;
            }
            else if (pipeAccessorySysClassification.Count > 0)
            {
                progressWindow.Dispose();
                FailureHandling.ShowPipeAccessorySysClassificationError(pipeAccessorySysClassification, document);
                TaskDialog.Show("ERRO", $"Não foi possível efetuar os cálculos pois alguns acessórios de tubo estão conectores com classificação de sistema inválida.");

                return null;
            }
            else if (doubleTubes.Count > 0)
            {
                progressWindow.Dispose();
                FailureHandling.ShowDoublePipeError(doubleTubes, document);
                TaskDialog.Show("ERRO", $"Não foi possível efetuar os cálculos pois existem tubos em sequência no seu projeto.");
                return null;
            }

            //Se existir acessórios de tubo, encontrar válvulas redutoras e definir suas pressões descontando as perdas
            List<List<Element>> elementsUpstreamOfVRP = new List<List<Element>>();
            // These three lists run in parallel with elementsUpstreamOfVRP. Each index holds one
            // distinct reducing valve: its outlet-pressure parameter, the summed Dz of the valve
            // and its neighbouring non-pipe elements, and the friction loss over their equivalent
            // length.
            List<Parameter> vrpParameter = new List<Parameter>();
            List<double> dyTotalVRPList = new List<double>();
            List<double> dyTotalParentObjects = new List<double>();

            // A single transaction covers the diameter copy. VRP discovery runs in the same loop
            // but only reads the model.
            using (Transaction transaction = new Transaction(document, "Set Parameter Inner Diameter"))
            {
                transaction.Start();
                progressWindow.SetText($"Corrigindo diâmetro interno de acessórios de tubo.", 10);

                for (int i = 0; i < elementsUpstream.Count; i++)
                {
                    for (int j = 0; j < elementsUpstream[i].Count; j++)
                    {
                        if (elementsUpstream[i][j].Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeAccessory)
                        {
                            // An accessory that has "Diâmetro Interno" receives the inner diameter
                            // of the nearest rigid pipe found while scanning down from index j - 1
                            // to index 1. If no pipe is found, or the parameter is read-only, it
                            // is left unchanged.
                            Parameter? diamInternoParam = elementsUpstream[i][j].LookupParameter("Diâmetro Interno");
                            if (diamInternoParam?.AsDouble() != null)
                            {
                                for (int k = j - 1; k > 0; k--)
                                {
                                    if (ElementUtils.IsOfCategory(elementsUpstream[i][k], BuiltInCategory.OST_PipeCurves))
                                    {
                                        var diamInterno = elementsUpstream[i][k].get_Parameter(BuiltInParameter.RBS_PIPE_INNER_DIAM_PARAM)?.AsDouble();
                                        if (diamInterno != null && !diamInternoParam.IsReadOnly)
                                            diamInternoParam.Set(diamInterno.Value);
                                        break;
                                    }
                                }

                            }
                            Parameter? vrpParam = elementsUpstream[i][j].LookupParameter("Pressão atual que sai da VRP (mca)");
                            // An accessory that has the VRP pressure parameter counts as a
                            // reducing valve. Several fixture paths can pass through the same
                            // valve, so it is added only once, matched by Id against the first
                            // element of each stored sub-path.
                            if (vrpParam?.AsDouble() != null && !elementsUpstreamOfVRP.Any(x => x.First().Id.IntegerValue == elementsUpstream[i][j].Id.IntegerValue))
                            {
                                // The sub-path runs from the valve to the end of the path. For
                                // example, with a path of 10 elements and the valve at j = 4,
                                // GetRange(4, 6) keeps elements 4 to 9.
                                elementsUpstreamOfVRP.Add(elementsUpstream[i].GetRange(j, elementsUpstream[i].Count - j));
                                vrpParameter.Add(vrpParam);
                                double pressureLoss = 0;
                                double comprimentoEquivalente = 0;
                                double diamInternoMm = 0;
                                double vazao = 0;
                                var pointsPerFlow = Methods.GetPointsPerFlow(elementsUpstream[i][j]);
                                pressureLoss += Methods.GetDz(pointsPerFlow.ptIn, pointsPerFlow.ptOut);
                                // The scan moves toward lower indices, adding Dz and "COMPRIMENTO
                                // EQUIVALENTE" for each non-pipe element until it reaches the
                                // first rigid pipe. That pipe supplies the inner diameter in mm
                                // and the flow. If no pipe is reached, both stay 0.
                                for (int k = j - 1; k > 0; k--)
                                {
                                    if (ElementUtils.IsOfCategory(elementsUpstream[i][k], BuiltInCategory.OST_PipeCurves))
                                    {
                                        diamInternoMm = UnitUtils.ConvertFromInternalUnits(elementsUpstream[i][k].get_Parameter(BuiltInParameter.RBS_PIPE_INNER_DIAM_PARAM).AsDouble(), UnitTypes.Millimeters);
                                        // Flow is 0.3 times the square root of the pipe's fixture
                                        // units. For example, 16 units gives sqrt(16) × 0.3 = 1.2.
                                        vazao = Math.Sqrt((elementsUpstream[i][k].get_Parameter(BuiltInParameter.RBS_PIPE_FIXTURE_UNITS_PARAM).AsDouble())) * 0.3f;
                                        break;
                                    }
                                    var pointsPerFlowIterator = Methods.GetPointsPerFlow(elementsUpstream[i][k]);
                                    pressureLoss += Methods.GetDz(pointsPerFlowIterator.ptIn, pointsPerFlowIterator.ptOut);
                                    comprimentoEquivalente += elementsUpstream[i][k].LookupParameter("COMPRIMENTO EQUIVALENTE")?.AsDouble() ?? 0;
                                }
                                // The same accumulation continues on the other side of the valve,
                                // toward higher indices, until the next rigid pipe, which is not
                                // included.
                                for (int k = j + 1; k < elementsUpstream[i].Count; k++)
                                {
                                    if (ElementUtils.IsOfCategory(elementsUpstream[i][k], BuiltInCategory.OST_PipeCurves))
                                    {
                                        break;
                                    }
                                    var pointsPerFlowIterator = Methods.GetPointsPerFlow(elementsUpstream[i][k]);
                                    pressureLoss += Methods.GetDz(pointsPerFlowIterator.ptIn, pointsPerFlowIterator.ptOut);
                                    comprimentoEquivalente += elementsUpstream[i][k].LookupParameter("COMPRIMENTO EQUIVALENTE")?.AsDouble() ?? 0;
                                }
                                dyTotalParentObjects.Add(pressureLoss);
                                // Friction loss is the unit loss for the single flow/diameter pair
                                // multiplied by the summed equivalent length. For example, a unit
                                // loss of 0.05 over an equivalent length of 2.0 gives 0.1.
                                dyTotalVRPList.Add(Methods.PerdaDeCargaUnitariaAFAQ(new List<double>() { vazao }, new List<double>() { diamInternoMm }).First() * comprimentoEquivalente);

                            }
                        }
                    }
                }
                transaction.Commit();
            }

            if (elementsUpstreamOfVRP.Count > 0)
            {
                progressWindow?.SetText($"Corrigindo pressões em {elementsUpstreamOfVRP.Count} válvulas redutoras...", 10);
                // The valve sub-paths are calculated first, with the flag set to true and no
                // progress window. Their outlet values are written before the main calculation
                // runs on the full paths.
                var result = HidraulicUtils.CalculatePressures(elementsUpstreamOfVRP, null, true);
                if (result.Error != null)
                {
                    progressWindow.Dispose();
                    ErrorMessage.Show(result.Error, uidoc);
                    return null;
                }
                Transaction transaction = new Transaction(document, "Set VRP Parameter");
                transaction.Start();
                for (int i = 0; i < elementsUpstreamOfVRP.Count; i++)
                {
                    // Outlet pressure is the last downstream pressure of the valve's sub-path
                    // minus its Dz sum and friction loss. For example, 25.0 − 0.3 − 0.1 = 24.6.
                    // Row i of the result is assumed to match valve i.
                    double pressaoVRP = result.DownstreamPressure[i].Last() - dyTotalParentObjects[i] - dyTotalVRPList[i];
                    vrpParameter[i].Set(pressaoVRP);
                }
                transaction.Commit();
                transaction.Dispose();
            }

            // This main pass uses every fixture path. Its Pipes, pressure rows and per-path arrays
            // are indexed like elementsUpstream.
            CalculatePressureResult calculatePressureResult = HidraulicUtils.CalculatePressures(elementsUpstream, progressWindow, false);
            if (calculatePressureResult.Error != null)
            {
                progressWindow.Dispose();
                ErrorMessage.Show(calculatePressureResult.Error, uidoc);
                return null;
            }
            List<List<Element>> pipes = calculatePressureResult.Pipes;
            // GroupBy keeps groups in order of first appearance, so uniqueTubes[i] and
            // uniqueTubesCount[i] describe the same element. The count is how often that element
            // appears across all paths. For example, a pipe shared by three fixture paths gets 3.
            var uniqueTubes = pipes.SelectMany(x => x)
                .GroupBy(x => x.Id.IntegerValue)
                .Select(g => g.First()).ToList();
            var uniqueTubesCount = pipes.SelectMany(x => x)
                .GroupBy(x => x.Id.IntegerValue)
                .Select(g => g.Count()).ToList();


            progressWindow?.SetText("Adicionando pressões aos tubos...", 10);
            // This flag tracks only a missing upstream-pressure parameter. A missing downstream
            // parameter is silently skipped.
            bool failedSetParameter = false;

            try
            {
                using (Transaction transaction = new Transaction(document, "Set Pressure Parameter"))
                {
                    transaction.Start();

                    for (int i = 0; i < pipes.Count; i++)
                    {
                        for (int j = 0; j < pipes[i].Count; j++)
                        {
                            Parameter? pressaoMontanteParameter = pipes[i][j].LookupParameter("PRESSÃO MONTANTE (mca)");
                            if (pressaoMontanteParameter != null)
                            {
                                // Pressures are rounded to two decimals before being stored. For
                                // example, 12.346 becomes 12.35.
                                pressaoMontanteParameter.Set(Math.Round(calculatePressureResult.UpstreamPressure[i][j], 2));
                            }
                            else
                            {
                                failedSetParameter = true;
                            }
                            Parameter? pressaoJusanteParameter = pipes[i][j].LookupParameter("PRESSÃO JUSANTE (mca)");
                            if (pressaoJusanteParameter != null)
                            {
                                pressaoJusanteParameter.Set(Math.Round(calculatePressureResult.DownstreamPressure[i][j], 2));
                            }
                        }
                    }
                    for (int i = 0; i < uniqueTubes.Count; i++)
                    {
                        // Each distinct element gets the number of fixture paths that pass through
                        // it. Its identifier is its 1-based position in first-appearance order.
                        Parameter? pontosAtendeParameter = uniqueTubes[i].LookupParameter("N° de pontos que atende");
                        if (pontosAtendeParameter != null)
                        {
                            pontosAtendeParameter.Set(uniqueTubesCount[i]);
                        }
                        Parameter? identifierParameter = uniqueTubes[i].LookupParameter("Identificador");
                        if (identifierParameter != null)
                        {
                            identifierParameter.Set(i + 1);
                        }
                    }
                    for (int i = 0; i < finalSanitaryUnits.Count; i++)
                    {
                        var pressureParameter = finalSanitaryUnits[i].get_Parameter(BuiltInParameter.RBS_CALCULATED_LOSS_COEFFICIENT);
                        // The fixture's pressure is written as text with a comma decimal
                        // separator. For example, 12.345 becomes "12,35", and an empty path gives
                        // "0". DownstreamPressure[i] is assumed to belong to finalSanitaryUnits[i].
                        var roundedPressure = Math.Round(calculatePressureResult.DownstreamPressure[i].LastOrDefault(), 2).ToString(System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',');
                        pressureParameter?.Set(roundedPressure);
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                progressWindow.Dispose();
                TaskDialog.Show("Aviso", "Não foi possível adicionar as pressões calculadas nos tubos\n\n" + ex.Message);
            }

            progressWindow?.SetText("Gerando memorial...", 10);
            var memorialWaterDistribution = GetMemorialData.GetWaterDistributionData(document);
            List<SanitaryUnitMemorial> memorialData = new List<SanitaryUnitMemorial>();
            // A memorial entry is built per path from that path's row of every result array plus
            // the shared tank pressure. A path that throws shows a warning and is skipped, so
            // memorialData.Count can be smaller than the number of paths.
            for (int i = 0; i < elementsUpstream.Count; i++)
            {
                try
                {
                    memorialData.Add(GetMemorialData.GetUT_Data(finalSanitaryUnits[i], elementsUpstream[i], calculatePressureResult.IsTube[i], calculatePressureResult.Dn[i], calculatePressureResult.FixtureUnits[i], calculatePressureResult.Flow[i], calculatePressureResult.RealLength[i], calculatePressureResult.EqLength[i], calculatePressureResult.UpstreamPressure[i], calculatePressureResult.DownstreamPressure[i], calculatePressureResult.TankPressure));

                }
                catch (Exception ex)
                {
                    TaskDialog.Show("Aviso", "Não foi possível gerar o memorial do ponto " + finalSanitaryUnits[i].Name + "\n\n" + ex.Message);
                }
            }
            var memorialDataContext = new MemorialDataContext(memorialData, memorialWaterDistribution, sanitaryUnitsNotGiven ? null : sanitaryUnits);

            // Equivalent-length problems found during the main calculation are reported here,
            // after the results are written, and do not stop the method.
            if (calculatePressureResult.EqLengthError.Count > 0)
                FailureHandling.ShowCompEqError(calculatePressureResult.EqLengthError, document);
            if (failedSetParameter)
            {
                TaskDialog.Show("Aviso", "Os cálculos foram realizados, mas não foi possível adicionar as pressões nos tubos pois os parâmetros 'PRESSÃO MONTANTE (mca)' e 'PRESSÃO JUSANTE (mca)' não foram encontrados nos tubos.");
            }
            // The count reported is the number of memorial entries actually built, which can be
            // fewer than the number of fixtures traced.
            progressWindow?.ShowFinalMessage($"Cálculo de pressões para {memorialData.Count} pontos de utilização realizado com sucesso!");
            return memorialDataContext;
        }

    }
}
