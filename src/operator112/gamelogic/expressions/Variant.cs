/*
 * Weighted random choice: eval normalizes the weights in prob and returns the evaluated entry of
 * val at the same index, while verify checks that the values share one type and that the weights
 * are floats.
 */
using System;
using System.Linq;

namespace com.drarezo.operator112.gamelogic.expressions
{
    public class Variant : IExpr
    {
        public IExpr[] prob;

        public IExpr[] val;

        /// <summary>
        /// A non-float weight makes the result null. Weights 1 and 3 total 4, so with r at 0.5 the
        /// first step leaves 0.25 and the second leaves -0.5, choosing val[1]; only the chosen
        /// value is evaluated.
        /// </summary>
        public object eval(object context)
        {
            var probs = prob.Select(e => e.eval(context) as float?).ToArray();
            if (probs.Any(p => !p.HasValue))
            {
                return null;
            }

            var values = probs.Select(p => p.Value).ToArray();
            var totalSum = values.Sum();
    
            var r = UnityEngine.Random.value;
            for (int i = 0; i < values.Length; ++i)
            {
                r -= values[i]/totalSum;
                if (r <= 0)
                {
                    return val[i].eval(context);
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the first value's type, which verify requires all values to share.
        /// </summary>
        public Type getReturnType(object context)
        {
            return val[0].getReturnType(context);
        }

        public void verify(object context)
        {
            if (val.Length == 0)
            {
                throw new Exception("Empty range");
            }
            var types = val.Select(e => e.getReturnType(context)).Distinct().ToArray();
            if (types.Length > 1)
            {
                throw new Exception(string.Format("Range has non-homogenous types [{0}]",
                    string.Join(", ", types.Select(t => t.ToString()).ToArray())));
            }
            var otherTypes = prob.Select(e => e.getReturnType(context)).Where(t => t != typeof(float)).ToArray();
            if (otherTypes.Length > 0)
            {
                throw new Exception(string.Format("Range has not float types as probabilities [{0}]",
                    string.Join(", ", otherTypes.Select(t => t.ToString()).ToArray())));
            }
        }
    }
}
