/*
 * Lets the user pick the end element of a system and turns its pipe diameter parameter into a flow
 * rate text for a PressurizerSystemInfo.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using System;
using Autodesk.Revit.UI.Selection;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.Windows;
using System.Globalization;

namespace elletor.core
{
    internal class GetPressurizerSystemInfoEvent
    {
        public static Element PromptForUserSelectionElement(UIDocument uidoc)
        {
            var doc = uidoc.Document;
            var selection = uidoc.Selection;

            ISelectionFilter selFilter = new TubeSelectionFilter();
            // Only elements accepted by TubeSelectionFilter can be picked.
            Reference pickedReference = selection.PickObject(ObjectType.Element, selFilter, "Selecione o ponto final do sistema");
            if (pickedReference!=null)
            {
                return doc.GetElement(pickedReference);
                
            }
            return null;
        }

        public static PressurizerSystemInfo GetSystemInfo(Element finalElement)
        {
            

            var name = ElementUtils.GetFamilyNameAndType(finalElement);

            double diamMangueira = finalElement.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble();
            // The diameter is in Revit internal units; for 0.25 the square root is 0.5, so 0.3 ×
            // 0.5 × 60 gives 9.
            double vazaoMin = Math.Round(0.3 * Math.Sqrt(diamMangueira) * 60, 2);


            // The number is formatted with the current culture, so the decimal separator follows
            // the user's settings.
            var vazaoStr = vazaoMin.ToString(CultureInfo.CurrentCulture);

            return new PressurizerSystemInfo {  Name=name,FlowRate=vazaoStr};


        }
    }
}
