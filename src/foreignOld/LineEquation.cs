/*
 * Stores a line as Ax+By+C=0 and exposes its slope K as -A/B; for example, A=2 and B=1 give K=-2.
 */
namespace Algorithm
{
    //Ax+By+C=0
    public class LineEquation
    {
        public LineEquation()
        {
        }

        public LineEquation(double A, double B, double C)
        {
            this.A = A;
            this.B = B;
            this.C = C;
        }

        public double A;
        public double B;
        public double C;

        public double K
        {
            get { return -(A / B); }
        }
    }
}
