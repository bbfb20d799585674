using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace elletor.core
{
    public static class PublicMethods
    {
        public static Element FindElementByName(Document doc, Type targetType, string targetName)
        {
            // Returns the first exact, case-sensitive name match, or null. Among duplicates, the
            // collector's order decides.
            return new FilteredElementCollector(doc).OfClass(targetType).FirstOrDefault(x => x.Name == targetName);
        }

        public static Element FindFamilyByCategoryEquals(Document doc, Type targetType, string targetName, BuiltInCategory category)
        {
            return new FilteredElementCollector(doc).OfClass(targetType)
                .FirstOrDefault(x => x.Name == targetName && x.Category?.Id.IntegerValue == (int)category);
        }

        /// <summary>
        /// The download of the newest version that the running Revit can open; empty when there is none.
        /// </summary>
        public static string GetLatestUriDownload(List<DownloadLink> downloadLinks)
        {
            // Versions newer than the running one are dropped. For example, links for 21, 23 and
            // 25 with 24 running give 23's link. A null list or no match gives "".
            return downloadLinks?.Where(x => x.version <= RevitInfo.versionNum)
                .OrderByDescending(x => x.version).FirstOrDefault()?.urlDownload ?? "";
        }
    }
}
