/*
 * Adds a shared text parameter, named by the data context, to the document and fills it on each
 * element with the first available value from a ranked list of source parameters. Execute fetches
 * or creates the definition, binds it to the prepared categories if not yet bound, and fills
 * values in the same transaction; each source is looked up on the instance, then on its type.
 */
using elletor.res;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Linq;


namespace elletor.core

{
    public class UnifyParameters
    {
        internal readonly string UNIVERSAL_DESCRIPTION_PARAMETER_GROUP_NAME = "Parâmetros ElleTor";

        public static void Execute(UnifyParametersDataContext dataContext)
        {
            Document document = dataContext.Document;

            ParamType ptype = new ParamType("Text");
            Definition paramDef = ParametersUtils.GetOrCreateSharedParameter(document, dataContext.ParamName, ptype);

            CategorySet categorySet = CategoryUtils.PrepareCategorySet(document);
            using (Transaction tx = new Transaction(document, "Adicionar parâmetro a todas as categorias"))
            {
                tx.Start();

                // An existing binding is kept as it is, so the category set applies only the first
                // time.
                if (!document.ParameterBindings.Contains(paramDef))
                {
                    InstanceBinding instanceBinding = document.Application.Create.NewInstanceBinding(categorySet);
                    document.ParameterBindings.Insert(paramDef, instanceBinding, BuiltInParameterGroup.PG_DATA);
                }
                // Values are written inside the open transaction, since Revit rejects model
                // changes outside one.
                UpdateProjectElementsValues(document, dataContext, dataContext.ParamName);

                tx.Commit();
            }
            TaskDialog.Show("Sucesso", $"Parâmetro {dataContext.ParamName} criado/atualizado com sucesso!");

        }

        private static void UpdateProjectElementsValues(Document document, UnifyParametersDataContext dataContext, string parameterName)
        {
            // Elements in categories without the binding have no such parameter and fall to the
            // null check.
            FilteredElementCollector elements = new FilteredElementCollector(document).WhereElementIsNotElementType();
            foreach (Element element in elements)
            {
                Parameter paramToSet = element.LookupParameter(parameterName);
                if (paramToSet == null || paramToSet.IsReadOnly) continue;
                SetParameterValue(element, dataContext, paramToSet);
            }
        }

        private static void SetParameterValue(Element element, UnifyParametersDataContext dataContext, Parameter param)
        {

            // SortedParameters sets priority: the first source with a value wins, and if none has
            // one the target keeps its old value.
            foreach (string paramName in dataContext.SortedParameters)
            {
                Parameter parameter = FindParameter(element, paramName);
                if (parameter != null && parameter.HasValue)
                {
                    string value = parameter.AsString();
                    // Numeric parameters store no string, so their formatted display text is used
                    // instead.
                    value = string.IsNullOrEmpty(value) ? parameter.AsValueString() : value;

                    param.Set(value);

                    break;
                }
            }
        }

        private static Parameter FindParameter(Element element, string paramName)
        {
            Parameter parameter = element.LookupParameter(paramName);
            if (parameter != null) return parameter;

            Element typeElement = element.Document.GetElement(element.GetTypeId());
            return typeElement?.LookupParameter(paramName);
        }
    }
}
