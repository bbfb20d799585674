/*
 * Runs a queued family update inside a Revit external event by calling UpdateFamily on the family
 * passed in.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    public class CreateParametersExternalEvent : ExternalEventWrapper<FamilyToUpdate>
    {
        public override void Execute(UIApplication app, FamilyToUpdate family)
        {
            family.UpdateFamily();
        }
    }
}
