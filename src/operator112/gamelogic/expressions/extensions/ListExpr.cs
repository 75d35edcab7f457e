/*
 * Extension that builds a List of strings from its sub-expressions, evaluating each in order and
 * casting each result to string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.drarezo.operator112.gamelogic.expressions.extensions
{
    public class ListExpr : IExpr
    {
        private List<IExpr> wrapperExpr;
        public ListExpr(List<IExpr> wrapperExpr)
        {
            this.wrapperExpr = wrapperExpr;
        }

        public object eval(object context)
        {
            return wrapperExpr.Select(e => (string)e.eval(context)).ToList();
        }

        public Type getReturnType(object context)
        {
            return typeof(List<string>);
        }

        /// <summary>
        /// Every element must report string as its type; an empty argument list passes and
        /// evaluates to an empty list.
        /// </summary>
        public void verify(object context)
        {
            // only got strings supported for now
            if (wrapperExpr.Any(e => e.getReturnType(context) != typeof(string)))
            {
                throw new Exception("Only string lists are supported");
            }
        }
    }
}
