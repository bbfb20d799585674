/*
 * Pairs a manufacturer item with the parameter values to set for it.
 */
using System.Collections.Generic;

namespace elletor.core
{
    public class PossibleFamilies
    {
        public ManufacturerItem ManufacturerItem { get; set;}
        public List<SetParameterData> ParametersToSet { get; set; }
    }
}
