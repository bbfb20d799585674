/*
 * Gathers hydraulic data for a pumping calculation from the Revit pipe run upstream of a selected
 * element. GetSystemInfo asks HidraulicUtils for the upstream chain and checks the chain's last
 * element and its pipe sequence. On the first failed check it shows an error and returns null.
 * Otherwise it reads diameters, roughness, real lengths and negative levels from the piping-system
 * variables, adds equivalent lengths and height differences, and computes total lengths, the
 * geometric head and a per-segment coefficient X. GetSystemInfoToPost reshapes that result into
 * per-pipe coefficients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    class GetPumpSystemInfoEvent
    {
        /// <summary>
        /// Returns null whenever a check fails, after telling the user why, so callers must treat
        /// null as an aborted calculation.
        /// </summary>
        public static PumpSystemInfo GetSystemInfo(Element finalElement, UIDocument uidoc)
        {
            ElementsUpstreamResult elementUpstream = HidraulicUtils.GetListElementUpstream(new List<Element>() { finalElement });

            // A non-empty message or a null list stops here, but a non-null ErrorMessage with an
            // empty Message passes and is handled further down.
            if (!string.IsNullOrEmpty(elementUpstream.ErrorMessage?.Message) || elementUpstream.ElementsUpstream == null)
            {
                ErrorMessage.Show(elementUpstream.ErrorMessage, uidoc);
                return null;
            }

            if (elementUpstream.ElementsUpstream.Count == 0)
            {
                TaskDialog.Show("Erro", "Não foi possível encontrar elementos a montante do ponto selecionado.");

                return null;
            }

            // Only the first upstream chain is used, here and for the labels, and the
            // piping-system variables below are also read from their first lists.
            List<Element> elements = elementUpstream.ElementsUpstream.FirstOrDefault();
            List<Element> EndElementDisconnected = new List<Element>();
            List<Element> InvalidEndElement = new List<Element>();
            List<Element> ConsecutiveOfPipe = new List<Element>();

            // A pipe or fitting at the chain's end with any free connector counts as disconnected.
            // An accessory counts as disconnected if any connector is free and as an invalid end
            // otherwise. Other categories pass unchecked.
            Element lastElement = elements.LastOrDefault();
            if (lastElement.IsOfCategory(BuiltInCategory.OST_PipeCurves) || lastElement.IsOfCategory(BuiltInCategory.OST_PipeFitting))
            {
                ConnectorSet conns = lastElement.GetConnectors();
                if (conns.Cast<Connector>().Any(c => !c.IsConnected))
                    EndElementDisconnected.Add(elements.LastOrDefault());

            }
            else if (lastElement.IsOfCategory(BuiltInCategory.OST_PipeAccessory))
            {
                // Accessories are family instances, so their connectors are read through
                // MEPModel.ConnectorManager.
                ConnectorSet connectors = ((FamilyInstance)lastElement).MEPModel.ConnectorManager.Connectors;
                if (connectors.Cast<Connector>().Any(c => !c.IsConnected))
                    EndElementDisconnected.Add(elements.LastOrDefault());
                else
                    InvalidEndElement.Add(elements.LastOrDefault());
            }

            // Records per index whether the element is a pipe and collects any pipe that directly
            // follows another pipe. For example, pipe, fitting, pipe, pipe gives true, false,
            // true, true and collects only index 3.
            List<bool> isPipe = new List<bool>();
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i].IsOfCategory(BuiltInCategory.OST_PipeCurves))
                {
                    if (isPipe.Any() && isPipe.Last() == true)
                    {
                        ConsecutiveOfPipe.Add(elements[i]);
                    }
                    
                    isPipe.Add(true);
                }
                else
                {
                    isPipe.Add(false);
                }
                    
            }

            // TESTA ELEMENTOS DESCONECTADOS
            if (EndElementDisconnected.Count > 0)
            {
                // Checks run in a fixed order: disconnected end, then invalid end, then
                // consecutive pipes. Only the first offending element is passed for display.
                ErrorMessage errorMessage = new ErrorMessage("Não foi possível efetuar os cálculos pois alguns elementos estão desconectados.", EndElementDisconnected.FirstOrDefault().Id);

                // MOSTRA O ERRO                
                ErrorMessage.Show(errorMessage, uidoc);
                return null;
            }

            // TESTA ELEMENTOS INVALIDOS
            if (InvalidEndElement.Count > 0)
            {
                ErrorMessage errorMessage = new ErrorMessage("O último elemento a montante do ponto deve ser uma peça hidrossanitária com conector de saída (geralmente reservatórios ou tomadas de água), crivos e outros acessórios de tubo " +
                    "não podem ser o último elemento do trecho. Caso o erro persista verifique se os conectores do acessório possuem a classificação de sistema 'GLOBAL'. Clique em 'Exibir' para verificar o acessório de tubo em questão e " +
                    "modifique a classificação do sistema de todos os conectores da peça em Editar Família.", 
                    InvalidEndElement.FirstOrDefault().Id);

                // MOSTRA O ERRO                
                ErrorMessage.Show(errorMessage, uidoc);
                return null;
            }

            // TESTA ELEMENTOS CONSECUTIVOS
            if (ConsecutiveOfPipe.Count > 0)
            {
                ErrorMessage errorMessage = new ErrorMessage("Não foi possível efetuar os cálculos pois existem tubos em sequência no seu projeto.", ConsecutiveOfPipe.FirstOrDefault().Id);

                // MOSTRA O ERRO                
                ErrorMessage.Show(errorMessage, uidoc);
                return null;
            }

            // MOSTRA A LISTA DE ELEMENTOS 
            if (elementUpstream.ErrorMessage != null)
            {
                // Reached only when ErrorMessage exists but its Message is empty. The dialog can
                // print the element list, yet the method returns null either way.
                TaskDialog dlg = new TaskDialog("Erro");

                // Dialog Message
                dlg.MainInstruction = elementUpstream.ErrorMessage.Message;

                // Add commmandLinks
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Exibir elementos a jusante da peça selecionada.");

                // Add common buttons
                dlg.CommonButtons = TaskDialogCommonButtons.Ok;

                TaskDialogResult result = dlg.Show();

                if (result.Equals(TaskDialogResult.CommandLink1))
                {
                    DebugUtils.PrintListE(elements, "Elementos a jusante");
                }

                return null;
            }

            // Receives all upstream chains, but only the first list of each variable is used
            // below.
            var pipingSystem = HidraulicUtils.GetPipingSystemVariables(elementUpstream.ElementsUpstream);

            // TESTA PARAMETROS OBRIGATORIOS
            if (pipingSystem.Error != null)
            {
                ErrorMessage.Show(pipingSystem.Error, uidoc);
                return null;
            }

            #region Extract the most relevant information

            List<double> niveisNeg = pipingSystem.NiveisNeg.First();
            List<double> dnM = pipingSystem.DnM.First();
            List<double> rugosidade = pipingSystem.Rugosidade.First();
            List<double> lReal = pipingSystem.LReal.First();

            var leqAndDz = Methods.GetLEquivalenteAndDz(elements);
            List<double> lEquivalente = leqAndDz.Item1;
            List<double> deltaZ = leqAndDz.Item2;

            // Elements returned in Item3 are reported once per family through ShowCompEqError.
            // This warns but does not stop the calculation.
            if (leqAndDz.Item3.Count > 0)
            {
                List<Element> errorMessageElements = new List<Element>();
                foreach (var elemError in leqAndDz.Item3)
                {
                    if (!errorMessageElements.Any(e => Methods.IsTheSameFamily(elemError, e)))
                        errorMessageElements.Add(elemError);
                }

                FailureHandling.ShowCompEqError(errorMessageElements, uidoc.Document);
            }



            // LTOTAL
            List<double> lTotal = Methods.GetLTotal(lReal, lEquivalente);

            // HG
            double hg = deltaZ.Sum() + niveisNeg.Sum();

            // X E ROUGHNESS (DnI é o mesmo que DnM)
            var roughness = rugosidade;
            var DnI = dnM;

            List<double> X = new List<double>();

            for (int i = 0; i < lTotal.Count(); i++)
            {
                // X = LTotal × 0.0826 / D⁵ per segment. For example, LTotal 10 and D 0.05 give
                // 0.826 / 3.125e-7 ≈ 2,643,200. DnI needs at least as many entries as lTotal.
                X.Add(lTotal[i] * 0.0826 / Math.Pow(DnI[i], 5));
            }

            string name = ElementUtils.GetFamilyName(finalElement);
            // The label names the first element of the chain as initial and the selected element
            // as final.
            string elementsUpstream = $"Elemento Inicial: {ElementUtils.GetFamilyNameAndType(elements.First())} " + $"\nElemento Final: {ElementUtils.GetFamilyNameAndType(finalElement)}";

            #endregion

            // TemperatureD is not set here, so GetSystemInfoToPost copies whatever value the
            // caller assigns before posting.
            return new PumpSystemInfo
            {
                Name = name,
                ElementsUpstream = elementsUpstream,
                E = roughness,
                DnI = DnI,
                X = X,
                HG = hg,
                LTotal = lTotal,
            };
        }

        public static PumpSystemInfoPost GetSystemInfoToPost(PumpSystemInfo pumpSystem)
        {
            PumpSystemInfoPost pumpSystemToPost = new PumpSystemInfoPost();
            List<PipeCoeficients> pipeCoeficients = new List<PipeCoeficients>();

            // Pairs the three lists by index over DnI.Count, so E and X need at least that many
            // entries.
            for (int i = 0; i < pumpSystem.DnI.Count; i++)
                pipeCoeficients.Add(new PipeCoeficients
                {
                    Diameter = pumpSystem.DnI[i],
                    Roughness = pumpSystem.E[i],
                    X = pumpSystem.X[i],
                });
            
            pumpSystemToPost.HG = pumpSystem.HG;
            // Temperature is marked JsonIgnore on the post model, so this value does not reach the
            // serialized body.
            pumpSystemToPost.Temperature = pumpSystem.TemperatureD;
            pumpSystemToPost.pipeCoeficients = pipeCoeficients;            

            return pumpSystemToPost;           
        }
    }
}
