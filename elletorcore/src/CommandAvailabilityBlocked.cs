/*
 * Availability check that keeps a command disabled in every context by always returning false.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    public class CommandAvailabilityBlocked : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return false;
        }
    }
}
