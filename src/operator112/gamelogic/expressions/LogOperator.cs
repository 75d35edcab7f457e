/*
 * Binary comparison node that produces a bool. int and long values are compared as long, two
 * strings support only equality, and any other pair is converted to float before comparing. An
 * unsupported operator string yields the error sentinel.
 */
using System;

namespace com.drarezo.operator112.gamelogic.expressions
{
    public class LogOperator : IExpr
    {
        public IExpr operand1;
        public IExpr operand2;
        public string type;

        public LogOperator()
        {
        }


        /// <summary>
        /// Fixed as bool whatever the operands, even when eval returns the error sentinel.
        /// </summary>
        public Type getReturnType(object context)
        {
            return typeof (bool);
        }

        private bool isInt(Type t)
        {
            return t == typeof(int) || t == typeof(long);
        }

        private bool isFloat(Type t)
        {
            return t == typeof(double) || t == typeof(float);
        }

        public object eval(object context)
        {
            object v1 = operand1.eval(context);
            object v2 = operand2.eval(context);
            Type t1 = v1.GetType();
            Type t2 = v2.GetType();
            // Example: an int 7 and a long 7 compared with "==" both widen to long and give true.
            if (isInt(t1) && isInt(t2))
            {
                long l1 = Convert.ToInt64(v1);
                long l2 = Convert.ToInt64(v2);
                
                if (type == ">")
                    return l1 > l2;

                if (type == "<")
                    return l1 < l2;

                if (type == ">=")
                    return l1 >= l2;

                if (type == "<=")
                    return l1 <= l2;

                if (type == "==")
                    return l1 == l2;
            }
            else if (t1 == typeof (string) && t2 == typeof (string))
            {
                string s1 = (string) v1;
                string s2 = (string) v2;
                if (type == "==")
                    return s1 == s2;
            }
            else
            {
                
                // Mixed pairs land here too: an int 3 against a double 2.5 compares as 3f > 2.5f.
                // A string paired with a number is also parsed here by Convert.ToSingle.
                float l1 = Convert.ToSingle(v1);
                float l2 = Convert.ToSingle(v2);

                if (type == ">")
                    return l1 > l2;

                if (type == "<")
                    return l1 < l2;

                if (type == ">=")
                    return l1 >= l2;

                if (type == "<=")
                    return l1 <= l2;

                if (type == "==")
                    return l1 == l2;
            }

            return OperatorExpressions.ERROR;
        }

        public void verify(object context)
        {
            operand1.verify(context);
            operand2.verify(context);

            Type r1 = operand1.getReturnType(context);
            Type r2 = operand2.getReturnType(context);

            // verify is stricter than eval: int with float, or int with double, is rejected here
            // even though eval would compare them as floats.
            bool typeOk = false;

            if (r1 == typeof (string) && r2 == typeof (string))
            {
                typeOk = true;
                // Strings allow only "=="; for example "<" between two strings throws during
                // verify.
                if(type != "==")
                    throw new Exception(string.Format("Wrong comparison '{0}' for two strings", type));
            }
            else if (isInt(r1) && isInt(r2))
            {
                typeOk = true;
            }
            else if (isFloat(r1) && isFloat(r2))
            {
                typeOk = true;
            }

            if(!typeOk)
                throw new Exception(string.Format("Type mismatch for logical operator {0} [{1} -- {2}]", type, r1.ToString(), r2.ToString()));
        }
    }
}
