using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace elletor.core
{
    internal class XYZEqualityComparer : IEqualityComparer<XYZ>
    {
        private double tolerance;
        /// <summary>
        /// Default tolerance is 1.0 / 100000, so points are treated as equal when their coordinates
        /// lie within 0.00001 of each other.
        /// </summary>
        internal XYZEqualityComparer(double tolerance = 1.0 / 100000)
        {
            this.tolerance = tolerance;
        }

        /// <summary>
        /// A null x throws, because IsAlmostEqualTo is called on it directly.
        /// </summary>
        public bool Equals(XYZ x, XYZ y)
        {
            return x.IsAlmostEqualTo(y, tolerance);
        }

        /// <summary>
        /// Points equal within the tolerance can round apart on any grid, so every point shares
        /// one hash code and Equals decides.
        /// </summary>
        public int GetHashCode(XYZ obj)
        {
            return 0;
        }
    }

}
