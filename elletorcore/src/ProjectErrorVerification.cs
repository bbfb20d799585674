/*
 * Checks the plumbing network of the active document and lists the problems it finds in a modal
 * window. Fixture types whose type mark lacks the UT_ prefix are reported. Fixture instances that
 * have the prefix are passed to HidraulicUtils.GetListElementUpstream. Each upstream chain it
 * returns is checked for an open or accessory end and for pipes joined without a fitting. Each
 * kind of problem becomes one ProjectFailures entry holding FailingElement wrappers for display.
 * The command fails only when the upstream search reports an error; problems it finds still end in
 * success.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace elletor.core
{
    [Transaction(TransactionMode.Manual)]
    class ProjectErrorVerification : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            List<ProjectFailures> errors = new List<ProjectFailures>();
            
            // This is a case-sensitive prefix test on the type mark. The fixture instances that
            // pass it are the starting points of the upstream search.
            FilterRule cmtCode = ParameterFilterRuleFactory.CreateBeginsWithRule(new ElementId(BuiltInParameter.ALL_MODEL_TYPE_MARK), "UT_", true);

            ElementParameterFilter cmtCodeFilter = new ElementParameterFilter(cmtCode);
            List<Element> elementListRight = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_PlumbingFixtures).WhereElementIsNotElementType().WherePasses(cmtCodeFilter).ToElements().ToList();

            FilterRule cmtCodeAbsence = ParameterFilterRuleFactory.CreateNotBeginsWithRule(new ElementId(BuiltInParameter.ALL_MODEL_TYPE_MARK), "UT_", true);
            ElementParameterFilter cmtCodeAbsenceFilter = new ElementParameterFilter(cmtCodeAbsence);
            // This collector returns fixture types rather than instances, so each wrong type is
            // listed once, however many instances use it.
            List<Element> elementTypeListWrong = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_PlumbingFixtures).WhereElementIsElementType().WherePasses(cmtCodeAbsenceFilter).ToElements().ToList();


            if (elementTypeListWrong.Any())
            {
                errors.Add(new ProjectFailures("Peça hidrossanitária não começa com UT_", FailureSeverity.Warning, elementTypeListWrong, "description"));
            }
                
            var elementsInSystemWithSanitaryUnit = HidraulicUtils.GetListElementUpstream(elementListRight, false); //obter todos os elementos a montante e uma lista para verificar parte dos erros

            // A non-empty error message or a null chain list stops the command before any window
            // opens.
            if (!string.IsNullOrEmpty(elementsInSystemWithSanitaryUnit.ErrorMessage?.Message) || elementsInSystemWithSanitaryUnit.ElementsUpstream == null)
            {
                ErrorMessage.Show(elementsInSystemWithSanitaryUnit.ErrorMessage, uiDoc);
                return Result.Failed;
            }

            List<List<Element>> upstreamElements = elementsInSystemWithSanitaryUnit.ElementsUpstream;
            List<Element> finalSanitaryUnits = elementsInSystemWithSanitaryUnit.FinalSanitaryUnits;
            
            List<Element> disconnectedElements = new List<Element>();
            List<Element> connectorSystemNone = new List<Element>();
            List<Element> pipesInSequence = new List<Element>();


            // Each list is one chain of elements traced upstream. Only its last element is checked
            // for how the chain ends.
            foreach (var listUpstream in upstreamElements)
            {
                Element lastUpstream = listUpstream.LastOrDefault();

                if (lastUpstream.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves || lastUpstream.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                {
                    // A pipe or fitting at the end with any free connector means the chain stops
                    // at an open end.
                    ConnectorSet connectors = PipeSystemUtils.GetConnectors(lastUpstream); //adicionando na lista final um tubo desconectado

                    if(connectors.Cast<Connector>().Any(c => !c.IsConnected))
                        disconnectedElements.Add(listUpstream.LastOrDefault());
                }

                else if (lastUpstream.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeAccessory)
                {

                    // An accessory at the end with a free connector counts as disconnected. A
                    // fully connected accessory that still ends the chain goes to the
                    // invalid-connector list. Ends in any other category are not reported.
                    ConnectorSet connectors = (lastUpstream as FamilyInstance).MEPModel.ConnectorManager.Connectors;

                    if(connectors.Cast<Connector>().Any(c => !c.IsConnected)) //adicionando na lista final um elemento desconectado
                        disconnectedElements.Add(listUpstream.LastOrDefault());
                    else
                        connectorSystemNone.Add(listUpstream.LastOrDefault());
                }


                // One flag is added per visited element. Only the last flag is read, and it tells
                // whether the previous element was a pipe.
                List<bool> isPipeInList = new List<bool>()
                { }; //adicionando na lista final tubos que estão em sequência

                // For a chain of pipe A, pipe B, fitting, pipe C, the flags become true, true,
                // false, true, so only B is added. A run of three pipes adds the second and the
                // third. A pipe found in several chains is added once per chain, because the list
                // is not deduplicated.
                foreach (var item in listUpstream)
	 		    {
                    if (item.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves)
                    {
                        //Se o item da lista é um Pipe
                        //então checar se também foi inserida a flag de um outro cano
                        // caso tenha sido inserido, isso significa que há ao menos 2 canos em sequência
                        if(isPipeInList.Any() && isPipeInList.Last()) pipesInSequence.Add(item);
                        isPipeInList.Add(true);
                    }
                    else
                    {
                        isPipeInList.Add(false);
                    }
                } 
            }

            // Each non-empty list becomes one warning entry, and an empty list adds nothing.
            if (disconnectedElements.Any())
            {
                errors.Add(new ProjectFailures("Elemento desconectado", FailureSeverity.Warning, disconnectedElements, "Existe um trecho com vazamento. Clique em 'Exibir' para verificar o elemento desconectado."));
            }

            if (connectorSystemNone.Any())
            {
                errors.Add(new ProjectFailures("Acessórios de tubo com conectores inválidos", FailureSeverity.Warning, connectorSystemNone, "O último elemento a montante do ponto de utilização deve ser uma peça hidrossanitária com conector de saída (geralmente reservatórios ou tomadas de água), crivos e outros acessórios de tubo não podem ser o último elemento do trecho. Caso o erro persista verifique se os conectores do acessório possuem a classificação de sistema 'GLOBAL'. Clique em 'Exibir' para verificar o acessório de tubo em questão e modifique a classificação do sistema de todos os conectores da peça em Editar Família."));
            }

            if (pipesInSequence.Any())
            {
                errors.Add(new ProjectFailures("Tubos em sequência", FailureSeverity.Warning, pipesInSequence, "Existem tubos em sequência no seu projeto, sem uma família de conexão entre eles." +
                    "Clique em 'Exibir' para verificar o tubo."));
            }


            SystemVerificationWindow verificationWindow = new SystemVerificationWindow(errors);
            // The dialog is modal, so the command returns only after it is closed. It returns
            // Succeeded whatever was found.
            verificationWindow.ShowDialog();

            return Result.Succeeded;
        }
    }

    /// <summary>
    /// One group of elements that share a kind of problem, with the severity and text shown for
    /// that group.
    /// </summary>
    public class ProjectFailures
    {
        public ProjectFailures(string type, FailureSeverity severity, List<Element> elements, string description = null)
        {
            FailureType = type;
            Severity = severity;
            Description = description;
            // Each element is wrapped at construction, so its name and thumbnail are read once,
            // here.
            Children = elements.Select(x => new FailingElement(x)).ToList();
        }

        public string FailureType { get; set; }
        public string Description { get; set; }
        public FailureSeverity Severity { get; set; }
        public List<FailingElement> Children { get; set; }
    }

    /// <summary>
    /// Display data for one element of a failure group.
    /// </summary>
    public class FailingElement
    {
        public FailingElement(Element element)
        {
            ElementId = element.Id;
            ElementName = ElementUtils.GetFamilyNameAndType(element);
            Thumbnail = ElementUtils.GetElementImage(element);
        }

        public string ElementName { get; set; }
        public ElementId ElementId { get; set; }
        /// <summary>
        /// The constructor does not set this property.
        /// </summary>
        public ElementId System { get; set; }
        public System.Drawing.Bitmap Thumbnail { get; set; }
    }


}
