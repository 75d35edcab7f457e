/*
 * Expression node holding a fixed value, which eval returns unchanged. Its return type is the
 * value's runtime type, or null when no value is set, and verify rejects a null value.
 */
using System;

namespace com.drarezo.operator112.gamelogic.expressions
{
    public class Const : IExpr
    {
        public object value;

        public Const()
        {
        }

        public object eval(object context)
        {
            return value;
        }

        public Type getReturnType(object context)
        {
            return value != null ? value.GetType() : null;
        }

        public void verify(object context)
        {
            if(value == null)
                throw new Exception("Internal error: const value is null");
        }
    }
}
