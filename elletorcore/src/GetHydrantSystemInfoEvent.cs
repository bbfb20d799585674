/*
 * Finds the two hydrants with the lowest downstream pressure in the model and builds the hydraulic
 * summary for them. Hydrant instances are collected, their upstream paths and pressures are
 * calculated, and the H1/H2 flags are first reset on every hydrant and then set on the two chosen
 * ones through the Revit task. Parameters of both hydrants fill two HydrantInfo objects. A
 * second-hydrant flow is then obtained and used to compute the pipe loss to H1, the head HM and
 * the loss on the stretch both hydrants share. Each failed step shows a message and returns null.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace elletor.core
{
    internal class GetHydrantSystemInfoEvent
    {
        /// <summary>
        /// Awaits two parameter writes and the second-hydrant flow calculation, so the caller must
        /// await it; a null result means a dialog or error message was already shown.
        /// </summary>
        public static async Task<HydrantSystemInfo> CheckLeastFavorableHydrantAsync(UIDocument uidoc, SetParameterEvent setParameterEvent, RevitTask setParametersTask)
        {

            // CHECK THE LEAST FAVORABLE HIDRANT HYDRANT & CALCULATE

            var doc = uidoc.Document;

            FilteredElementCollector col = new FilteredElementCollector(doc);

            var famInstCateFilter = new ElementCategoryFilter(BuiltInCategory.OST_PlumbingFixtures);


            // Instances of the plumbing fixtures category only, kept when their family name
            // contains "Hidrante" (case-sensitive); the list order is the index base used for
            // every per-hydrant list below.
            var allHydrants = col.WherePasses(famInstCateFilter).WhereElementIsNotElementType().
                Where(x => ElementUtils.GetFamilyName(x).Contains("Hidrante")).ToList();

            // With no hydrants the method stops here before any parameter is written.
            if (!allHydrants.Any() || allHydrants == null)
            {
                TaskDialog.Show("Aviso", "Não foram encontrados hidrantes no documento atual.");
                return null;
            }

            var upstreamResult = HidraulicUtils.GetListElementUpstream(allHydrants);

            // A non-empty error message or a null list both abort; the error is shown against the
            // active document.
            if (!string.IsNullOrEmpty(upstreamResult.ErrorMessage?.Message) || upstreamResult.ElementsUpstream == null)
            {
                ErrorMessage.Show(upstreamResult.ErrorMessage, uidoc);
                return null;
            }

            // An empty path list means no pipe run was traced from the hydrants, so pressures
            // cannot be calculated.
            if (upstreamResult.ElementsUpstream.Count == 0)
            {
                TaskDialog.Show("Erro", "Não foi possível encontrar elementos a montante dos pontos de utilização. Verifique se a tubulação que sai dos pontos chega no reservatório!");
                return null;
            }

            var elementsUpstream = upstreamResult.ElementsUpstream;

            var flowsMax = new List<double>();
            var nozzlePressures = new List<double>();
            foreach (var hydrant in allHydrants)
            {
                // The flow parameter is divided by 60000, so 250 becomes about 0.00417.
                flowsMax.Add(hydrant.LookupParameter("Vazão H1 (LPM)").AsDouble() / 60000);
                nozzlePressures.Add(hydrant.LookupParameter("Pressão mínima calculada no esguicho (mca)").AsDouble());
            }


            #region SEt Info
            //RESET H1 / H2 FLAGS ON ALL HYDRANTS

            var setAllHydrantsParameters = new List<SetParameterVariables>()
            {
                new SetParameterVariables(paramName: "H1", valueInt: 0, elements: allHydrants),
                new SetParameterVariables(paramName: "H2", valueInt: 0, elements: allHydrants)
            };

            try
            {
                // Clears H1 and H2 on every hydrant so that, after the marking below, only the two
                // chosen hydrants carry a flag of 1; any exception from the write is caught and
                // the calculation goes on.
                await setParametersTask.Run(app => SetParameterEvent.SetParameters(app, setAllHydrantsParameters));

            }
            catch (Exception)
            {
            }




            #endregion


            // Pressures are calculated along each upstream path; Dn, E, TotalLength, HG, Pipes and
            // RealLength of the result are read below with the same index as the hydrant.
            var pressResult = HidraulicUtils.CalculatePressures(elementsUpstream);

            if (pressResult.Error != null)
            {
                ErrorMessage.Show(pressResult.Error, uidoc);

                return null;
            }




            // At least two pressure lists are needed, because both the lowest and the
            // second-lowest hydrant are picked.
            if (pressResult == null || pressResult.DownstreamPressure.Count < 2)
            {
                return null;
            }


            // Each path is ranked by its last pressure value, ascending; for last values [12.4,
            // 9.1, 10.7] index1 is 1 and index2 is 2.
            var pressoes = pressResult.DownstreamPressure.Select((s, index) => new { press = s.Last(), index = index }).OrderBy(x => x.press);

            var index1 = pressoes.First().index;
            var index2 = pressoes.Skip(1).First().index;

            // The pressure index is used directly on allHydrants, so the pressure lists are taken
            // in the same order as the hydrant list.
            var H1 = allHydrants[index1];
            var H2 = allHydrants[index2];


            #region SEt Info
            //MARK WORST PRESSURE HYDRANTS

            var setLeastFavorableHydrantsParameters = new List<SetParameterVariables>()
            {
                new SetParameterVariables(paramName: "H1", valueInt: 1, elements: new List<Element>{H1}),
                new SetParameterVariables(paramName: "H2", valueInt: 1, elements: new List<Element>{H2} )
            };

            try
            {
                // Sets the flags only on the two picked hydrants, after the reset above has
                // cleared them everywhere.
                await setParametersTask.Run(app => SetParameterEvent.SetParameters(app, setLeastFavorableHydrantsParameters));
                Thread.Sleep(1000);
            }
            catch (Exception)
            {
            }

            #endregion

            var firstTypeH1 = doc.GetElement(H1.GetTypeId()) as ElementType;
            var firstTypeEspH1 = ElementUtils.LookUpTypeParameter(firstTypeH1, "Ø Esguicho (mm)").AsDouble();
            var firstTypeMangH1 = ElementUtils.LookUpTypeParameter(firstTypeH1, "Ø Mangueira (mm)").AsDouble();
            var firstTypeMinPressH1 = ElementUtils.LookUpParameter(H1, "Pressão mínima em H1 (mca)").AsDouble();
            var firstTypeMinPressH1Esgl = ElementUtils.LookUpParameter(H1, "Pressão mínima calculada no esguicho (mca)").AsDouble();
            var firstTypeHMangH1 = ElementUtils.LookUpParameter(H1, "▲H na mangueira").AsDouble();
            var firstTypeMinVazH1 = ElementUtils.LookUpParameter(H1, "Vazão H1 (LPM)").AsDouble();
            // Only the Error of this result is used; a failure aborts before the second hydrant is
            // read.
            var firstPipingSystem = HidraulicUtils.GetPipingSystemVariables(new List<List<Element>> { elementsUpstream[index1] });
            if (firstPipingSystem.Error != null)
            {
                ErrorMessage.Show(firstPipingSystem.Error, uidoc);
                return null;
            }
            var firstHydrant = new HydrantInfo()
            {
                DiamEsguicho = firstTypeEspH1,
                DiamMangueira = firstTypeMangH1,
                PressaoMinH = firstTypeMinPressH1,
                PressaoMinEsg = firstTypeMinPressH1Esgl,
                VazaoMin = firstTypeMinVazH1,
                PerdaCargaMangueira = firstTypeHMangH1,
                DnI = pressResult.Dn[index1],
                E = pressResult.E[index1],
                LTotal = pressResult.TotalLength[index1],
                HG = Math.Round(pressResult.HG[index1], 3),
                Name = ElementUtils.GetFamilyNameAndType(H1),
                ID = H1.Id
            };

            var secondTypeH2 = doc.GetElement(H2.GetTypeId()) as ElementType;
            var secondTypeEspH2 = ElementUtils.LookUpTypeParameter(secondTypeH2, "Ø Esguicho (mm)").AsDouble();
            var secondTypeMangH2 = ElementUtils.LookUpTypeParameter(secondTypeH2, "Ø Mangueira (mm)").AsDouble();
            // H2 is read through the same instance parameter names as H1.
            var secondTypeMinPressH2 = ElementUtils.LookUpParameter(H2, "Pressão mínima em H1 (mca)").AsDouble();
            var secondTypeMinPressH2Esgl = ElementUtils.LookUpParameter(H2, "Pressão mínima calculada no esguicho (mca)").AsDouble();
            var secondTypeHMangH2 = ElementUtils.LookUpParameter(H2, "▲H na mangueira").AsDouble();
            var secondTypeMinVazH2 = ElementUtils.LookUpParameter(H2, "Vazão H1 (LPM)").AsDouble();
            var secondHydrant = new HydrantInfo()
            {
                DiamEsguicho = secondTypeEspH2,
                DiamMangueira = secondTypeMangH2,
                PressaoMinH = secondTypeMinPressH2,
                PressaoMinEsg = secondTypeMinPressH2Esgl,
                VazaoMin = secondTypeMinVazH2,
                PerdaCargaMangueira = secondTypeHMangH2,
                DnI = pressResult.Dn[index2],
                E = pressResult.E[index2],
                LTotal = pressResult.TotalLength[index2],
                HG = Math.Round(pressResult.HG[index2], 3),
                Name = ElementUtils.GetFamilyNameAndType(H2),
                ID = H2.Id
            };


            // Receives both hydrants with their upstream paths and pipe lists; the value is
            // treated as the second hydrant's flow and added to H1's minimum flow below.
            var vazaoH2 = await CalcularVazaoHidrante2.GetResult(uidoc, H1, H2, elementsUpstream[index1], elementsUpstream[index2], pressResult.Pipes[index1], pressResult.Pipes[index2], setParametersTask);

            var diamsInt = new List<double>();

            foreach (var pipe in pressResult.Pipes[index1])
            {
                // Diameters are read in Revit internal units, one per pipe on H1's path.
                diamsInt.Add(pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble());
            }

            // Friction loss along H1's whole path, with Dn divided by 1000 and the total path
            // length.
            var hfPipe = FluidMechanics.GetDHSumHydrant(diamsInt, pressResult.E[index1], pressResult.Dn[index1].Select(x => x / 1000).ToList(), pressResult.TotalLength[index1]);

            // Required head at the source: pipe loss plus HG plus the minimum pressure at H1.
            var hm = hfPipe + firstHydrant.HG + firstHydrant.PressaoMinH;

            var qTotal = vazaoH2 + firstHydrant.VazaoMin;

            //Define te pipes that will be calculated the singular / secondary perda de carga
            var fittings = new List<Element>();
            var usedPipes = new List<int>();

            // Fittings and other elements on H1's path that also appear on H2's path, matched by
            // integer Id, form the shared stretch.
            for (int i = 0; i < elementsUpstream[index1].Count; i++)
            {
                if (elementsUpstream[index2].Select(x => x.Id.IntegerValue).Contains(elementsUpstream[index1][i].Id.IntegerValue))
                {
                    fittings.Add(elementsUpstream[index1][i]);
                }
            }
            // Stores positions in H1's pipe list rather than pipes; if H1 has pipes [A, B, C] and
            // H2 has [C, D], usedPipes is [2].
            for (int i = 0; i < pressResult.Pipes[index1].Count; i++)
            {
                if (pressResult.Pipes[index2].Select(x => x.Id.IntegerValue).Contains(pressResult.Pipes[index1][i].Id.IntegerValue))
                {
                    usedPipes.Add(i);
                }
            }
            var changedD = new List<double>();
            var changedE = new List<double>();
            var changedReal = new List<double>();


            foreach (int changedPipeIndex in usedPipes)
            {

                // Each stored position picks the matching diameter (divided by 1000), roughness
                // and real length of H1's data.
                changedD.Add(pressResult.Dn[index1].Select(x => x / 1000).ToList()[changedPipeIndex]);
                changedE.Add(pressResult.E[index1][changedPipeIndex]);
                changedReal.Add(pressResult.RealLength[index1][changedPipeIndex]);
            }

            // LEQUIVALENTE = LPerda + lsingular

            var singularPerdaCarga = Methods.GetLEquivalenteAndDz(fittings);
            // Item1 is taken as the equivalent lengths of the shared fittings and combined with
            // the shared pipes' real lengths into the lengths for the loss below.
            var changedLeq = singularPerdaCarga.Item1;
            var ltotal = Methods.GetLTotal(changedReal, changedLeq);

            // Loss on the shared stretch at the combined flow qTotal.
            var xh1h2 = FluidMechanics.GetDHSum(
              qBeforeinLPM: qTotal,
              e: changedE,
              dinMeters: changedD,
              lEquivalente: ltotal,
             20) / (3600d * 3600d);



            // VazaoMinTotal repeats the qTotal sum; DH is the friction loss on H1's path and XH1H2
            // the loss on the shared stretch.
            return new HydrantSystemInfo()
            {

                FirstHydrant = firstHydrant,
                SecondHydrant = secondHydrant,
                VazaoMinH2 = vazaoH2,
                VazaoMinTotal = vazaoH2 + firstHydrant.VazaoMin,
                DH = hfPipe,
                HM = hm,
                XH1H2 = xh1h2
            };

        }

    }

}
