/*
 * Turns Revit model data into rows and section records for a water-supply design memorial.
 * GetWaterDistributionData reads the parameters of one reservoir annotation into a positional list
 * of display strings. GetUT_Data walks the elements upstream of one sanitary fixture and splits
 * them into sections wherever pipe diameter or weight changes. It fills each section from parallel
 * per-pipe lists with flow, velocity, head loss, pressures and heights. The two result classes
 * hold lists of that kind, and the two external-event classes pass finished memorials to
 * view-building routines when Revit runs the event.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using elletor.core.Converters;
using elletor.core.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace elletor.core
{
    public class GetMemorialData
    {
        /// <summary>
        /// Returns null when no generic annotation instance has a type name containing
        /// "Reservatório". Otherwise the result is positional, so readers depend on the order of
        /// the Add calls below. Missing parameters give null or empty entries instead of errors.
        /// </summary>
        public static List<string> GetWaterDistributionData(Document doc)
        {
            List<string> resultList = new List<string>();
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            // Only the first matching instance is read, even when several reservoir annotations
            // exist.
            AnnotationSymbol symbol = collector.OfCategory(BuiltInCategory.OST_GenericAnnotation).WhereElementIsNotElementType().Cast<AnnotationSymbol>().FirstOrDefault(x => x.AnnotationSymbolType.Name.Contains("Reservatório"));
            if (symbol == null)
                return null;
            string unit = symbol.LookupParameter("Unidade")?.AsString();
            string numberOfUnits = symbol.LookupParameter("N° de unidades atendidas")?.AsValueString();
            string consumptionPerUnit = symbol.LookupParameter("Consumo por unidade")?.AsValueString();
            string dailyConsumption = symbol.LookupParameter("Consumo Diário (CD)")?.AsValueString();
            string totalConsumption = symbol.LookupParameter("Consumo total")?.AsValueString();

            // These raw doubles feed arithmetic, so a missing parameter makes downstreamFlow null
            // through lifted nullable math. For example, daily consumption 10 and percentage 20
            // give 10 × 20 / 100 = 2.
            double? digitalDailyConsumtion = symbol.LookupParameter("Consumo Diário (CD)")?.AsDouble();
            double? digitalPercentage = symbol.LookupParameter("Porcentagem")?.AsDouble();
            double? downstreamFlow = (digitalDailyConsumtion * digitalPercentage) / 100;
            double? Qn = symbol.LookupParameter("Vazão Nominal (Qn)")?.AsDouble();
            double? speed = symbol.LookupParameter("Velocidade")?.AsDouble();
            resultList.Add(symbol.LookupParameter("Ocupação")?.AsString());
            resultList.Add(consumptionPerUnit);
            resultList.Add(unit);
            resultList.Add(numberOfUnits + " " + unit);
            // Builds a readable formula from the formatted strings, such as "200 X 4 = 800".
            resultList.Add(consumptionPerUnit + " X " + numberOfUnits + " = " + dailyConsumption);
            resultList.Add(symbol.LookupParameter("Dias de consumo")?.AsValueString());
            resultList.Add(totalConsumption);
            resultList.Add(symbol.LookupParameter("Porcentagem")?.AsValueString());
            // A null nullable double prints as an empty string, so this entry is blank when either
            // input was missing.
            resultList.Add(downstreamFlow.ToString());
            // Total consumption plus the downstream share; null, and so an empty string, if either
            // part is missing.
            resultList.Add((symbol.LookupParameter("Consumo total")?.AsDouble() + downstreamFlow).ToString());
            resultList.Add(symbol.LookupParameter("Reservatório(s) escolhido(s)")?.AsValueString());
            resultList.Add(dailyConsumption);
            resultList.Add(symbol.LookupParameter("Consumo por mês")?.AsValueString());
            resultList.Add(symbol.LookupParameter("Lim. sup. de consumo (hidrô)")?.AsValueString());
            resultList.Add(symbol.LookupParameter("Lim. inf. de consumo (hidrô)")?.AsValueString());
            resultList.Add(Qn.ToString());
            resultList.Add(symbol.LookupParameter("Designação (hidrô)")?.AsValueString());
            resultList.Add(symbol.LookupParameter("Vazão Nominal (Qn)")?.AsValueString());
            // The next two or three entries exist only when Qn, and then speed, are present. This
            // shifts the index of the final "DN adotado" entry.
            if (Qn != null)
            {
                // Divides Qn by 3600, the seconds in an hour, rounded to three decimals; 3.6 gives
                // 0.001.
                resultList.Add(Math.Round((double)(Qn / 3600), 3).ToString());
                resultList.Add(symbol.LookupParameter("Velocidade")?.AsValueString());
                if (speed != null)
                {
                    // Diameter from continuity, D = sqrt(4Q / (πv)), with Q the per-second flow
                    // above.
                    resultList.Add(Math.Round(Math.Sqrt((double)(Qn / 3600 * 4 / (speed * Math.PI))), 3).ToString());
                }
            }
            resultList.Add(symbol.LookupParameter("DN adotado")?.AsValueString());

            return resultList;
        }

        /// <summary>
        /// isTube runs parallel to elementsUpstream. dn, peso, vazao, lReal, lEq and pJusante hold
        /// one entry per pipe and are indexed by the running pipe counter, so they must list pipes
        /// in the same upstream order. pReservatorio becomes the upstream pressure of the first
        /// section.
        /// </summary>
        public static SanitaryUnitMemorial GetUT_Data(Element element, List<Element> elementsUpstream, List<bool> isTube, List<double> dn, List<double> peso,
            List<double> vazao, List<double> lReal, List<double> lEq, List<double> pMontante, List<double> pJusante, double pReservatorio)
        {
            SanitaryUnitMemorial memorial = new SanitaryUnitMemorial();

            ElementType elementType = element.GetElementType(element.Document);
            string name = elementType.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS).AsString();

            // Type comments take priority as the display name; the family name is used only when
            // they are null or empty.
            memorial.Name = string.IsNullOrEmpty(name) ? element.GetFamilyName() : name;
            memorial.Ambient = element.GetElementRoomName();
            // Falls back to the start-level parameter when the element has no family level.
            memorial.Level = element.get_Parameter(BuiltInParameter.FAMILY_LEVEL_PARAM)?.AsValueString() ?? element.get_Parameter(BuiltInParameter.RBS_START_LEVEL_PARAM)?.AsValueString();

            List<Section_Data> sections = new List<Section_Data>();
            List<Element> elements = new List<Element>();
            List<Element> pipes = new List<Element>();
            // pipesCount is one past the current pipe's index in the per-pipe lists. increment
            // numbers section end points for naming, and elementCount counts the entries gathered
            // into the open section so its length slices can be taken.
            int pipesCount = 1, increment = 1, elementCount = 0;

            Element utPoint = null;

            for (int i = 0; i < elementsUpstream.Count(); i++)
            {
                Section_Data section = null;
                // The final element closes whatever section is still open, even without a diameter
                // change.
                if (i == elementsUpstream.Count - 1)
                {
                    List<Element> lastSectionElements = sections.LastOrDefault()?.Elements;
                    // Skipped when the last closed section already holds this element, matched by
                    // integer id, so it is not counted twice.
                    if (lastSectionElements != null && lastSectionElements.Any(x=>x.Id.IntegerValue == elementsUpstream[i].Id.IntegerValue))
                        continue;
                    elements.Add(elementsUpstream[i]);
                    elementCount++;
                    // Mudou o Diâmetro, existem dois acessórios de fixação consecutivamente ou é o último elemento da lista 
                    if (isTube[i])
                        pipes.Add(elementsUpstream[i]);
                    // Starting from 1, the first section is named IntToName(1)-IntToName(2); each
                    // closed section advances the counter, so consecutive names share an end
                    // point.
                    increment++;
                    // DN comes from the last tube anywhere in isTube, converted to millimetres. V
                    // divides flow over 1000 by the circular area of DI in metres. For example, Q
                    // 0.5 with DI 20 gives 0.0005 / 0.000314 ≈ 1.59.
                    section = new Section_Data
                    {
                        Name = StringUtils.IntToName(increment - 1) + "-" + StringUtils.IntToName(increment),
                        DN = UnitUtils.ConvertFromInternalUnits(elementsUpstream[isTube.LastIndexOf(true)].get_Parameter(BuiltInParameter.RBS_CALCULATED_SIZE).AsDouble(), UnitTypes.Millimeters),
                        DI = dn[pipesCount - 1],
                        Peso = peso[pipesCount - 1],
                        Q = vazao[pipesCount - 1],
                        V = vazao[pipesCount - 1] / 1000 / (Math.PI * (dn[pipesCount - 1] / 1000) * (dn[pipesCount - 1] / 1000) / 4),
                        LReal = lReal.GetRange(pipesCount - elementCount, elementCount).Sum(),
                        LEq = lEq.GetRange(pipesCount - elementCount, elementCount).Sum(),
                    };
                    // The fixture itself becomes the last element of the final section.
                    elements.Add(element);
                    section.Elements = elements;
                    // The first value returned is used as a per-length loss. It is multiplied by
                    // real length for PCd and by equivalent length for PCl.
                    var result = Methods.PerdaDeCargaUnitariaAFAQ(new List<double> { section.Q }, new List<double> { section.DI }).FirstOrDefault();
                    section.PCd = result * section.LReal;
                    section.PCl = result * section.LEq;
                    // A later section starts at the downstream pressure of the pipe just before
                    // its slice. For pipesCount 5 and elementCount 2, the slice covers indices 3
                    // and 4 and Pmontante is pJusante[2].
                    section.Pmontante = !sections.Any() ? pReservatorio : pJusante[pipesCount - elementCount - 1];
                    section.Pjusante = pJusante.Last();

                    // If the connector lookup or point indexing throws, the heights keep their
                    // defaults and the section is still added.
                    try
                    {
                        List<XYZ> points = PipeSystemUtils.OuterMostConnectors(elements, element);
                        section.Hinicial = UnitUtils.ConvertFromInternalUnits(points[0].Z, UnitTypes.Meters);
                        section.Hfinal = UnitUtils.ConvertFromInternalUnits(points[1].Z, UnitTypes.Meters);
                    }
                    catch (Exception)
                    {
                    }
                    sections.Add(section);
                }
                else if (isTube[i])
                {
                    pipes.Add(elementsUpstream[i]);
                    elements.Add(elementsUpstream[i]);
                    elementCount++;
                    // Mudou o Diâmetro, existem dois acessórios de fixação consecutivamente ou é o último elemento da lista 
                    if (Math.Abs(dn[pipesCount] - dn[pipesCount - 1]) > 0.01 || Math.Abs(peso[pipesCount] - peso[pipesCount - 1]) > 0.01)
                    {
                        increment++;
                        section = new Section_Data
                        {
                            Name = StringUtils.IntToName(increment - 1) + "-" + StringUtils.IntToName(increment),
                            DN = UnitUtils.ConvertFromInternalUnits(elementsUpstream[i].get_Parameter(BuiltInParameter.RBS_CALCULATED_SIZE).AsDouble(), UnitTypes.Millimeters),
                            DI = dn[pipesCount - 1],
                            Peso = peso[pipesCount - 1],
                            Q = vazao[pipesCount - 1],
                            V = vazao[pipesCount - 1] / 1000 / (Math.PI * (dn[pipesCount - 1] / 1000) * (dn[pipesCount - 1] / 1000) / 4),
                            LReal = lReal.GetRange(pipesCount - elementCount, elementCount).Sum(),
                            LEq = lEq.GetRange(pipesCount - elementCount, elementCount).Sum(),
                        };
                        var result = Methods.PerdaDeCargaUnitariaAFAQ(new List<double> { section.Q }, new List<double> { section.DI }).FirstOrDefault();
                        section.PCd = result * section.LReal;
                        section.PCl = result * section.LEq;
                        section.Pmontante = !sections.Any() ? pReservatorio : pJusante[pipesCount - elementCount - 1];
                        // Downstream pressure of the slice's last pipe, or 0 if the slice is
                        // empty.
                        section.Pjusante = pJusante.GetRange(pipesCount - elementCount, elementCount).LastOrDefault();
                        section.Elements = elements;

                        try
                        {
                            List<XYZ> points = PipeSystemUtils.OuterMostConnectors(elements, utPoint);
                            section.Hinicial = UnitUtils.ConvertFromInternalUnits(points[0].Z, UnitTypes.Meters);
                            section.Hfinal = UnitUtils.ConvertFromInternalUnits(points[1].Z, UnitTypes.Meters);
                        }
                        catch (Exception)
                        {
                        }
                        sections.Add(section);
                        // A fresh list is needed because the closed section keeps a reference to
                        // the old one.
                        elements = new List<Element>();
                        elementCount = 0;
                    }
                    // Advances after every tube, whether or not a section was closed.
                    pipesCount++;
                }
                else
                {
                    // Non-pipe elements join the open section but leave elementCount unchanged, so
                    // they add no length or pressure lookups.
                    if (sections.Count > 0)
                        elements.Add(elementsUpstream[i]);
                    else if (sections.Count == 0)
                        elements.Add(elementsUpstream[i]);
                }
            }

            memorial.sections = sections;
            // Renders an 80×80 type preview and converts it to a 40×40 image.
            memorial.Thumbnail = BitmapToBitmapImage.ConvertToBitmapImage(elementType.GetPreviewImage(new System.Drawing.Size(80, 80)), 40, 40);
            // Read from the last section; Last throws if no section was built.
            memorial.AvailablePressure = memorial.sections.Last().Pjusante;
            memorial.utPoint = element;
            memorial.pipes = pipes;
            memorial.elementsUpstream = elementsUpstream;
            // Lower-casing makes the heater-name match case-insensitive.
            memorial.isAQ = memorial.elementsUpstream.Any(v =>
            {
                var familyAndType = v.GetFamilyNameAndType().ToLower();
                return familyAndType.Contains("boiler") || familyAndType.Contains("aquecedor") || familyAndType.Contains("termossolar");
            });

            return memorial;
        }
    }
    /// <summary>
    /// Holds nested lists whose inner lists have the types of GetUT_Data's per-element and per-pipe
    /// arguments. It also holds a tank pressure, elements with equivalent-length errors, and an
    /// Error that stays null unless set.
    /// </summary>
    public class CalculatePressureResult
    {
        public List<List<Element>> Pipes { get; set; }
        public List<List<bool>> IsTube { get; set; }
        public List<List<double>> Dn { get; set; }
        public List<List<double>> Flow { get; set; }
        public List<List<double>> FixtureUnits { get; set; }
        public List<List<double>> E { get; set; }
        public List<double> HG { get; set; }
        public List<List<double>> RealLength { get; set; }
        public List<List<double>> EqLength { get; set; }
        public List<Element> EqLengthError { get; set; }
        public List<List<double>> TotalLength { get; set; }
        public List<List<double>> DownstreamPressure { get; set; }
        public List<List<double>> UpstreamPressure { get; set; }
        public double TankPressure { get; set; }
        public ErrorMessage Error { get; set; } = null;
    }
    /// <summary>
    /// Pairs nested upstream element lists with an error message and a list of sanitary units.
    /// </summary>
    public class ElementsUpstreamResult
    {
        public List<List<Element>> ElementsUpstream { get; set; }
        public ErrorMessage ErrorMessage { get; set; }
        public List<Element> FinalSanitaryUnits { get; set; }
    }
    // Classe para criar a vista de pressão
    public class CreatePressureViewEvent : ExternalEventWrapper<ObservableCollection<SanitaryUnitMemorial>>
    {
        /// <summary>
        /// Runs when Revit raises the external event and builds one pressure view in the active
        /// document from a list copy of all memorials.
        /// </summary>
        public override void Execute(UIApplication app, ObservableCollection<SanitaryUnitMemorial> args)
        {
            ViewUtils.CreatePressureView(app.ActiveUIDocument, args.ToList());
        }
    }
    public class CreateSectionsViewEvent : ExternalEventWrapper<SanitaryUnitMemorial>
    {
        /// <summary>
        /// Builds section views in the active document from the sections of a single memorial.
        /// </summary>
        public override void Execute(UIApplication app, SanitaryUnitMemorial memorial)
        {
            ViewUtils.CreateSectionsView(app.ActiveUIDocument, memorial.sections);
        }
    }
}
