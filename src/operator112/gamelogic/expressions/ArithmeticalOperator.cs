/*
 * Expression node that adds or subtracts two numbers. verify requires both operands to report the
 * same numeric return type (int, long, float or double). eval picks the arithmetic from the
 * runtime type of the first operand's value.
 */
using System;

namespace com.drarezo.operator112.gamelogic.expressions
{
    public class ArithmeticalOperator : IExpr
    {
        public IExpr operand1;
        public IExpr operand2;
        /// <summary>
        /// Operator symbol; only "+" and "-" produce a result, and any other string makes eval
        /// return the error sentinel.
        /// </summary>
        public string type;

        public ArithmeticalOperator()
        {
        }

        public object eval(object context)
        {
            object v1 = operand1.eval(context);
            object v2 = operand2.eval(context);

            // Only the first value's type is inspected, and the second value is cast to that same
            // type, relying on verify having matched them. Example: 3 and 4 as ints with "+" give
            // a boxed int 7.
            Type t = v1.GetType();

            if (t == typeof(int))
            {
                if (type == "+")
                    return (int)v1 + (int)v2;

                if (type == "-")
                    return (int)v1 - (int)v2;
            }

            if (t == typeof(float))
            {
                if (type == "+")
                    return (float)v1 + (float)v2;

                if (type == "-")
                    return (float)v1 - (float)v2;
            }

            if (t == typeof(long))
            {
                if (type == "+")
                    return (long)v1 + (long)v2;

                if (type == "-")
                    return (long)v1 - (long)v2;
            }

            if (t == typeof(double))
            {
                if (type == "+")
                    return (double)v1 + (double)v2;

                if (type == "-")
                    return (double)v1 - (double)v2;
            }
            // Reached for an unsupported operator or for a value type outside the four handled
            // ones.
            return OperatorExpressions.ERROR;
        }

        public Type getReturnType(object context)
        {
            // The first operand's type stands for the result, since verify requires both operands
            // to match.
            return operand1.getReturnType(context);
        }

        public void verify(object context)
        {
            VerifyOperand(context, operand1, "1");
            VerifyOperand(context, operand2, "2");

            Type r1 = operand1.getReturnType(context);
            Type r2 = operand2.getReturnType(context);

            if (operand1.getReturnType(context) != operand2.getReturnType(context))
                throw new Exception(string.Format("Type mismatch for arithmetical operator -- {0} and {1}", r1, r2));
        }

        private void VerifyOperand(object context, IExpr operand, string pos)
        {
            Type r1 = operand.getReturnType(context);
            if (r1 == typeof(int))
                return;

            if (r1 == typeof(long))
                return;

            if (r1 == typeof(float))
                return;
            if (r1 == typeof(double))
                return;

            throw new Exception(string.Format("Unsupported operand {0} type -- {1}", pos, r1));
        }
    }
}
