/*
 * Abstract base whose overridable steps do nothing by default; resultOutput delegates to
 * simpleResultOutput, which returns an empty list unless overridden.
 */
namespace Algorithm
{
    using System.Collections.Generic;

    public abstract class BasicClass
    {
        public virtual void parameterCalculate()
        {
        }

        public virtual void calculation()
        {
        }

        public virtual List<string> resultOutput()
        {
            return this.simpleResultOutput();
        }

        public virtual List<string> simpleResultOutput()
        {
            return new List<string>();
        }
    }
}
