/*
 * Tracks one Revit family through the update workflow. FamilyToUpdate captures the family's name,
 * thumbnail and category id at construction, holds the user's chosen category and subcategory, and
 * creates the category's parameters through ParametersUtils. A status check compares the family
 * with the subcategory's allowed categories, Omniclass code and required parameters, and stores
 * the result as a FamilyUpdateStatus. FamilyComparer treats families as equal by element id, and
 * XYZComparer orders doubles and points within a tolerance.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using System.Drawing;
using elletor.core.Utils;
using System.Windows;

namespace elletor.core
{
    /// <summary>
    /// Equality uses element id rather than reference, so two Family wrappers for the same element
    /// count as one in sets and dictionaries.
    /// </summary>
    public class FamilyComparer : IEqualityComparer<Family>
    {
        public bool Equals(Family x, Family y)
        {
            if (Object.ReferenceEquals(x, y)) return true;
            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                return false;
            return x.Id.IntegerValue == y.Id.IntegerValue;
        }
        public int GetHashCode(Family family)
        {
            if (Object.ReferenceEquals(family, null)) return 0;

            // Hashes the same integer id that Equals compares, so equal families land in the same
            // bucket; null hashes to 0.
            return family.Id.IntegerValue.GetHashCode();
        }
    }

    public class XYZComparer
    {
        /// <summary>
        /// Values whose absolute difference is below this are treated as equal.
        /// </summary>
        public const double DEFAULT_TOLERANCE = 0.01312;  

        public static bool IsZero(double a, double tolerance = DEFAULT_TOLERANCE)
        {
            // The comparison is strict, so a difference exactly equal to the tolerance is not
            // zero.
            return tolerance > Math.Abs(a);
        }

        public static bool IsEqual(double a, double b, double tolerance = DEFAULT_TOLERANCE)
        {
            return IsZero(b - a, tolerance);
        }

        public static int Compare(double a, double b, double tolerance = DEFAULT_TOLERANCE)
        {
            return IsEqual(a, b, tolerance) ? 0 : (a < b ? -1 : 1);
        }

        /// <summary>
        /// Orders points lexicographically: X decides first, Y only when X is within tolerance,
        /// then Z. For example, (1, 5, 0) compared with (1.005, 2, 0) gives 1, because X counts as
        /// equal and Y is larger.
        /// </summary>
        public static int Compare(XYZ p, XYZ q, double tolerance = DEFAULT_TOLERANCE)
        {
            int d = Compare(p.X, q.X, tolerance);

            if (0 == d)
            {
                d = Compare(p.Y, q.Y, tolerance);

                if (0 == d)
                {
                    d = Compare(p.Z, q.Z, tolerance);
                }
            }
            return d;
        }
    }

    public class FamilyToUpdate
    {
        public Family Family { get; set; }
        public string Name { get; set; }
        public Bitmap Thumbnail { get; set; }
        public ElementId CategoryId { get; private set; }
        public FamilyCategory SelectedCategory { get; set; }
        public FamilySubCategory SelectedSubCategory { get; set; }
        public FamilyUpdateStatus Status { get; set; }


        /// <summary>
        /// Thumbnail and category id are read once here and are not refreshed if the family changes
        /// later.
        /// </summary>
        public FamilyToUpdate(Family family)
        {
            Family = family;
            Name = family.Name;
            Thumbnail = ElementUtils.GetElementImage(family);
            CategoryId = ElementUtils.GetFamilyCategoryId(family);
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure. A disallowed Revit category
        /// sets an error. An Omniclass mismatch, or any required parameter that is missing, gives
        /// "not updated" with no error. Only passing every check sets IsUpdated.
        /// </summary>
        private void CheckFamilyStatus(FamilySubCategory subCategory)
        {
            FamilyUpdateStatus status = new FamilyUpdateStatus
            {
                IsUpdated = false,
                HasErrors = true
            };

            string message = "";
            // The family's category id integer is cast straight to BuiltInCategory for the lookup.
            if (!subCategory.Category.AllowedRevitCategories.Contains((BuiltInCategory)CategoryId.IntegerValue))
            {
                string categoryNames = "";
                subCategory.Category.AllowedRevitCategories.ForEach(x => { categoryNames += Category.GetCategory(Family.Document, x).Name + ", "; });
                // "&#10;" is an XML line-break entity for display in the bound UI.
                message += $"- A categoria da família de '{subCategory.Name}' deve ser do(s) tipo(s): " + categoryNames + " &#10;";
                status.Message = message;
                Status = status; return;
            }

            // Compares the family's OMNICLASS_CODE string exactly with the subcategory's code.
            if (this.Family.get_Parameter(BuiltInParameter.OMNICLASS_CODE).AsString() != subCategory.Omniclass)
            {
                message += "Família não atualizada.";
                status.Message = message;
                status.HasErrors = false;
                Status = status; return;
            }

            foreach (CreateParameterData parameterToCreate in subCategory.Category.ParametersToCreate)
            {
                if (this.Family.LookupParameter(parameterToCreate.Name) is null)
                {
                    message += "Família não atualizada.";
                    status.Message = message;
                    status.HasErrors = false;
                    Status = status;
                    return;
                }
            }
            // Passing every check marks the family updated, with no errors.
            status.IsUpdated = true;
            status.HasErrors = false;
            Status = status;
        }

        /// <summary>
        /// Creates the selected category's parameters on the family. Any exception is shown in a
        /// message box and not rethrown, and Status is not changed here.
        /// </summary>
        public void UpdateFamily()
        {           

            try
            {
                ParametersUtils.CreateFamilyParameters(this.Family, this.SelectedCategory.ParametersToCreate);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }

        }
    }

}
