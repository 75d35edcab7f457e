/*
 * Pairs an expression with the context it is evaluated against and a duty number. Run evaluates
 * the expression on that context.
 */
using com.drarezo.operator112.gamelogic.expressions;
namespace com.drarezo.operator112.gamelogic
{
    public class ScriptedEvent
    {
        public object Context;
        public int DutyToHappen;
        public IExpr Expression;

        public void Run()
        {
            Expression.eval(Context);
        }
    }
}
