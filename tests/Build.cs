/*
 * Short constructors for the expression trees, name sets and value dictionaries that the tests
 * pass to Compile, Optimize, FinalOptimize and Calc.
 */
using System.Collections.Generic;
using System.Linq;
using ExprParser;

namespace Program.Tests
{
    /// Expression trees and variable values made in the tests
    static class Build
    {
        public static Expr N(double v) => new NLiteralExpr(v);
        public static Expr S(string v) => new SLiteralExpr(v);
        public static Expr V(string name) => new VarExpr(name);
        /// <summary>
        /// Plus and Mlt put every part in the first list and leave the second empty; Div fills that
        /// second list with the divisor.
        /// </summary>
        public static Expr Plus(params Expr[] p) => new PlusExpr(p.ToList(), new List<Expr>());
        public static Expr Mlt(params Expr[] p) => new MltExpr(p.ToList(), new List<Expr>());
        public static Expr Div(Expr a, Expr b) => new MltExpr(new List<Expr> { a }, new List<Expr> { b });
        public static Expr Pow(params Expr[] p) => new PowExpr(p.ToList());
        /// <summary>
        /// FromExpr is given null as its second argument.
        /// </summary>
        public static OptExprWrapper Compile(Expr e) => OptExprWrapper.FromExpr(e, null);
        public static HashSet<string> Names(params string[] names) => new HashSet<string>(names);
        /// <summary>
        /// ToDictionary throws ArgumentException if a name is repeated.
        /// </summary>
        public static Dictionary<string, double> Nums(params (string, double)[] v) => v.ToDictionary(a => a.Item1, a => a.Item2);
        public static Dictionary<string, string> Strs(params (string, string)[] v) => v.ToDictionary(a => a.Item1, a => a.Item2);
    }
}
