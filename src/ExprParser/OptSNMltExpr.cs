/*
 * Models a string repeated a rounded numeric number of times as an expression node. Calc evaluates
 * the node from its children's already computed results. Optimize first optimizes both children,
 * then flattens a multiplicative string base into one string factor times a numeric product, folds
 * literal operands into a string literal, and drops a count of exactly 1. Save writes two tag
 * bytes followed by Base and Positive, and the reader constructor loads the children in that same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;

namespace ExprParser
{
    public sealed class OptSNMltExpr : OptSExprBase, IOptMltExpr, IOptExpr
    {
        public OptSExprBase Base;
        public OptNExprBase Positive;

        /// <summary>
        /// Reads res from both children, so Base and Positive must already have been evaluated
        /// before this runs.
        /// </summary>
        internal void Calc()
        {
            var aLen = Base.res;
            var nBad = Positive.res;
            if (double.IsInfinity(nBad) || double.IsNaN(nBad))
                throw new CannotConvertToIntException(this, nBad);
            // Rounds by adding 0.5 and then truncating toward zero through BigInteger(double): 2.6
            // becomes 3.1 and then 3, 2.4 becomes 2, and -1.4 becomes -0.9 and then 0, which gives
            // an empty string rather than the negative-count error. -1.6 becomes -1, which throws.
            var nGood = new BigInteger(nBad + 0.5);
            if (nGood < 0)
                throw new CanNotMltNegStringException(this, nGood);
            // The product is a BigInteger, so it cannot overflow before the int.MaxValue check;
            // "ab" times 3 gives a capacity of 6.
            var resLen = nGood * aLen.Length;
            if (resLen > int.MaxValue)
                throw new TooBigStringException(this, resLen);
            var sb = new StringBuilder((int)resLen);
            // An empty string or a zero count skips the loop and yields an empty string.
            for (int i = 1, cnt = (int)nGood; i <= cnt; i++)
                sb.Append(aLen);
            res = sb.ToString();
        }
        /// <summary>
        /// Reuses this node when f returns the same references for both children; otherwise builds
        /// a new node. A result of the wrong kind becomes null through the as casts.
        /// </summary>
        protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
        {
            var xBase = f(Base) as OptSExprBase;
            var xPositive = f(Positive) as OptNExprBase;
            return Base == xBase && Positive == xPositive ? this : new OptSNMltExpr
            {
                Base = xBase,
                Positive = xPositive
            };
        }

        public OptSNMltExpr(OptSExprBase Base, OptNExprBase Positive) : base()
        {
            this.Base = Base;
            this.Positive = Positive;
        }

        protected internal OptSNMltExpr()
        {
        }

        /// <summary>
        /// Copies deeply by copying both children.
        /// </summary>
        public override OptExprBase Copy()
        {
            return new OptSNMltExpr((OptSExprBase)Base.Copy(), (OptNExprBase)Positive.Copy());
        }

        public bool AnyNegative() { return false; }
        /// <summary>
        /// As a multiplicative expression, the base and the count are both positive factors and
        /// there are no negative factors.
        /// </summary>
        public IEnumerable<OptExprBase> GetPositive()
        {
            return new OptExprBase[] { Base, Positive };
        }

        public IEnumerable<OptExprBase> GetNegative()
        {
            return new OptExprBase[] { };
        }

        public override IOptExpr Optimize(string[] nvn, string[] svn, string[] ovn)
        {
            // Children are optimized before this node is restructured.
            var res = (OptSNMltExpr)TransformAllSubExprs(a => a.Optimize(nvn, svn, ovn));
            OptSNMltExpr exNew;
            // Redistributes the factors of a multiplicative base: its only string factor becomes
            // the new Base, and every other factor joins the numeric product pos2.
            if (res.Base is IOptMltExpr xBase)
            {
                exNew = new OptSNMltExpr();
                var pos2 = new OptNNMltExpr();
                foreach (var oe in xBase.GetPositive())
                    if (oe is OptSExprBase xs)
                        if (exNew.Base == null)
                            exNew.Base = xs;
                        else throw new CannotMltALotStringsException(null, new object[] { null, null });
                    else pos2.Positive.Add(OptExprBase.AsDefinitelyNumExpr(oe, ThrowTooManyStrings));
                // A count that is itself a product is merged instead of nested, so (s*2)*(3*4)
                // becomes s*(2*3*4).
                if (res.Positive is OptNNMltExpr xRPositive)
                {
                    pos2.Positive.AddRange(xRPositive.Positive);
                    pos2.Negative.AddRange(xRPositive.Negative);
                }
                else pos2.Positive.Add(res.Positive);
                exNew.Positive = pos2;
            }
            else
                exNew = res;
            // Both operands are literals, so the result is folded now, with the same checks and
            // rounding as Calc.
            if (exNew.Base is IOptLiteralExpr && exNew.Positive is IOptLiteralExpr)
            {
                var aLen = exNew.Base.res;
                var nBad = exNew.Positive.res;
                if (double.IsInfinity(nBad) || double.IsNaN(nBad))
                    throw new CannotConvertToIntException(this, nBad);
                var nGood = new BigInteger(nBad + 0.5);
                if (nGood < 0)
                    throw new CanNotMltNegStringException(this, nGood);
                var resLen = nGood * aLen.Length;
                if (resLen > int.MaxValue)
                    throw new TooBigStringException(this, resLen);
                var sb = new StringBuilder((int)resLen);
                for (int i = 1, cnt = (int)nGood; i <= cnt; i++)
                    sb.Append(aLen);
                return new OptSLiteralExpr( sb.ToString() );
            }
            // Compared exactly to 1.0, so a literal 0.7, which Calc would round to 1, is kept
            // rather than dropped.
            if (exNew.Positive is IOptLiteralExpr && exNew.Positive.res == 1.0)
                return exNew.Base;
            return exNew;
        }

        public override void ClampLists()
        {
            Base.ClampLists();
            Positive.ClampLists();
        }

        public override void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S, Dictionary<string, ExprContextArea> NumChecks, Dictionary<string, ExprContextArea> StrChecks)
        {
            // The node produces a string, so a context that forbids strings is a type conflict.
            // Base is checked as string-only and Positive as number-only.
            if (!CB_S)
                throw new ConflictingExprTypesException(null, null);
            Base.DeduseVarsTypes(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn, false, true, NumChecks, StrChecks);
            Positive.DeduseVarsTypes(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn, true, false, NumChecks, StrChecks);
        }

        public override bool IsSame(IOptExpr oe)
        {
            return oe is OptSNMltExpr ex && ex.Base.IsSame(Base) && ex.Positive.IsSame(Positive);
        }

        public override IEnumerable<Action> GetCalc()
        {
            return new CalcIteratorBaseThenPositive { un = this };
        }

        public override void Save(System.IO.BinaryWriter bw)
        {
            // Load at 149 reads the children in this same order.
            bw.Write((byte)Bin.OpsBin.MltBin);
            bw.Write((byte)Bin.OpsBin.SMLTN);
            Base.Save(bw);
            Positive.Save(bw);
        }

        public OptSNMltExpr(System.IO.BinaryReader br, double[] nv, string[] sv, object[] ov)
        {
            this.Base = (OptSExprBase)Load(br, nv, sv, ov);
            this.Positive = (OptNExprBase)Load(br, nv, sv, ov);
        }

        /// <summary>
        /// Renders as "(base*count)" using the given variable name arrays.
        /// </summary>
        public override string ToString(string[] nvn, string[] svn, string[] ovn)
        {
            string res = "";
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            sb.Append(Base.ToString(nvn, svn, ovn));
            sb.Append("*");
            sb.Append(Positive.ToString(nvn, svn, ovn));
            sb.Append(")");
            res = sb.ToString();
            return res;
        }

        protected internal void ThrowTooManyStrings()
        {
            throw new CannotMltALotStringsException(null, new object[] { null, null });
        }

        public void SetWrapper(OptExprWrapper wrapper)
        {
            base.SetWrapper(wrapper);
        }
    }

}
