/*
 * Represents a concatenation of operands already known to be strings, kept as one ordered list
 * with no subtracted terms. Optimize optimizes the children and splices in the added terms of
 * nested sums. It then drops empty string literals and folds literals: an all-literal list becomes
 * a single literal, and otherwise runs of adjacent literals are merged. GetCalc schedules every
 * child's evaluation before this node's Calc, which joins the children's results in order. Save
 * and the BinaryReader constructor share the layout of a count followed by the children.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO; // BinaryWriter
using System.Text; // StringBuilder
using PABCSystem_implementation______;

namespace ExprParser
{
    public sealed class OptSSPlusExpr : OptSExprBase, IOptPlusExpr // PositiveSum
    {
        /// <summary>
        /// Operands in concatenation order; the string type is fixed here, unlike in the untyped
        /// sum.
        /// </summary>
        public List<OptSExprBase> Positive;
        public void InitFields()
        { Positive = new List<OptSExprBase>(); }

        
        /// <summary>
        /// Each child's res must already be set, which GetCalc ensures. Example: children "ab" and
        /// "c" give "abc", and no children give "".
        /// </summary>
        internal void Calc()
        {
            res = "";
            for (var i = 0; i <= Positive.Count - 1; i++)
                res += Positive[i].res;
        }
        
        protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
        {
            // Becomes true when f returns a different instance for any child; if it stays false,
            // this node itself is returned.
            bool need_copy = false;
            
            var Transform = new Func<OptExprBase, OptExprBase>(
            a =>
            {
                var result = f(a) as OptExprBase;
                if (a != result)
                    need_copy = true;
                return result;
            });
            
            // Each transformed child is cast back to the string base type for the new node's list.
            var _Positive = Positive.ConvertAll(a => Transform(a) as OptSExprBase);
            
            if (need_copy)
            {
                var ResultExpr = new OptSSPlusExpr();
                ResultExpr.Positive = _Positive;
                return ResultExpr;
            }
            else
            {
                return this;
            }
        }
        
        /// <summary>
        /// Stores the given list itself, not a copy.
        /// </summary>
        public OptSSPlusExpr(List<OptSExprBase> Positive)
        {
            InitFields();
            this.Positive = Positive;
        }
        
        public override OptExprBase Copy()
        {
            // Deep copy: every child is copied and cast back to the string base type.
            return new OptSSPlusExpr(Positive.ConvertAll(a => a.Copy() as OptSExprBase));
        }
        
        public IEnumerable<OptExprBase> GetPositive()
        {
            return Positive.Cast<OptExprBase>();
        }
        
        public IEnumerable<OptExprBase> GetNegative()
        {
            // A concatenation has no subtracted terms, so this view reports none.
            return new OptExprBase[0];
        }
        
        public override IOptExpr Optimize(string[] nvn, string[] svn, string[] ovn)
        {
            IOptExpr ResultExpr = null;
            // Children are optimized first, so nested sums and literals below are already in their
            // optimized forms.
            var CurrentExpr = TransformAllSubExprs(a => a.Optimize(nvn, svn, ovn)) as OptSSPlusExpr;
            
            OptSSPlusExpr newexpr;
            // Flattening: a nested sum contributes its added terms in place, so ("a"+(x+"b"))
            // becomes ("a"+x+"b"), while other children keep their order.
            if (CurrentExpr.Positive.Any(a => a is IOptPlusExpr))
            {
                newexpr = new OptSSPlusExpr();
                foreach (var e in CurrentExpr.Positive)
                {
                    bool dopos = true;
                    if (e is IOptPlusExpr plusExpr)
                    {
                        // Each spliced term is wrapped by AsStrExpr so the list keeps holding
                        // string expressions.
                        newexpr.Positive.AddRange(plusExpr.GetPositive().Select(a => OptExprBase.AsStrExpr(a)));
                        dopos = false;
                    }
                    if (dopos) newexpr.Positive.Add(e);
                }
            }
            else
                newexpr = CurrentExpr;
            // Empty string literals contribute nothing to a concatenation and are removed before
            // counting.
            newexpr.Positive.RemoveAll(a => a is IOptLiteralExpr && (a.res == ""));

            // A single remaining operand replaces the whole node.
            if (newexpr.Positive.Count == 1)
                ResultExpr = newexpr.Positive[0];
            else
            {
                var len = newexpr.Positive.Count(a => a is IOptLiteralExpr);
                // When every operand is a literal, the result is computed now, so "a","b" become
                // "ab"; an empty list also lands here and yields an empty literal.
                if (len == newexpr.Positive.Count)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var e in newexpr.Positive) sb.Append(e.res);
                    ResultExpr = new OptSLiteralExpr(sb.ToString());
                }
                else if (len < 2)
                {
                    // With at most one literal there is nothing to merge, so the node is kept.
                    ResultExpr = newexpr;
                }
                else
                {
                    // At least two literals are present alongside non-literals, so adjacent
                    // literal runs are merged: "a","b",x,"c" becomes "ab",x,"c".
                    OptSSPlusExpr resexpr = new OptSSPlusExpr();
                    
                    StringBuilder tmp_n = new StringBuilder();
                    // True while a run of literals is being collected in tmp_n.
                    bool tmp_n_on = false;
                    
                    foreach (var e in newexpr.Positive)
                        if (e is IOptLiteralExpr)
                        {
                            tmp_n_on = true;
                            tmp_n.Append((e as OptSLiteralExpr).res);
                        }
                        else
                        {
                            // A non-literal ends the current run, and the merged run is emitted
                            // before it to keep the order.
                            if (tmp_n_on)
                            {
                                tmp_n_on = false;
                                if (tmp_n.Length > 0)
                                    resexpr.Positive.Add(new OptSLiteralExpr(tmp_n.ToString()));
                                tmp_n.Clear();
                            }
                            resexpr.Positive.Add(e);
                        }
                    // Flushes a run that reaches the end of the list.
                    if (tmp_n_on)
                    {
                        if (tmp_n.Length > 0)
                            resexpr.Positive.Add(new OptSLiteralExpr(tmp_n.ToString()));
                        tmp_n.Clear();
                    }
                    
                    ResultExpr = resexpr;
                }
            }
            return ResultExpr;
        }
        
        public override void ClampLists()
        {
            Positive.Capacity = Positive.Count;
            foreach (var e in Positive) e.ClampLists();
        }
        
        public override void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S, Dictionary<string, ExprContextArea> NumChecks, Dictionary<string, ExprContextArea> StrChecks)
        {
            var context = new TypeDeducer(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn, NumChecks, StrChecks);
            // A false CB_S throws before any child is visited; CB_N is not consulted here.
            if (!CB_S) throw new ConflictingExprTypesException(null, null);
            // Otherwise the deducer's ApplyDeduce runs on every sub-expression.
            ExecuteOnEverySubExpr(context.ApplyDeduce);
        }
        
        public override bool IsSame(IOptExpr oe)
        {
            var te = oe as OptSSPlusExpr; if (te == null) return false;
            // Order-sensitive pairwise comparison after a count check, so "a"+"b" and "b"+"a"
            // differ.
            return ((te.Positive.Count == Positive.Count) && te.Positive.ZipTuple(Positive).All(a => a.Item1.IsSame(a.Item2)));
        }
        
        public override IEnumerable<Action> GetCalc()
        {
            // Children's actions come first, then this node's Calc.
            foreach (var a in Positive) foreach (var c in a.GetCalc()) yield return c;
            yield return () => Calc();
        }
        
        public override void Save(BinaryWriter bw)
        {
            // Two tag bytes, then the count and the children; the reading constructor begins at
            // the count.
            bw.Write((byte)2); bw.Write((byte)2);
            bw.Write(Positive.Count);
            foreach (var e in Positive) e.Save(bw);
        }
        
        public OptSSPlusExpr(BinaryReader br, double[] nv, string[] sv, object[] ov)
        {
            InitFields();
            // The count is read once, and each loaded child is cast to the string base type.
            for (int t = 1, q = br.ReadInt32(); t <= q; t++)
                Positive.Add(OptExprBase.Load(br, nv, sv, ov) as OptSExprBase);
        }
        
        public override string ToString(string[] nvn, string[] svn, string[] ovn)
        {
            StringBuilder sb = new StringBuilder();
            // Renders (a+b), or () for no operands.
            sb.Append("(");
            if (Positive.Count != 0)
            {
                sb.Append(Positive[0].ToString(nvn, svn, ovn));
                for (int g = 1, h = Positive.Count - 1; g <= h; g++)
                {
                    sb.Append("+");
                    sb.Append(Positive[g].ToString(nvn, svn, ovn));
                }
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Parameterless form with an empty list, which the caller fills in afterwards.
        /// </summary>
        protected internal OptSSPlusExpr() { InitFields(); }

        public void SetWrapper(OptExprWrapper wrapper) {
            base.SetWrapper(wrapper);
        }
    }
}
