using System;
using Autodesk.Revit.DB;

namespace elletor.core
{
    public static class CategoryUtils
    {
        /// <summary>
        /// Every category of the document that can take a bound parameter.
        /// </summary>
        public static CategorySet PrepareCategorySet(Document document)
        {
            CategorySet categorySet = new CategorySet();
            // Tries every BuiltInCategory value.
            foreach (BuiltInCategory builtInCategory in Enum.GetValues(typeof(BuiltInCategory)))
            {
                // INVALID is skipped before the lookup. Categories this document lacks come back
                // null and are left out.
                Category category = builtInCategory == BuiltInCategory.INVALID ? null : Category.GetCategory(document, builtInCategory);
                if (category != null && category.AllowsBoundParameters)
                    categorySet.Insert(category);
            }
            return categorySet;
        }
    }
}
