/*
 * Collects the pipe-fitting instances whose family name contains "Luva" in any letter case. In one
 * transaction it compares each one's flip parameter with AddBushings.BushingMustBeInverted and
 * writes 1 or 0 only where they differ. The dialog reports the number of writes, not the number of
 * couplings found.
 */
using System;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    /// <summary>
    /// "Inverter luvas": sets the flip parameter of every coupling in the project by the rule used for
    /// brass bushings, and reports how many changed.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class InverterLuvas : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document document = commandData.Application.ActiveUIDocument.Document;
            // A fitting without a type gives a null index, and null >= 0 is false, so it is left
            // out.
            var luvas = new FilteredElementCollector(document)
                .OfCategory(BuiltInCategory.OST_PipeFitting)
                .WhereElementIsNotElementType()
                .Cast<FamilyInstance>()
                .Where(x => x.Symbol?.FamilyName.IndexOf("Luva", StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();

            int flipped = 0;
            using (Transaction transaction = new Transaction(document, "Inverter luvas"))
            {
                transaction.Start();
                foreach (var luva in luvas)
                {
                    // Either parameter name is accepted, the first taking precedence; a coupling
                    // with neither, or with a read-only one, is skipped and not counted.
                    var flipParameter = luva.LookupParameter("Inverter Sentido") ?? luva.LookupParameter("Inverter Sentido da Bucha");
                    if (flipParameter == null || flipParameter.IsReadOnly) continue;
                    int mustBeInverted = AddBushings.BushingMustBeInverted(luva) ? 1 : 0;
                    // A value of 1 where the rule also gives 1 is skipped, so a second run reports
                    // none.
                    if (flipParameter.AsInteger() == mustBeInverted) continue;
                    flipParameter.Set(mustBeInverted);
                    flipped++;
                }
                transaction.Commit();
            }

            TaskDialog.Show("Inverter luvas", flipped == 0 ? "Nenhuma luva invertida" : $"{flipped} luva(s) invertida(s)");
            return Result.Succeeded;
        }
    }
}
