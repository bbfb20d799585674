using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace elletor.core
{
    /// <summary>
    /// The water network of the points of use: the paths walked upstream from them to the
    /// reservoir, and the flows, losses and pressures along those paths.
    /// </summary>
    public static class HidraulicUtils
    {
        /// <summary>
        /// Walks upstream from each piping inlet of each element, so a fixture with a cold and a hot
        /// water inlet gives two paths; FinalSanitaryUnits holds each path's element, index by index.
        /// A walk that stops at an open connector or at the system keeps its path, so that the
        /// callers report the element it stopped at; an inlet joined to nothing gives no path. Any
        /// other failure of the walk is returned as the error, without paths. With firstConnection
        /// each walk stops at the first pipe fitting.
        /// </summary>
        public static ElementsUpstreamResult GetListElementUpstream(List<Element> elements, bool firstConnection = false)
        {
            ElementsUpstreamResult result = new ElementsUpstreamResult { ElementsUpstream = new List<List<Element>>(), FinalSanitaryUnits = new List<Element>() };
            foreach (Element element in elements)
            {
                var inlets = PipeSystemUtils.GetConnectors(element).Cast<Connector>().Where(c => c.Domain == Domain.DomainPiping && c.Direction != FlowDirectionType.Out).ToList();
                foreach (Connector inlet in inlets)
                {
                    (List<Element> path, ErrorMessage error) = firstConnection ? Methods.GetFirstConnUpstream(element, inlet) : Methods.GetElementsUpstreamConn(element, inlet);
                    if (error != null && !error.Message.StartsWith("Desconexão") && !error.Message.StartsWith("A categoria do ultimo elemento"))
                        return new ElementsUpstreamResult { ErrorMessage = error };
                    if (path.Count == 0)
                        continue;
                    result.ElementsUpstream.Add(path);
                    result.FinalSanitaryUnits.Add(element);
                }
            }
            return result;
        }

        /// <summary>
        /// For each path (reversed in place by Methods.GetLEquivalenteAndDz, so that it runs from the
        /// reservoir), per pipe: the flow from the fixture units Revit sums in the pipe, Q = 0.3·√ΣP
        /// (L/s), the unit loss, and the pressures up- and downstream, starting from the tank's. A
        /// path without pipes gives empty lists. Unless vrpPass, the pressure after a reducing valve
        /// starts again from its "Pressão atual que sai da VRP (mca)".
        /// </summary>
        public static CalculatePressureResult CalculatePressures(List<List<Element>> elementsUpstream, ProgressWindow progressWindow = null, bool vrpPass = false)
        {
            CalculatePressureResult result = new CalculatePressureResult
            {
                Pipes = new List<List<Element>>(), IsTube = new List<List<bool>>(), Dn = new List<List<double>>(), Flow = new List<List<double>>(),
                FixtureUnits = new List<List<double>>(), E = new List<List<double>>(), HG = new List<double>(), RealLength = new List<List<double>>(),
                EqLength = new List<List<double>>(), EqLengthError = new List<Element>(), TotalLength = new List<List<double>>(),
                DownstreamPressure = new List<List<double>>(), UpstreamPressure = new List<List<double>>(), TankPressure = 0
            };
            progressWindow?.SetText($"Calculando pressões em {elementsUpstream.Count} trechos...", 10);

            foreach (List<Element> path in elementsUpstream)
            {
                (List<double> lEq, List<double> dZconn, List<Element> notCounted, List<bool> isTube) = Methods.GetLEquivalenteAndDz(path);
                List<Element> pipes = path.Where(x => x.IsOfCategory(BuiltInCategory.OST_PipeCurves)).ToList();
                ErrorMessage error = ReadPipes(pipes, isTube, path, out List<double> dn, out List<double> lReal, out List<double> e, out List<double> nivel);
                if (error != null)
                {
                    result.Error = error;
                    return result;
                }
                List<double> fixtureUnits = pipes.Select(x => x.get_Parameter(BuiltInParameter.RBS_PIPE_FIXTURE_UNITS_PARAM)?.AsDouble() ?? 0).ToList();
                List<double> flow = fixtureUnits.Select(x => 0.3 * Math.Sqrt(x)).ToList();
                List<double> pJusante = new List<double>(), pMontante = new List<double>();
                if (pipes.Count > 0)
                {
                    List<double> perdaUnitaria = Methods.PerdaDeCargaUnitariaAFAQ(flow, dn);
                    (pJusante, pMontante) = Methods.GetPJusantePMontante1(nivel, dZconn, perdaUnitaria, lReal, lEq, result.TankPressure);
                    if (!vrpPass)
                        RestartAfterVRP(path, pJusante, pMontante);
                }

                result.Pipes.Add(pipes);
                result.IsTube.Add(isTube);
                result.Dn.Add(dn);
                result.FixtureUnits.Add(fixtureUnits);
                result.Flow.Add(flow);
                result.E.Add(e);
                result.RealLength.Add(lReal);
                result.EqLength.Add(lEq);
                result.TotalLength.Add(Methods.GetLTotal(lReal, lEq));
                result.HG.Add(dZconn.Sum() - nivel.Sum());
                result.UpstreamPressure.Add(pMontante);
                result.DownstreamPressure.Add(pJusante);
                result.EqLengthError.AddRange(notCounted.Where(x => !result.EqLengthError.Any(y => y.Id == x.Id)));
            }
            return result;
        }

        /// <summary>
        /// The pipe data of each path that the pump and hydrant calculations take, pipes in order
        /// from the reservoir (the path itself is left as it is): level differences (outlet minus
        /// inlet), inner diameters and roughness in metres, and real lengths.
        /// </summary>
        public static PipingSystemVariablesResult GetPipingSystemVariables(List<List<Element>> elementsUpstream)
        {
            PipingSystemVariablesResult result = new PipingSystemVariablesResult { NiveisNeg = new List<List<double>>(), DnM = new List<List<double>>(), Rugosidade = new List<List<double>>(), LReal = new List<List<double>>() };
            foreach (List<Element> elements in elementsUpstream)
            {
                List<Element> path = Enumerable.Reverse(elements).ToList();
                List<Element> pipes = path.Where(x => x.IsOfCategory(BuiltInCategory.OST_PipeCurves)).ToList();
                result.Error = ReadPipes(pipes, path.Select(x => x.IsOfCategory(BuiltInCategory.OST_PipeCurves)).ToList(), path, out List<double> dn, out List<double> lReal, out List<double> e, out List<double> nivel);
                if (result.Error == null)
                    result.Error = pipes.Where(x => x.get_Parameter(BuiltInParameter.RBS_PIPE_ROUGHNESS_PARAM) == null)
                        .Select(x => new ErrorMessage("O tubo " + x.Name + " não possui o parâmetro de rugosidade.", x.Id)).FirstOrDefault();
                if (result.Error != null)
                    return result;
                result.NiveisNeg.Add(nivel.Select(x => -x).ToList());
                result.DnM.Add(dn.Select(x => x / 1000).ToList());
                result.Rugosidade.Add(e);
                result.LReal.Add(lReal);
            }
            return result;
        }

        /// <summary>
        /// Reads the pipes of a path ordered from the reservoir: inner diameter (mm), real length (m),
        /// roughness (m) and level difference, inlet minus outlet (m). Pipes in sequence, with no
        /// fitting between them, and pipes without an inner diameter can't be calculated: the error
        /// names the first one.
        /// </summary>
        private static ErrorMessage ReadPipes(List<Element> pipes, List<bool> isTube, List<Element> path, out List<double> dn, out List<double> lReal, out List<double> e, out List<double> nivel)
        {
            dn = new List<double>();
            lReal = new List<double>();
            e = new List<double>();
            nivel = new List<double>();
            for (int i = 1; i < isTube.Count; i++)
                if (isTube[i] && isTube[i - 1])
                    return new ErrorMessage("Não foi possível efetuar os cálculos pois existem tubos em sequência no seu projeto.", path[i].Id);
            foreach (Element pipe in pipes)
            {
                double diameter = UnitUtils.ConvertFromInternalUnits(pipe.get_Parameter(BuiltInParameter.RBS_PIPE_INNER_DIAM_PARAM)?.AsDouble() ?? 0, UnitTypes.Millimeters);
                if (diameter <= 0)
                    return new ErrorMessage("O tubo " + pipe.Name + " não possui diâmetro interno.", pipe.Id);
                dn.Add(diameter);
                lReal.Add(UnitUtils.ConvertFromInternalUnits(pipe.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble(), UnitTypes.Meters));
                e.Add(UnitUtils.ConvertFromInternalUnits(pipe.get_Parameter(BuiltInParameter.RBS_PIPE_ROUGHNESS_PARAM)?.AsDouble() ?? 0, UnitTypes.Meters));
            }
            (List<List<Point>> points, List<List<FlowDirectionType>> flows) = Methods.GetPointsAndFlow(pipes);
            nivel = Methods.GetNivel(points, flows);
            return null;
        }

        /// <summary>
        /// From the first pipe after each reducing valve on the path, the pressures move by the
        /// difference between the valve's outlet pressure and the upstream pressure of that pipe.
        /// </summary>
        private static void RestartAfterVRP(List<Element> path, List<double> pJusante, List<double> pMontante)
        {
            int pipeIndex = 0;
            foreach (Element element in path)
            {
                if (element.IsOfCategory(BuiltInCategory.OST_PipeCurves))
                {
                    pipeIndex++;
                    continue;
                }
                Parameter vrpParameter = element.LookupParameter("Pressão atual que sai da VRP (mca)");
                if (vrpParameter?.HasValue != true || pipeIndex >= pMontante.Count)
                    continue;
                double delta = vrpParameter.AsDouble() - pMontante[pipeIndex];
                for (int j = pipeIndex; j < pMontante.Count; j++)
                {
                    pMontante[j] += delta;
                    pJusante[j] += delta;
                }
            }
        }
    }

    /// <summary>
    /// Pipe data per path, as GetPipingSystemVariables reads it; Error is set when a pipe lacks what
    /// the calculation needs.
    /// </summary>
    public class PipingSystemVariablesResult
    {
        public List<List<double>> NiveisNeg { get; set; }
        public List<List<double>> DnM { get; set; }
        public List<List<double>> Rugosidade { get; set; }
        public List<List<double>> LReal { get; set; }
        public ErrorMessage Error { get; set; }
    }
}
