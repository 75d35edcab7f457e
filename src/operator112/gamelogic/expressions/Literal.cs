/*
 * Expression node that returns its stored string and always reports string as its type. verify
 * throws NotSupportedException, so verifying any tree that contains one fails.
 */
using System;

namespace com.drarezo.operator112.gamelogic.expressions
{
    public class Literal : IExpr
    {
        string value;

        public Literal()
        {
        }

        public object eval(object context)
        {
            return value;
        }

        public Type getReturnType(object context)
        {
            return typeof(string);
        }

        public void verify(object context)
        {
            throw new NotSupportedException("Literal expressions cannot be verified");
        }
    }
}
