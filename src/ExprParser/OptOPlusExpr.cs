/*
 * Represents a sum of untyped operands, kept as separate lists of added and subtracted terms,
 * whose kind (number or string) is decided only when the sum is optimized or evaluated. Optimize
 * first rewrites every child through TransformAllSubExprs. It then narrows the node into a string
 * concatenation or a numeric sum when the children's static types allow, and otherwise keeps it.
 * Evaluation is staged: GetCalc yields each child's actions before this node's Calc, which reads
 * the children's results and switches to concatenation if any of them is a string at run time.
 * Save and the BinaryReader constructor share one layout of counts followed by children.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO; // BinaryWriter
using System.Text; // StringBuilder
using PABCSystem_implementation______;

namespace ExprParser
{
    public sealed class OptOPlusExpr : OptOExprBase, IOptPlusExpr // OrdPositivesumNegativesumExpr
    {
        /// <summary>
        /// Added terms in source order; the order matters for string concatenation and for IsSame.
        /// </summary>
        public List<OptExprBase> Positive;
        
        /// <summary>
        /// Subtracted terms; any of them makes a string result an error, both when optimizing and
        /// at run time.
        /// </summary>
        public List<OptExprBase> Negative;
        /// <summary>
        /// Every constructor calls this first, so both lists exist before anything is added or
        /// assigned.
        /// </summary>
        public void InitFields()
        { Positive = new List<OptExprBase>(); 
            Negative = new List<OptExprBase>(); }

        
        /// <summary>
        /// Every child's result must already be computed, which the ordering in GetCalc ensures.
        /// </summary>
        internal void Calc()
        {
            // One string anywhere switches the whole node to concatenation, so numeric results
            // among the added terms are converted to text.
            if (Positive.Concat(Negative).Any(a => (a.GetRes() is string)))
            {
                if (Negative.Any()) throw new CannotSubStringExprException(this, Negative);
                
                StringBuilder sb = new StringBuilder();
                // Example: added results "ab" and "c" give "abc".
                for (var i = 0; i <= Positive.Count - 1; i++)
                    sb.Append(OptExprBase.ObjToStr(Positive[i].GetRes()));
                res = sb.ToString();
            }
            else
            {
                // Example: added 5 and 3 with subtracted 2 give 5 + 3 - 2 = 6.
                var rv = 0.0;
                foreach (var e in Positive) rv += OptExprBase.ObjToNumUnsafe(e.GetRes());
                foreach (var e in Negative) rv -= OptExprBase.ObjToNumUnsafe(e.GetRes());
                res = rv;
            }
        }
        
        protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
        {
            // Becomes true when any child comes back as a different object.
            bool need_copy = false;
            
            var Transform = new Func<OptExprBase, OptExprBase>(
            a =>
            {
                var result = f(a) as OptExprBase;
                // This is a reference comparison, so f returning the same instance counts as
                // unchanged.
                if (a != result)
                    need_copy = true;
                return result;
            });
            
            var _Positive = Positive.ConvertAll(a => Transform(a));
            var _Negative = Negative.ConvertAll(a => Transform(a));
            
            // When nothing changed, this node itself is returned, so untouched subtrees are shared
            // rather than rebuilt.
            if (need_copy)
            {
                var ResultExpr = new OptOPlusExpr();
                ResultExpr.Positive = _Positive;
                ResultExpr.Negative = _Negative;
                return ResultExpr;
            }
            else
            {
                return this;
            }
        }
        
        /// <summary>
        /// The given lists are stored as they are, not copied, so later changes to them show in
        /// this node.
        /// </summary>
        public OptOPlusExpr(List<OptExprBase> Positive, List<OptExprBase> Negative)
        {
            InitFields();
            this.Positive = Positive;
            this.Negative = Negative;
        }
        
        public override OptExprBase Copy()
        {
            // Deep copy: every child is copied recursively, so the copy shares no lists or
            // children with this node.
            return new OptOPlusExpr(Positive.ConvertAll(a => a.Copy()), Negative.ConvertAll(a => a.Copy()));
        }
        
        public IEnumerable<OptExprBase> GetPositive()
        {
            return Positive;
        }
        
        public IEnumerable<OptExprBase> GetNegative()
        {
            return Negative;
        }
        
        public override IOptExpr Optimize(string[] nvn, string[] svn, string[] ovn)
        {
            IOptExpr ResultExpr = null;
            // Children are optimized first, so the type checks below see their narrowed forms.
            var CurrentExpr = TransformAllSubExprs(a => a.Optimize(nvn, svn, ovn)) as OptOPlusExpr;
            
            // A child already known to be a string cannot be subtracted, so this fails before any
            // rewriting.
            if (CurrentExpr.Negative.Any(a => a is OptSExprBase))
                throw new CannotSubStringExprException(null, null);
            
            // Null literals are dropped from the added terms only; those among the subtracted
            // terms stay and go through the numeric branch.
            CurrentExpr.Positive.RemoveAll(a => a is OptNullLiteralExpr);
                
            // A lone added term with nothing subtracted needs no sum node, so (x) becomes x.
            if ((CurrentExpr.Positive.Count == 1) && (CurrentExpr.Negative.Count == 0))
                ResultExpr = CurrentExpr.Positive[0];
            else if (CurrentExpr.Positive.Any(a => a is OptSExprBase))
            {
                // Any string operand makes the node a concatenation, so every subtracted term is
                // an error here.
                if (CurrentExpr.Negative.Any())
                    throw new CannotSubStringExprException(null, null);
                
                // A + B -> Concat(ToStr(A), ToStr(B))
                OptSSPlusExpr newexpr = new OptSSPlusExpr();
                // Each added term is converted to a string expression, and the concatenation is
                // optimized again so it can flatten and merge literals.
                newexpr.Positive = CurrentExpr.Positive.ConvertAll(OptExprBase.AsStrExpr);
                // Крайне маловероятно, что это будет бесконечная рекурсия (Concat(Concat(A, B), C) -> Concat(Concat(ToStr(A), ToStr(B)), C))
                ResultExpr = newexpr.Optimize(nvn, svn, ovn);
            }
            else if (CurrentExpr.Positive.Concat(CurrentExpr.Negative).All(a => ((a is OptNExprBase) || (a is OptNullLiteralExpr))))
            {
                // Reached when every term is numeric or a null literal; an empty sum also lands
                // here, because All is true for no elements.
                OptNNPlusExpr newexpr = new OptNNPlusExpr();
                newexpr.Positive = CurrentExpr.Positive.ConvertAll(a => OptExprBase.AsDefinitelyNumExpr(a, null));
                newexpr.Negative = CurrentExpr.Negative.ConvertAll(a => OptExprBase.AsDefinitelyNumExpr(a, null));
                ResultExpr = newexpr.Optimize(nvn, svn, ovn);
            }
            else
                ResultExpr = CurrentExpr;
            // When no branch applies, the types stay unknown until run time and the node is kept
            // for Calc to decide.
            return ResultExpr;
        }
        
        public override void ClampLists()
        {
            // Trims spare capacity down to the current count, recursively through all children.
            Positive.Capacity = Positive.Count;
            Negative.Capacity = Negative.Count;
            foreach (var e in Positive) e.ClampLists();
            foreach (var e in Negative) e.ClampLists();
        }
        
        public override bool IsSame(IOptExpr oe)
        {
            // Structural comparison: same concrete type, same counts and pairwise IsSame in order,
            // so a+b and b+a differ.
            var te = oe as OptOPlusExpr; if (te == null) return false;
            return ((te.Positive.Count == Positive.Count) && (te.Negative.Count == Negative.Count) && te.Positive.ZipTuple(Positive).All(a => a.Item1.IsSame(a.Item2)) && te.Negative.ZipTuple(Negative).All(a => a.Item1.IsSame(a.Item2)));
        }
        
        public override IEnumerable<Action> GetCalc()
        {
            // Children's actions come first, so every child's result is ready when this node's
            // Calc runs.
            foreach (var a in Positive.Concat(Negative)) foreach (var c in a.GetCalc()) yield return c;
            yield return
            () => Calc();
        }
        
        public override void Save(BinaryWriter bw)
        {
            // Two tag bytes precede the counts, and the reading constructor starts at the first
            // count, so whatever dispatches on the tag must consume it first.
            bw.Write((byte)2); bw.Write((byte)4);
            bw.Write(Positive.Count);
            foreach (var e in Positive) e.Save(bw);
            bw.Write(Negative.Count);
            foreach (var e in Negative) e.Save(bw);
        }
        
        public OptOPlusExpr(BinaryReader br, double[] nv, string[] sv, object[] ov)
        {
            InitFields();
            // The count is read once when the loop starts; a count of zero or less adds nothing.
            for (int t = 1, q = br.ReadInt32(); t <= q; t++)
                Positive.Add(OptExprBase.Load(br, nv, sv, ov));
            for (int m = 1, n = br.ReadInt32(); m <= n; m++)
                Negative.Add(OptExprBase.Load(br, nv, sv, ov));
        }
        
        public override string ToString(string[] nvn, string[] svn, string[] ovn)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            // Produces (a+b-c); with no added terms it gives (-c), and with no terms at all ().
            if (Positive.Count != 0)
            {
                sb.Append(Positive[0].ToString(nvn, svn, ovn));
                for (int t = 1, q = Positive.Count - 1; t <= q; t++)
                {
                    sb.Append("+");
                    sb.Append(Positive[t].ToString(nvn, svn, ovn));
                }
            }
            for (int m = 0, n = Negative.Count - 1; m <= n; m++)
            {
                sb.Append("-");
                sb.Append(Negative[m].ToString(nvn, svn, ovn));
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Parameterless form with empty lists, which the caller fills in afterwards.
        /// </summary>
        protected internal OptOPlusExpr() { InitFields(); }

        public void SetWrapper(OptExprWrapper wrapper) {
            base.SetWrapper(wrapper);
        }
    }
}
