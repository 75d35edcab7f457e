/*
 * Random float node: eval returns from plus Random.value times (to - from), and verify requires
 * both bounds to be float-typed.
 */
using System;

namespace com.drarezo.operator112.gamelogic.expressions
{
    public class Range : IExpr
    {
        public IExpr from;
        public IExpr to;

        /// <summary>
        /// With from 2, to 6 and Random.value 0.25, this gives 2 + 0.25 * 4 = 3; if either bound
        /// does not evaluate to a float, the result is 0.
        /// </summary>
        public object eval(object context)
        {
            var from = this.from.eval(context) as float?;
            var to = this.to.eval(context) as float?;
            if (from.HasValue && to.HasValue)
            {
                return from + (UnityEngine.Random.value*(to - from));
            }
            return 0;
        }

        public Type getReturnType(object context)
        {
            return typeof(float);
        }

        public void verify(object context)
        {
            var tFrom = from.getReturnType(context);
            if (tFrom != typeof(float))
            {
                throw new Exception(string.Format("Invalid type [{0}] at range start", tFrom));
            }
            var tTo = to.getReturnType(context);
            if (tTo != typeof(float))
            {
                throw new Exception(string.Format("Invalid type [{0}] at range end", tTo));
            }
        }
    }
}
