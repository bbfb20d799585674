/*
 * Estimates the flow at a second hydrant (H2) from pipe data read from a Revit model, and writes
 * it back to the model. Both pipe runs are first filtered to the pipes whose diameter equals that
 * of the last pipe in each list. For H1, head losses and pressures are built up so that the
 * residual pressure at H1 can be derived. For H2, head losses come from pipe plus equivalent
 * lengths. The flow formula combines these values, the result is written to the H2 element through
 * setParametersTask, and the same flow is returned.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace elletor.core {
    public class CalcularVazaoHidrante2 {
        public static async System.Threading.Tasks.Task<double> GetResult(Autodesk.Revit.UI.UIDocument uidoc, Element elementH1, Element elementH2, List<Element> elementsUpstreamH1, List<Element> elementsUpstreamH2, List<Element> pipesH1, List<Element> pipesH2, RevitTask setParametersTask) {
            //H1

            double H1DiameterValue = pipesH1.Last().get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble();
            // pipesH1 must be non-empty, or Last() above throws; Item2 of this result is used
            // later as positions into the equivalent-length list from elementsUpstreamH1.
            var H1PipesValue = Methods.GetElementsWithParamValue(pipesH1, H1DiameterValue);

            List<Element> H1Pipes = H1PipesValue.Item1;

            //H2
            double H2DiameterValue = pipesH2.Last().get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble();
            var H2PipesValue = Methods.GetElementsWithParamValue(pipesH2, H2DiameterValue);

            List<Element> H2Pipes = H2PipesValue.Item1;
            
            //Gets points and flow
            var checkPointsH1 = Methods.GetPointsAndFlow(H1Pipes);
            var checkPointsH2 = Methods.GetPointsAndFlow(H2Pipes);

            //H1
            var pointsH1 = checkPointsH1.Item1;
            var pointsFlowTypeH1 = checkPointsH1.Item2;
            
            //H2
            var pointsH2 = checkPointsH2.Item1;
            var pointsFlowTypeH2 = checkPointsH2.Item2;

            //Get Nivel
            List<double> nivelH1 = Methods.GetNivel(pointsH1, pointsFlowTypeH1);
            List<double> nivelH2 = Methods.GetNivel(pointsH2, pointsFlowTypeH2);

            //Diameters per element H1
            List<double> diameters_mmListH1 = new List<double>(); // Diametros em mm
            List<double> diameters_intListH1 = new List<double>(); // Diametros internos em (double)
            List<double> lengths_m = new List<double>(); // Comprimento em m

            // RBS_CALCULATED_SIZE and CURVE_ELEM_LENGTH are converted from Revit internal units
            // (feet) to mm and m, while the raw internal diameter is kept alongside for the
            // unit-loss call.
            foreach (Element pipeH1 in H1Pipes) {
                diameters_mmListH1.Add(UnitUtils.ConvertFromInternalUnits(pipeH1.get_Parameter(BuiltInParameter.RBS_CALCULATED_SIZE).AsDouble(), UnitTypes.Millimeters));
                diameters_intListH1.Add(pipeH1.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble());
                lengths_m.Add(UnitUtils.ConvertFromInternalUnits(pipeH1.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble(), UnitTypes.Meters));
            }

            //PerdaDeCargaUnitaria H1
            List<double> sJTotalListH1 = Methods.PerdaDeCargaUnitaria(diameters_intListH1, diameters_mmListH1, lengths_m).Item1;

            //Hf h2

            //Diameters per element H2
            List<double> diameters_mmListH2 = new List<double>(); // Diametros em mm
            List<double> lengths_mH2 = new List<double>(); // Comprimento em m
            
            // Only sizes and lengths are collected for H2, since its loss is computed from the
            // total length and mm diameter alone.
            foreach (Element pipeH2 in H2Pipes) {
                diameters_mmListH2.Add(UnitUtils.ConvertFromInternalUnits(pipeH2.get_Parameter(BuiltInParameter.RBS_CALCULATED_SIZE).AsDouble(), UnitTypes.Millimeters));
            
                lengths_mH2.Add(UnitUtils.ConvertFromInternalUnits(pipeH2.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble(), UnitTypes.Meters));
            }
                            
            var LeqAndDz = Methods.GetLEquivalenteAndDz(elementsUpstreamH1);
            List<double> leq = LeqAndDz.Item1;

            //Adiciona Leq a lista lengths relacionado H1

            List<double> lengths_mTotal = new List<double>(); // Comprimento em m relacionado TOTAL H1
            
            // Each index in Item2 must be a valid position in leq, or this lookup throws; the
            // result pairs an equivalent length with each filtered H1 pipe.
            foreach (var index in H1PipesValue.Item2) {
                lengths_mTotal.Add(leq[index]);
            }

            var DzCheck = LeqAndDz.Item2;

            //Comprimento total H1
            List<double> ljTotalH1 = Methods.GetLTotal(lengths_m, lengths_mTotal);

            //Hf total entre H1 à reservatorio
            List<double> hfTotalH1 = Methods.PerdaCargaTotal(sJTotalListH1, ljTotalH1);

            //Get Dz and Dh
            var settingDz_DH = Methods.GetDz_dH(nivelH1, hfTotalH1, DzCheck, 0);

            //Get P Montante e P Jusante
            var valuePJusanteAndMontante = Methods.GetPJusantePMontante(settingDz_DH);
            List<double> pressaoJusante = valuePJusanteAndMontante.Item1;
            
            //Hf h2

            //Get Leq and Dz H2
            var LeqAndDzH2 = Methods.GetLEquivalenteAndDz(elementsUpstreamH2);
            List<double> leqH2 = LeqAndDzH2.Item1;

            //Adiciona Leq a lista lengths relacionado H2

            List<double> lengths_mTotalH2 = new List<double>(); // Comprimento em m relacionado TOTAL H2

            // Same pairing as for H1: each H2PipesValue.Item2 index must exist in leqH2, otherwise
            // indexing fails.
            foreach (var index in H2PipesValue.Item2) {
                lengths_mTotalH2.Add(leqH2[index]);
            }
            
            //Comprimento total H2
            List<double> ljTotalH2 = Methods.GetLTotal(lengths_mH2, lengths_mTotalH2);
            //Perda Carga H2
            List<double> hfTotalH2 = Methods.PerdaDeCargaUnitaria(ljTotalH2, diameters_mmListH2);

            //Calcular vazão H2

                #region Calculo vazão H2
            double elementH1PressaoMinima = elementH1.LookupParameter("Pressão mínima em H1 (mca)").AsDouble();
            // Uses the last downstream pressure, so the list must be non-empty. Example: a minimum
            // of 10 mca and a last value of 4 give 6.
            double pressaoJusanteH1 = elementH1PressaoMinima - pressaoJusante[pressaoJusante.Count - 1];

                // LookupParameter returns null when the element has no parameter of that name, so
                // a missing "x" or "z" makes AsDouble throw.
                double xElementH2 = elementH2.LookupParameter("x").AsDouble();
                double zElementH2 = elementH2.LookupParameter("z").AsDouble();
                double hfTotalH2Sum = hfTotalH2.Sum();
                double nivelH2Sum = nivelH2.Sum();
                // Example: pressure 6, level sum 1, x 2, loss sum 0.5, z 0.5 gives sqrt(7/3) ≈
                // 1.528, and times 60000 that is about 91652. A negative numerator produces NaN.
                double vazaoH2 = Math.Sqrt((pressaoJusanteH1 + nivelH2Sum) / (xElementH2 + hfTotalH2Sum + zElementH2)) * 60000;

                #endregion

                #region SetParameter LPM
                // The written value uses the same expression as vazaoH2, so the parameter and the
                // return value agree.
                var h2Flow = new List<SetParameterVariables> {
                  new SetParameterVariables(
                      new List<Element>{elementH2},
                      "Vazão H2 (LPM)",
                      valueDouble: Math.Sqrt((pressaoJusanteH1 + nivelH2.Sum()) / (xElementH2 + hfTotalH2.Sum() + zElementH2)) * 60000
                      )
                  }
                    ;

                // Awaited before returning, so the parameter write has completed by the time the
                // caller receives the flow.
                await setParametersTask.Run(app => SetParameterEvent.SetParameters(app, h2Flow));
                #endregion

            return vazaoH2;
        }
    }
}
