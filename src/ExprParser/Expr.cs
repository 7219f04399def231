/*
 * Plain parse-tree nodes that hold data only, in public fields with no behavior;
 * OptConverter.Convert turns each kind into an optimizable node. PlusExpr and MltExpr keep two
 * operand lists, Positive and Negative, which Convert carries over list for list, while PowExpr
 * has one list taken in order.
 */
using System.Collections.Generic;

namespace ExprParser
{
    /// The expression tree that OptExprWrapper.FromExpr takes
    public abstract class Expr
    {
    }

    public class NLiteralExpr : Expr
    {
        public double val;

        public NLiteralExpr(double val)
        {
            this.val = val;
        }
    }

    public class SLiteralExpr : Expr
    {
        public string val;

        public SLiteralExpr(string val)
        {
            this.val = val;
        }
    }

    public class PlusExpr : Expr
    {
        public List<Expr> Positive;
        public List<Expr> Negative;

        public PlusExpr(List<Expr> Positive, List<Expr> Negative)
        {
            this.Positive = Positive;
            this.Negative = Negative;
        }
    }

    public class MltExpr : Expr
    {
        public List<Expr> Positive;
        public List<Expr> Negative;

        public MltExpr(List<Expr> Positive, List<Expr> Negative)
        {
            this.Positive = Positive;
            this.Negative = Negative;
        }
    }

    public class PowExpr : Expr
    {
        public List<Expr> Positive;

        public PowExpr(List<Expr> Positive)
        {
            this.Positive = Positive;
        }
    }

    public class VarExpr : Expr
    {
        /// <summary>
        /// The name is also what Convert adds to the wrapper's unknown-type variable names.
        /// </summary>
        public string name;

        public VarExpr(string name)
        {
            this.name = name;
        }
    }
}
