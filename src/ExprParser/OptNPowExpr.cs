/*
 * Numeric power node over a list of operands evaluated left to right. Optimization optimizes each
 * operand, drops those PowerOptimizer marks, and collapses to a single operand or a number literal
 * when it can; at run time every operand's steps run before Calc folds their results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ExprParser
{
    /// a^b^c, taken left to right: ((a^b)^c)
    public sealed class OptNPowExpr : OptNExprBase, IOptPowExpr
    {
        public List<OptNExprBase> Positive;

        public OptNPowExpr(List<OptNExprBase> Positive)
        {
            this.Positive = Positive;
        }

        /// <summary>
        /// Reads an Int32 count and then that many operands, in the order Save writes them.
        /// </summary>
        public OptNPowExpr(BinaryReader br, double[] nv, string[] sv, object[] ov)
        {
            Positive = new List<OptNExprBase>();
            for (int i = 1, cnt = br.ReadInt32(); i <= cnt; i++)
                Positive.Add((OptNExprBase)Load(br, nv, sv, ov));
        }

        internal void Calc()
        {
            // Reads the operands' res fields directly, which GetCalc fills first. Example:
            // operands 2, 3, 2 give (2^3)^2 = 64, not 2^9 = 512.
            res = Positive[0].res;
            for (int i = 1; i < Positive.Count; i++)
                res = Math.Pow(res, Positive[i].res);
        }

        protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
        {
            var t = new NumericTransformer();
            t.Holder = new ExprTransformHolder(f);
            var p = Positive.ConvertAll(t.TransformNumeric);
            // A new node is built only when the transformer reports that some operand changed;
            // otherwise this node is returned.
            return t.need_copy ? new OptNPowExpr(p) : this;
        }

        public override IOptExpr Optimize(string[] nvn, string[] svn, string[] ovn)
        {
            var po = new PowerOptimizer(nvn, svn, ovn);
            po.PowerExpr = (OptNPowExpr)TransformAllSubExprs(po.OptimizeExpr);
            // When no operand changed, PowerExpr is this same object, so RemoveAll edits this
            // node's own list.
            po.PowerExpr.Positive.RemoveAll(po.IsUnitPowerBase);
            // A single remaining operand is returned by itself, as it needs no power step.
            if (po.PowerExpr.Positive.Count == 1)
                return po.PowerExpr.Positive[0];
            // All-literal operands are folded now, e.g. 2 and 3 become the literal 8.
            if (po.PowerExpr.Positive.All(a => a is IOptLiteralExpr))
            {
                po.PowerExpr.Calc();
                return new OptNLiteralExpr(po.PowerExpr.res);
            }
            return po.PowerExpr;
        }

        public override void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S, Dictionary<string, ExprContextArea> NumChecks, Dictionary<string, ExprContextArea> StrChecks)
        {
            if (!CB_N)
                throw new ConflictingExprTypesException(typeof(double), null);
            ExecuteOnEverySubExpr(new ExprContextChecker(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn, NumChecks, StrChecks).DeduceTypes);
        }

        public IEnumerable<OptExprBase> GetPositive()
        {
            return Positive;
        }

        public override OptExprBase Copy()
        {
            return new OptNPowExpr(Positive.ConvertAll(a => (OptNExprBase)a.Copy()));
        }

        public override bool IsSame(IOptExpr oe)
        {
            // Operands must match pairwise and in order, so a^b and b^a are not the same.
            return oe is OptNPowExpr p && p.Positive.Count == Positive.Count && p.Positive.Zip(Positive).All(a => a.First.IsSame(a.Second));
        }

        public override void ClampLists()
        {
            // Trims the list's capacity to its count before the base class does its own trimming.
            Positive.Capacity = Positive.Count;
            base.ClampLists();
        }

        public override IEnumerable<Action> GetCalc()
        {
            return Positive.SelectMany(a => a.GetCalc()).Append(Calc);
        }

        public override void Save(BinaryWriter bw)
        {
            bw.Write((byte)4);
            bw.Write((byte)1);
            bw.Write(Positive.Count);
            foreach (var e in Positive)
                e.Save(bw);
        }

        public override string ToString(string[] nvn, string[] svn, string[] ovn)
        {
            var sb = new StringBuilder("(");
            // For operands a, b, c this gives "(a^b^c)".
            sb.Append(string.Join("^", Positive.Select(a => a.ToString(nvn, svn, ovn))));
            sb.Append(")");
            return sb.ToString();
        }
    }
}
