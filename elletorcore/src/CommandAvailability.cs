/*
 * Decides whether commands are enabled through two Revit availability checks. Both refuse family
 * documents and return false on any exception, such as when there is no active document. The
 * standard check needs an active logged-in user only while Api reports an internet connection. The
 * premium check always needs an active user who is premium or on a free trial.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace elletor.core
{
    public class CommandAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Offline, the login state is not checked, so the command stays usable in any project
            // document even with no user.
            if (Api.HasInternetConnection)
            {
                try
                {
                    var doc = applicationData.ActiveUIDocument.Document;
                    return !doc.IsFamilyDocument && LoginResponse.User != null && LoginResponse.User.IsActive;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                try
                {
                    var doc = applicationData.ActiveUIDocument.Document;
                    return !doc.IsFamilyDocument;
                }
                catch
                {
                    return false;
                }
            }
        }
    }    

    public class CommandAvailabilityPremium : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                if (applicationData.ActiveUIDocument.Document.IsFamilyDocument)
                    return false;

                return LoginResponse.User != null &&
                    (LoginResponse.User.IsPremium || LoginResponse.User.FreeTrial) &&
                    LoginResponse.User.IsActive;
            }
            catch
            {
                return false;
            }
        }
    }
}
