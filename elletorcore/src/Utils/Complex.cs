namespace elletor.core.Utils
{
    /// <summary>
    /// A complex number whose parts can be written in place, as the root solvers fill them.
    /// </summary>
    public class Complex
    {
        public Complex(double real, double im)
        {
            Real = real;
            Im = im;
        }

        public double Real { get; set; }
        public double Im { get; set; }
    }
}
