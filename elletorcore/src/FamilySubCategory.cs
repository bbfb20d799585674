/*
 * A named subcategory of a FamilyCategory, with the Omniclass code compared against a family's own
 * and the parameter values to set.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace elletor.core
{
    public class FamilySubCategory
    {
        public string Name { get; set; }
        public FamilyCategory Category { get; set; }
        public string Omniclass { get; set; }

        public List<SetParameterData> ParametersToSet { get; set; }
    }
}
