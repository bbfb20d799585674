/*
 * Loads the saved refresh token from user settings into a shared static field and, when it is
 * non-empty, asks Authentication to refresh with it.
 */
#region Namespaces
using Autodesk.Revit.UI;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
#endregion
namespace elletor.core
{
    public class GetRefreshToken
    {
        public static string refreshToken;

        public static void Init()
        {
            refreshToken = elletor.core.Properties.Settings.Default.refreshToken;
            if (!string.IsNullOrEmpty(refreshToken))
                Authentication.Refresh(refreshToken);
        }
    }
}
