/*
 * Parses a small expression language into a tree of IExpr nodes and evaluates it against a
 * caller-supplied context. The constructor registers regex token definitions with a SimpleLexer
 * lexer and a few named extension constructors. Parse then tokenizes the string and descends
 * recursively through ExprList, LogicExpr, AritExpr and Expr, each calling the next and sharing
 * the current token through instance fields. Because each level calls the one below before
 * checking for its own operator, arithmetic binds tighter than comparisons, and ';' separates
 * whole statements. Run and RunParsed optionally call verify on the tree before eval.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using com.drarezo.operator112.gamelogic.expressions.extensions;
using SimpleLexer;
using UnityEngine;
using Random = UnityEngine.Random;

namespace com.drarezo.operator112.gamelogic.expressions
{
    public class OperatorExpressions
    {
        public static readonly object ERROR = ExpressionStatus.ERROR;
        public static readonly EmptyFuncLibrary EMPTY_FUNC_LIB = new EmptyFuncLibrary();
        /// <summary>
        /// r1 keeps a single-quoted run, spaces included, as one token. r3 accepts names that
        /// continue with letters, digits, '_', '&amp;' or '-', plus an optional braced number
        /// suffix such as {+0.5}.
        /// </summary>
        private static Regex r1 = new Regex("'[^']*'", RegexOptions.IgnoreCase);
        private static Regex r2 = new Regex("\\s+", RegexOptions.IgnoreCase);
        private static Regex r3 = new Regex("[a-zA-Z_]+[a-zA-Z0-9_&\\-]*({(\\+|\\-)?[0-9]?\\.?[0-9]+})?", RegexOptions.IgnoreCase);
        private static Regex r4 = new Regex("\\-?[0-9]+(\\.[0-9]+)?", RegexOptions.IgnoreCase);
        private static Regex r5 = new Regex("(<|>)=?", RegexOptions.IgnoreCase);
        private static Regex r6 = new Regex("==", RegexOptions.IgnoreCase);
        private static Regex r7 = new Regex("(\\+|\\-)?=", RegexOptions.IgnoreCase);
        private static Regex r8 = new Regex("(\\+|\\-)", RegexOptions.IgnoreCase);
        private static Regex r9 = new Regex("\\[|\\]|,|:|\\||\\.|;|{|}|\\(|\\)|\\$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Parser state shared by Parse and every helper: Parse resets the enumerator and flag, and
        /// each Next advances currentToken, so one parse must complete before another starts on
        /// this instance.
        /// </summary>
        private ILexer lexer;

        private IEnumerator<Token> tokens;

        private bool hasMoreTokens;

        private Token currentToken;

        /// <summary>
        /// Function names whose calls build a dedicated node from the raw argument list instead of
        /// a FuncCall; they are matched against the first segment of the called name.
        /// </summary>
        private Dictionary<string, Func<List<IExpr>, IExpr>> extensions =
            new Dictionary<string, Func<List<IExpr>, IExpr>>();

        public OperatorExpressions()
        {
            lexer = new Lexer();
            lexer.AddDefinition(new TokenDefinition("(tx)", r1));
            lexer.AddDefinition(new TokenDefinition("(ws)", r2));
            lexer.AddDefinition(new TokenDefinition("(tx)", r3));
            lexer.AddDefinition(new TokenDefinition("(nr)", r4));
            lexer.AddDefinition(new TokenDefinition("(log)", r5));
            lexer.AddDefinition(new TokenDefinition("(log)", r6));
            lexer.AddDefinition(new TokenDefinition("(op)", r7));
            lexer.AddDefinition(new TokenDefinition("(arit)", r8));
            lexer.AddDefinition(new TokenDefinition("(sep)", r9));
            extensions["Delay"] = (expr) => new DelayExpr(expr);
            extensions["L"] = (expr) => new ListExpr(expr);
            extensions["If"] = (expr) => new IfExpr(expr);
        }

        /// <summary>
        /// Parses, optionally verifies, then evaluates in one go; a null string yields null without
        /// parsing, and exceptions from parsing, verify or eval reach the caller.
        /// </summary>
        public object Run(object ctx, string exp, bool verify = true)
        {
            if (exp == null)
            {
                return null;
            }

            IExpr s = Parse(exp);
            if (verify)
            {
                s.verify(ctx);
            }

            return s.eval(ctx);
        }

        /// <summary>
        /// Same as Run for a tree already built by Parse, so one expression can be parsed once and
        /// evaluated many times.
        /// </summary>
        public object RunParsed(object ctx, IExpr expObj, bool verify = true)
        {
            if (expObj == null)
            {
                return null;
            }

            if (verify)
            {
                expObj.verify(ctx);
            }
            return expObj.eval(ctx);
        }

        public IExpr Parse(string p)
        {
            if (!string.IsNullOrEmpty(p))
            {
                // Full-width parentheses are mapped to ASCII so the '(' and ')' checks below
                // accept them.
                p = p.Replace('（', '(').Replace('）', ')');
            }
            tokens = lexer.Tokenize(p).GetEnumerator();
            hasMoreTokens = true;
            
            // Primes currentToken with the first non-whitespace token; every parse method expects
            // it to be loaded on entry.
            Next(true);
            var ret = ExprList();
            if (currentToken.Type == "(ws)")
            {
                Next(true);
            }
            // The whole input must be consumed: leftover tokens, such as the ')' in 'a)', make
            // this throw.
            ExpectType("(end)");
            return ret;
        }

        private void Next(bool ignoreWhitespace = true)
        {
            if (!hasMoreTokens)
            {
                throw new Exception("Unexpected EOF");
            }
            hasMoreTokens = tokens.MoveNext();
            currentToken = tokens.Current;
            // Whitespace tokens are skipped recursively, so several in a row are all dropped.
            if (currentToken.Type == "(ws)")
            {
                if (ignoreWhitespace)
                {
                    Next();
                }
            }
        }

        /// <summary>
        /// Splits on ';' into statements; a single statement is returned unwrapped, so 'a' gives
        /// that node and 'a;b' gives an ExprList of two.
        /// </summary>
        private IExpr ExprList()
        {
            var p = LogicExpr();
            var exprList = new List<IExpr>();
            exprList.Add(p);
            while (currentToken.Value == ";")
            {
                Next();
                exprList.Add(LogicExpr());
            }
            if (exprList.Count == 1)
            {
                return exprList[0];
            }
            return new ExprList()
            {
                expr = exprList.ToArray()
            };
        }

        /// <summary>
        /// Right-recursive: 'a &lt; b == c' gives a LogOperator with operand1 a and operand2 the
        /// node for 'b == c', with the operator text kept in type.
        /// </summary>
        private IExpr LogicExpr()
        {
            var p = AritExpr();
            if (currentToken.Type == "(log)")
            {
                var type = currentToken.Value;
                Next();
                var logop = new LogOperator
                {
                    operand1 = p,
                    operand2 = LogicExpr(),
                    type = type
                };
                return logop;
            }
            return p;
        }

        /// <summary>
        /// Also right-recursive, so '5 + 2 + 1' builds operand1 5 and operand2 the node for '2 +
        /// 1', with no precedence between + and -.
        /// </summary>
        private IExpr AritExpr()
        {
            var p = Expr();
            if (currentToken.Type == "(arit)")
            {
                var type = currentToken.Value;
                Next();
                return new ArithmeticalOperator()
                {
                    operand1 = p,
                    operand2 = AritExpr(),
                    type = type
                };
            }
            return p;
        }

        /// <summary>
        /// Parses one primary: a number, a name-based form (assignment, call or bare name), a
        /// bracketed random form, a braced group, a $-reference, or nothing where a statement ends.
        /// </summary>
        private IExpr Expr()
        {
            if (currentToken.Type == "(nr)")
            {
                return Digit();
            }
            if (currentToken.Type == "(tx)")
            {
                var ident = Ident();
                // For 'x = 1', 'x += 1' or 'x -= 1', the target is the parsed name and the right
                // side is a full LogicExpr, so 'x = a < b' assigns the comparison.
                if (currentToken.Type == "(op)")
                {
                    var type = currentToken.Value;
                    Next();
                    var op = new Operator
                    {
                        what = LogicExpr(),
                        where = ident,
                        type = type
                    };
                    return op;
                }
                if (currentToken.Value == "(")
                {
                    var argList = new List<IExpr>();
                    Next(true);
                    if (currentToken.Value != ")")
                    {
                        argList.Add(LogicExpr());
                        while (currentToken.Value == ",")
                        {
                            Next(true);
                            argList.Add(LogicExpr());
                        }
                    }
                    Expect(")");
                    // Only the first name segment is looked up, so 'If(c, a, b)' builds an IfExpr
                    // from its three argument nodes and no FuncCall is made.
                    if (extensions.ContainsKey(ident.props[0]))
                    {
                        return extensions[ident.props[0]].Invoke(argList);
                    }
                    var fc = new FuncCall()
                    {
                        name = ident,
                        argList = argList
                    };
                    return fc;
                }
                // A bare name evaluates to its text: 'a.b' becomes the constant string "a.b",
                // while '$a.b' returns the Ident node itself.
                return new Const() {value = String.Join(".", ident.props)};
            }
            if (currentToken.Value == "[")
            {
                Next();
                var from = LogicExpr();
                // '[w1:v1|w2:v2]' lists weight:value pairs for a Variant; for example,
                // [1:'a'|3:'b'] gives weights 1 and 3.
                if (currentToken.Value == ":")
                {
                    Next();
                    var to = LogicExpr();
                    var probList = new List<IExpr>();
                    var valsList = new List<IExpr>();
                    probList.Add(from);
                    valsList.Add(to);
                    while (currentToken.Value == "|")
                    {
                        Next();
                        from = LogicExpr();
                        Expect(":");
                        to = LogicExpr();
                        probList.Add(from);
                        valsList.Add(to);
                    }
                    Expect("]");
                    return new Variant()
                    {
                        prob = probList.ToArray(),
                        val = valsList.ToArray()
                    };
                }
                // '[from, to]' builds a Range between the two bounds.
                if (currentToken.Value == ",")
                {
                    Next();
                    IExpr to = LogicExpr();
                    Expect("]");
                    return new Range()
                    {
                        from = from,
                        to = to
                    };
                }
                //error
            }
            else if (currentToken.Value == "{")
            {
                Next();
                var ex = ExprList();
                Expect("}");
                return ex;
            }
            else if (currentToken.Value == "$")
            {
                Next();
                return Ident();
            }
            else if (currentToken.Type == "(end)" || currentToken.Value == "}" || currentToken.Value == ";")
            {
                return new Empty();
            }
            throw new Exception("Unexpected token [type: " + currentToken.Type + "] value = " + currentToken.Value);
        }

        /// <summary>
        /// Parses with the invariant culture so '1.5' reads the same under every system locale.
        /// </summary>
        private IExpr Digit()
        {
            var ret = new Const()
            {
                value = float.Parse(currentToken.Value, NumberStyles.Float,
                    CultureInfo.InvariantCulture)
            };
            Next();
            return ret;
        }

        /// <summary>
        /// Reads a dotted path of (tx) tokens into props; a '.' followed by any other token type
        /// throws.
        /// </summary>
        private Ident Ident()
        {
            var lst = new List<string>();
            lst.Add(Text(currentToken.Value));
            Next();
            while (currentToken.Value == ".")
            {
                Next();
                if (currentToken.Type != "(tx)")
                {
                    throw new Exception("Unexpected token " + currentToken.Value);
                }
                lst.Add(Text(currentToken.Value));
                Next();
            }
            return new Ident()
            {
                props = lst.ToArray()
            };
        }

        /// <summary>
        /// Strips one pair of enclosing single quotes, so 'two words' yields two words; unquoted
        /// text is returned unchanged.
        /// </summary>
        private string Text(string value)
        {
            if (value.StartsWith("'") && value.EndsWith("'"))
            {
                return value.Substring(1, value.Length - 2);
            }
            
            return value;
        }

        /// <summary>
        /// Both Expect helpers check the token, then consume it, leaving currentToken on the next
        /// non-whitespace token.
        /// </summary>
        private void Expect(string v)
        {
            if (currentToken.Value != v)
            {
                throw new Exception(string.Format("Unexpected token {0}, expected {1}", currentToken.Value, v));
            }
            Next(true);
        }

        private void ExpectType(string v)
        {
            if (currentToken.Type != v)
            {
                throw new Exception(string.Format("Unexpected token {0} [v = '{2}'], expected of type {1}",
                    currentToken.Type, v, currentToken.Value));
            }
            Next(true);
        }


    }
}
