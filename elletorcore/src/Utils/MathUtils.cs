/*
 * Numeric and geometric helpers for Revit XYZ values: closed-form roots of quadratics and cubics
 * returned as Complex lists, vector projections and changes of basis through Revit Transforms, a
 * Graham scan convex hull that feeds a rotating-edge search for the smallest-area rectangle around
 * points, and comparers that order elements by location. Roots3rdDegree dispatches to Bhaskara or
 * CubicSolve, and GetMinimumBoundingBox calls CalculateConvexHull, then GetRotationMatrix and
 * Rotate for each hull edge. Only X and Y take part in the hull and rectangle search. The methods
 * share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using elletor.res;

namespace elletor.core.Utils
{
    public static class MathUtils
    {
        /// <summary>
        /// Solves a·x²+b·x+c=0 and returns two entries; with a negative discriminant they are a
        /// conjugate pair sharing the real part, otherwise both imaginary parts stay 0. Example: 1,
        /// -3, 2 gives delta 1 and roots 2 then 1.
        /// </summary>
        public static List<Complex> Bhaskara(double a, double b, double c)
        {
            List<Complex> V =
            new List<Complex>() 
            {
                new Complex(0, 0),
                new Complex(0, 0)
            };

            double delta = ((b * b) - 4 * (a * c));

            if (delta < 0)
            {
                V[0].Real = V[1].Real = -b / (2 * a);
                V[0].Im = Math.Sqrt(-delta) / (2 * a);
                V[1].Im = -Math.Sqrt(-delta) / (2 * a);

            }
            else
            {
                V[0].Real = (-b + Math.Sqrt(delta)) / (2 * a);
                V[1].Real = (-b - Math.Sqrt(delta)) / (2 * a);
            }
            return V;

        }
        

        /// <summary>
        /// When a is 0 the cubic reduces to a quadratic, so the returned list then has two entries
        /// instead of three.
        /// </summary>
        public static List<Complex> Roots3rdDegree(double a, double b, double c, double d)
        {
            if (a == 0)
            {
                return Bhaskara(b, c, d);
            }

            return CubicSolve(a, b, c, d);
        }

        /// <summary>
        /// The sign of e = f³+g² picks the case: positive gives one real root and a conjugate pair,
        /// zero gives repeated real roots, and negative gives three distinct real roots by the
        /// cosine method.
        /// </summary>
        public static List<Complex> CubicSolve(double a, double b, double c, double d)
        {
            // Делим уравнение на 'a' и переназначаем коэффиценты
            b = b / a;
            c = c / a;
            d = d / a;

            double e, f, g, i, j, n, p, q;
            List<Complex> R123 =
            new List<Complex>() 
            {
                new Complex(0, 0),
                new Complex(0, 0),
                new Complex(0, 0)
            };


            // f and g are the terms of the reduced cubic after substituting x = t − b/3, and p
            // holds that b/3 shift, which is subtracted back from every root.
            f = ((3 * c) - (b * b)) / 9;
            g = -(27 * d) + b * ((9 * c) - 2 * (b * b));
            g /= 54;
            e = (f * f * f) + (g * g);
            p = b / 3;

            if (e > 0)
            {
                j = (g + Math.Sqrt(e));
                // Math.Pow returns NaN for a negative base with a fractional exponent, so the cube
                // root is taken of the magnitude and the sign is reapplied.
                j = j < 0 ? -Math.Pow(-j, 1/3.0) : Math.Pow(j, 1 / 3.0);
                n = (g - Math.Sqrt(e));
                n = n < 0 ? -Math.Pow(-n, 1/3.0) : Math.Pow(n, 1 / 3.0);
                R123[0].Real = -p + j + n;
                // p is reused, first as the shared real part of the conjugate pair (shift plus
                // half of j+n), then as the imaginary magnitude √3·(j−n)/2.
                p = p + ((j + n) / 2);
                R123[1].Real = R123[2].Real = -p;
                p = Math.Sqrt(3) * (-n + j) / 2;
                R123[1].Im = p;
                R123[2].Im = -p;
                return R123;

            }
            else if (e == 0)
            {
                // With e equal to 0 the roots are −p+2q and a double root −(q+p), and the
                // imaginary parts stay 0.
                q = (g < 0 ? -Math.Pow(-g,1 / 3.0) : Math.Pow(g, 1 / 3.0));
                R123[0].Real = -p + 2 * q;
                R123[1].Real = R123[2].Real = (-(q + p));
                return R123;
            }
            else
            {
                // A negative e implies a negative f, so flipping its sign makes √(f³) real and
                // g/√(f³) a valid Acos argument. Worked: x³−6x²+11x−6 gives f=−1/3, g=0, e=−1/27,
                // p=−2, angle π/2, q≈1.1547 and roots 3, 1, 2.
                f = -f;
                i = f * f * f;
                i = Math.Acos(g / Math.Sqrt(i));
                q = 2 * Math.Sqrt(f);
                R123[0].Real = -p + q * (Math.Cos(i / 3));
                R123[1].Real = -p + q * (Math.Cos((i + 2 * Math.PI) / 3));
                R123[2].Real = -p + q * (Math.Cos((i + 4 * Math.PI) / 3));
                return R123;
            }
        }

        /// <summary>
        /// Computes n×(v×n)/|n|², which equals v minus its component along n, so the result lies in
        /// the plane with normal n even when n is not unit length.
        /// </summary>
        public static XYZ GetProjectedVectorOnPlane(XYZ vector, XYZ normal)
        {
            var projected = normal
                .CrossProduct(vector.CrossProduct(normal) / normal.GetLength())
                .Divide(normal.GetLength());
            return projected;
        }

        public static XYZ Get2DVectorProjectionOnViewPlane(XYZ vector, XYZ right, XYZ up)
        {
            // |v|·cos(angle) is the signed length of v along each direction, so right and up serve
            // as the 2D axes and Z is set to 0.
            var x = vector.GetLength() * Math.Cos(vector.AngleTo(right));
            var y = vector.GetLength() * Math.Cos(vector.AngleTo(up));
            var projected = new XYZ(x, y, 0);
            return projected;
        }

        public static XYZ GetVectorProjection(XYZ vector, XYZ baseVector)
        {
            // The unit base direction is scaled by |v|·cosθ, giving the orthogonal projection of v
            // onto the line of baseVector; it points opposite baseVector when the angle exceeds
            // 90°.
            return baseVector.Normalize() *
                   vector.GetLength() *
                   Math.Cos(baseVector.AngleTo(vector));
        }

        public static XYZ RotateVectorAroundAxis(XYZ vectorToRotate, XYZ axisBasePoint, XYZ rotationAxis,
            double angleInRadians)
        {
            // The axis is normalized before the transform is built, and OfVector applies only the
            // rotation part, so the result is a rotation about an axis through the origin.
            var transform = Transform.CreateRotation(rotationAxis.Normalize(), angleInRadians);
            return transform.OfVector(vectorToRotate);
        }

        public static XYZ TransformVectorToNewBasis(XYZ originalVector, XYZ newBasisX, XYZ newBasisY, XYZ newBasisZ)
        {
            // The three vectors become the transform's basis, mapping coordinates in the new basis
            // to world; its inverse maps the world vector into that basis. Example: X=(0,1,0),
            // Y=(−1,0,0), Z=(0,0,1) turns (0,1,0) into (1,0,0).
            Transform newBasisTransform = Transform.Identity;
            newBasisTransform.BasisX = newBasisX;
            newBasisTransform.BasisY = newBasisY;
            newBasisTransform.BasisZ = newBasisZ;

            // Recuperar a transformada inversa para a nova base
            Transform inverseNewBasisTransform = newBasisTransform.Inverse;

            // Aplicar a transformada inversa ao vetor original
            XYZ transformedVector = inverseNewBasisTransform.OfVector(originalVector);

            return transformedVector;
        }

        /// <summary>
        /// Reads vectorToTransform as coordinates in the initial basis, maps them to world through
        /// that basis, then into coordinates of the new basis through the inverse of the second
        /// transform.
        /// </summary>
        public static XYZ TransformVectorBetweenBasis(
            XYZ vectorToTransform,
            XYZ initialBasisX,
            XYZ initialBasisY,
            XYZ initialBasisZ,
            XYZ newBasisX,
            XYZ newBasisY,
            XYZ newBasisZ)
        {
            Transform initialBasisTransform = Transform.Identity;
            initialBasisTransform.BasisX = initialBasisX;
            initialBasisTransform.BasisY = initialBasisY;
            initialBasisTransform.BasisZ = initialBasisZ;

            Transform newBasisTransform = Transform.Identity;
            newBasisTransform.BasisX = newBasisX;
            newBasisTransform.BasisY = newBasisY;
            newBasisTransform.BasisZ = newBasisZ;

            // Base inicial para base global
            XYZ transformedToGlobalVector = initialBasisTransform.OfVector(vectorToTransform);

            // Base global para nova base
            XYZ transformedBackToNewBasisVector = newBasisTransform.Inverse.OfVector(transformedToGlobalVector);

            return transformedBackToNewBasisVector;
        }


        public static List<XYZ> CalculateConvexHull(List<XYZ> points)
        {
            return GrahamScan(points);
        }

        /// <summary>
        /// Sorting by Y then X makes p0 the lowest point, leftmost on ties; the rest are ordered by
        /// polar angle around p0 and kept only while they make left turns, so a non-positive cross
        /// product pops the top and collinear points are dropped. Z is ignored.
        /// </summary>
        public static List<XYZ> GrahamScan(List<XYZ> points)
        {
            var sortedPoints = points.OrderBy(p => p.Y).ThenBy(p => p.X);
            XYZ p0 = sortedPoints.First();
            var hull = new List<XYZ> { p0 };
            // Only the very instance chosen as p0 is excluded, so another point with equal
            // coordinates stays in the list.
            hull.AddRange(sortedPoints.Where(p => !ReferenceEquals(p, p0)).OrderBy(p => PolarAngle(p0, p)).ToList());

            // Counts the sorted input rather than the hull, so this rejects inputs with fewer than
            // three points.
            if (hull.Count < 3)
            {
                throw new ArgumentException("At least 3 distinct points required", "points");
            }

            Stack<XYZ> stack = new Stack<XYZ>();
            stack.Push(hull[0]);
            stack.Push(hull[1]);

            for (int i = 2; i < hull.Count; i++)
            {
                // A Stack enumerates from the top, so ElementAt(1) is the point under the top, and
                // together with the top and hull[i] it forms the turn being tested.
                while (stack.Count > 1 && CrossProduct(stack.ElementAt(1), stack.Peek(), hull[i]) <= 0)
                {
                    stack.Pop();
                }

                stack.Push(hull[i]);
            }

            // ToList yields the top first, so the hull comes out in reverse of the
            // counter-clockwise push order.
            return stack.ToList();
        }
        /// <summary>
        /// Min and Max are coordinates in the rotated frame spanned by BasisX and BasisY, not world
        /// points; a world corner is Min.X·BasisX + Min.Y·BasisY, and their Z is 0.
        /// </summary>
        public class MinBoundingBoxResult
        {
            public XYZ Min { get; set; }
            public XYZ Max { get; set; }
            public XYZ BasisX { get; set; }
            public XYZ BasisY { get; set; }
            /// <summary>
            /// Width, height and Z extent; the Z extent is 0 for results built by
            /// GetMinimumBoundingBox.
            /// </summary>
            public XYZ Size => new XYZ(Max.X - Min.X, Max.Y - Min.Y, Max.Z - Min.Z);

            public MinBoundingBoxResult(XYZ minPoint, XYZ maxPoint, XYZ basisX, XYZ basisY)
            {
                Min = minPoint;
                Max = maxPoint;
                BasisX = basisX;
                BasisY = basisY;
            }
        }

        /// <summary>
        /// Tries each hull edge as a rectangle side: rotating every input point by minus the edge
        /// angle makes that edge horizontal, so the axis-aligned extents of the rotated points give
        /// a candidate, and the smallest area is kept, with the earlier edge winning ties.
        /// </summary>
        public static MinBoundingBoxResult GetMinimumBoundingBox(List<XYZ> points)
        {
            var convexHullPoints = CalculateConvexHull(points);

            double minArea = double.MaxValue;
            MinBoundingBoxResult minBoundingBox = null;
            for (int i = 0; i < convexHullPoints.Count; i++)
            {
                XYZ p0 = convexHullPoints[i];
                // The modulo wraps the last hull point back to the first so the closing edge is
                // tested too.
                XYZ p1 = convexHullPoints[(i + 1) % convexHullPoints.Count];

                XYZ edgeXY = p1 - p0;
                double angle = Math.Atan2(edgeXY.Y, edgeXY.X);

                // Rotate all points to align with the edge direction
                double[,] rotationMatrix = GetRotationMatrix(-angle);
                var rotatedPoints = points.Select(p => Rotate(p, rotationMatrix));

                double minX = rotatedPoints.Min(p => p.X);
                double maxX = rotatedPoints.Max(p => p.X);
                double minY = rotatedPoints.Min(p => p.Y);
                double maxY = rotatedPoints.Max(p => p.Y);

                double width = maxX - minX;
                double height = maxY - minY;
                double area = width * height;

                if (area < minArea)
                {
                    // BasisX is the edge direction and BasisY is it turned 90° counter-clockwise,
                    // undoing the rotation applied to the points so the extents map back to world
                    // XY.
                    XYZ basisX = new XYZ(Math.Cos(angle), Math.Sin(angle), 0);
                    XYZ basisY = new XYZ(-Math.Sin(angle), Math.Cos(angle), 0);
                    minArea = area;
                    minBoundingBox = new MinBoundingBoxResult(new XYZ(minX, minY, 0), new XYZ(maxX, maxY, 0),
                        basisX, basisY);
                }
            }

            return minBoundingBox;
        }

        /// <summary>
        /// Standard 2×2 counter-clockwise rotation matrix for an angle in radians.
        /// </summary>
        public static double[,] GetRotationMatrix(double angle)
        {
            return new double[,] { { Math.Cos(angle), -Math.Sin(angle) }, { Math.Sin(angle), Math.Cos(angle) } };
        }

        /// <summary>
        /// Rotates X and Y about the origin and keeps Z unchanged.
        /// </summary>
        public static XYZ Rotate(XYZ point, double[,] rotationMatrix)
        {
            double x = point.X * rotationMatrix[0, 0] + point.Y * rotationMatrix[0, 1];
            double y = point.X * rotationMatrix[1, 0] + point.Y * rotationMatrix[1, 1];
            return new XYZ(x, y, point.Z);
        }

        private static double PolarAngle(XYZ p0, XYZ p)
        {
            return Math.Atan2(p.Y - p0.Y, p.X - p0.X);
        }

        private static double CrossProduct(XYZ p0, XYZ p1, XYZ p2)
        {
            // 2D cross product of p0→p1 and p0→p2: positive for a left turn, zero when collinear,
            // negative for a right turn.
            return ((p1.X - p0.X) * (p2.Y - p0.Y) - (p1.Y - p0.Y) * (p2.X - p0.X));
        }

        /// <summary>
        /// Point-based elements give their point, curve-based ones the midpoint between the two
        /// curve ends (the chord midpoint for arcs), anything else XYZ.Zero.
        /// </summary>
        private static XYZ GetElementXYZ(Element element)
        {
            Location loc = element.Location;

            if (loc is LocationPoint locPoint)
            {
                return locPoint.Point;
            }

            if (loc is LocationCurve locCurve)
            {
                Curve curve = locCurve.Curve;
                XYZ p1 = curve.GetEndPoint(0);
                XYZ p2 = curve.GetEndPoint(1);
                return new XYZ((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2, (p1.Z + p2.Z) / 2); 
            }

            return XYZ.Zero;
        }

        public class XYZComparer : IComparer<XYZ>
        {
            /// <summary>
            /// Z values less than 0.5 apart after conversion to meters count as equal, so locations
            /// on roughly the same level fall through to Y ascending and then X, whose comparison
            /// is negated to order X descending.
            /// </summary>
            public int Compare(XYZ x, XYZ y)
            {
                // Primeiro, compare the Z values
                int compareZ = UnitUtils.ConvertFromInternalUnits(Math.Abs(x.Z - y.Z), UnitTypes.Meters) < .5
                    ? 0
                    : x.Z.CompareTo(y.Z);

                // If Z is the same, compare the Y values
                if (compareZ == 0)
                {
                    int compareY = x.Y.CompareTo(y.Y);
                    // If Y is the same, compare the X values
                    if (compareY == 0)
                        return -(x.X.CompareTo(y.X));
                    return compareY;
                }

                return compareZ;
            }
        }

        public class XYComparer : IComparer<XYZ>
        {
            /// <summary>
            /// Orders by Y and then X, both ascending, ignoring Z.
            /// </summary>
            public int Compare(XYZ x, XYZ y)
            {
                int compareY = x.Y.CompareTo(y.Y);
                // If Y is the same, compare the X values
                if (compareY == 0)
                {
                    int compareX = x.X.CompareTo(y.X);
                    return compareX;
                }

                return compareY;
            }
        }

        /// <summary>
        /// OrderByDescending reverses the comparer: higher Z bands first, then larger Y, then
        /// smaller X.
        /// </summary>
        public static List<Element> SortElementsXYZ(List<Element> elements)
        {
            var sortedElements = elements.OrderByDescending(element => GetElementXYZ(element), new XYZComparer()).ToList();
            return sortedElements;
        }

        /// <summary>
        /// Descending order of the XY comparer puts larger Y first, then larger X.
        /// </summary>
        public static List<Element> SortElementsXY(List<Element> elements)
        {
            var sortedElements = elements.OrderByDescending(element => GetElementXYZ(element), new XYComparer()).ToList();
            return sortedElements;
        }
    }
}
