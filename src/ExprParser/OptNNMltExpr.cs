/*
 * Models a numeric product node whose value is the product of the Positive factors divided by the
 * product of the Negative factors. Optimize first rebuilds the children through
 * TransformAllSubExprs, then merges nested products into this one, drops literal 1 factors and
 * folds the literal factors into one constant. GetCalc yields three actions that must run in
 * order: reset res to 1, evaluate and multiply in each numerator, then evaluate and divide by each
 * denominator. Save and the BinaryReader constructor write and read the same layout: a count, then
 * each factor, for each list in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using PABCSystem;
using System.Collections;
using System.Diagnostics.SymbolStore;

namespace ExprParser
{
    public sealed class OptNNMltExpr
    : OptNExprBase, IOptMltExpr
    {
        /// <summary>
        /// Factors multiplied into res, in list order.
        /// </summary>
        public List<OptNExprBase> Positive;

        /// <summary>
        /// Divisors, applied after all Positive factors.
        /// </summary>
        public List<OptNExprBase> Negative;



        /// <summary>
        /// Gives the node empty lists; every constructor calls this before anything else.
        /// </summary>
        public void InitLists()
        {
            Positive = new List<OptNExprBase>();
            Negative = new List<OptNExprBase>();
        }

        /// <summary>
        /// Reads each child's res without evaluating it, so the children must already hold their
        /// values. Example: Positive [2,3] and Negative [4] give 1*2*3/4 = 1.5; with both lists
        /// empty res stays 1.
        /// </summary>
        internal void Calc()
        {
            res = 1;
            for (var i = 0; i <= Positive.Count - 1; i += 1)
            {
                res *= Positive[i].res;
            }
            for (var i = 0; i <= Negative.Count - 1; i += 1)
            {
                res /= Negative[i].res;
            }
        }


        /// <summary>
        /// Applies f to every factor, numerators first, and returns a new node only when at least
        /// one call returned a different object; otherwise it returns this, so callers can detect
        /// "nothing changed" by reference. A result of f that is not an OptNExprBase makes the cast
        /// throw InvalidCastException.
        /// </summary>
        protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
        {
            IOptExpr Result;
            bool need_copy = false;
            var res1 = Positive.ConvertAll((OptNExprBase a) =>
            {
                OptNExprBase Result;
                var z = (OptNExprBase)f(a);
                if (!need_copy && (z != a))
                {
                    need_copy = true;
                }
                Result = z;
                return Result;
            });
            var res2 = Negative.ConvertAll((OptNExprBase a) =>
            {
                OptNExprBase Result;
                var z = (OptNExprBase)f(a);
                if (!need_copy && (z != a))
                {
                    need_copy = true;
                }
                Result = z;
                return Result;
            });
            if (need_copy)
            {
                var f1 = new OptNNMltExpr();
                f1.Positive = res1;
                f1.Negative = res2;
                Result = f1;
            }
            else
            {
                Result = this;
            }
            return Result;
        }



        /// <summary>
        /// The given lists are stored as they are, not copied, so the caller and this node share
        /// them; the lists from InitLists are replaced straight away.
        /// </summary>
        public OptNNMltExpr(List<OptNExprBase> Positive, List<OptNExprBase> Negative)
        {
            InitLists();
            this.Positive = Positive;
            this.Negative = Negative;
        }


        /// <summary>
        /// Deep copy: each factor is copied through its own Copy, so the new node shares no
        /// children or lists with this one.
        /// </summary>
        public override OptExprBase Copy()
        {
            OptExprBase Result;
            var f = new OptNNMltExpr(Positive.ConvertAll<OptNExprBase>(CopyPositive), Negative.ConvertAll<OptNExprBase>(CopyNegative));
            Result = f;
            return Result;
        }


        public bool AnyNegative()
        {
            bool Result;
            Result = Negative.Any<OptNExprBase>();
            return Result;
        }

        /// <summary>
        /// A live cast view over Positive, used by another product's Optimize to merge this node's
        /// factors into it.
        /// </summary>
        public IEnumerable<OptExprBase> GetPositive()
        {
            return Positive.Cast<OptExprBase>();
        }


        public IEnumerable<OptExprBase> GetNegative()
        {
            return Negative.Cast<OptExprBase>();
        }


        /// <summary>
        /// Optimizes the children first, then works on the result, so nested products are already
        /// flattened and literals already folded when they are merged here.
        /// </summary>
        public override IOptExpr Optimize(string[] nvn, string[] svn, string[] ovn)
        {
            IOptExpr Result;
            // A nested product in the numerator moves its numerators up and its divisors across:
            // a*(b/c) becomes a*b/c.
            void AddPositiveFactors(OptNNMltExpr f1, List<OptNExprBase> lst)
            {
                foreach (var a in lst)
                {
                    var ok = true;
                    if (a is IOptMltExpr b)
                    {
                        f1.Positive.AddRange(b.GetPositive().Cast<OptNExprBase>());
                        f1.Negative.AddRange(b.GetNegative().Cast<OptNExprBase>());
                        ok = false;
                    }
                    if (ok)
                        f1.Positive.Add(a);
                }
            }

            // A nested product in the denominator is inverted on the way up: a/(b/c) puts b among
            // the divisors and c among the factors, giving a*c/b.
            void AddNegativeFactors(OptNNMltExpr f2, List<OptNExprBase> lst)
            {
                foreach (var a in lst)
                {
                    var ok = true;
                    if (a is IOptMltExpr b)
                    {
                        f2.Negative.AddRange(b.GetPositive().Cast<OptNExprBase>());
                        f2.Positive.AddRange(b.GetNegative().Cast<OptNExprBase>());
                        ok = false;
                    }
                    if (ok)
                        f2.Negative.Add(a);
                }
            }
            // The cast succeeds because TransformAllSubExprs returns either this or a new
            // OptNNMltExpr.
            var g1 = this.TransformAllSubExprs((IOptExpr a) =>
            {
                IOptExpr Result;
                Result = a.Optimize(nvn, svn, ovn);
                return Result;
            }) as OptNNMltExpr;
            var f3 = new OptNNMltExpr();
            // A new node is built only when some child is itself a product; otherwise g1 is
            // reused, and since g1 can be this node, the removals below may edit this node's own
            // lists.
            if (g1.Positive.Concat(g1.Negative).Any((OptNExprBase a) =>
            {
                bool Result;
                Result = a is IOptMltExpr;
                return Result;
            }))
            {
                f3 = new OptNNMltExpr();
                AddPositiveFactors(f3, g1.Positive);
                AddNegativeFactors(f3, g1.Negative);
            }
            else
                f3 = g1;
            // Multiplying or dividing by the literal 1 changes nothing, so those factors are
            // dropped from both lists.
            f3.Positive.RemoveAll((OptNExprBase a) =>
            {
                bool Result;
                Result = (a is IOptLiteralExpr) && (a.res == 1);
                return Result;
            });
            f3.Negative.RemoveAll((OptNExprBase a) =>
            {
                bool Result;
                Result = (a is IOptLiteralExpr) && (a.res == 1);
                return Result;
            });
            // A lone factor with no divisors is returned in place of the product.
            if ((f3.Positive.Count == 1) && (f3.Negative.Count == 0))
                Result = f3.Positive[0];
            else
            {
                var f4 = f3.Positive.Count((OptNExprBase a) =>
                {
                    bool Result;
                    Result = a is IOptLiteralExpr;
                    return Result;
                });
                var f5 = f3.Negative.Count((OptNExprBase a) =>
                {
                    bool Result;
                    Result = a is IOptLiteralExpr;
                    return Result;
                });
                // When every remaining factor is literal the whole node folds to one literal.
                // Example: 2*3/4 gives 1.5; if the removals left both lists empty, both counts
                // match at 0 and the result is the literal 1.
                if ((f4 == f3.Positive.Count) && (f5 == f3.Negative.Count))
                {
                    var f6 = new OptNLiteralExpr(1);
                    foreach (var x in f3.Positive)
                        f6.res = f6.res * x.res;
                    foreach (var x in f3.Negative)
                        f6.res = f6.res / x.res;
                    Result = f6;
                }
                else if ((f4 < 2) && (f5 == 0))
                {
                    Result = f3;
                }
                else
                {
                    // Folds every literal into l and keeps the other factors in order, adding l as
                    // the last numerator unless it is 1. Example: 2*x*3/4 gives x*1.5, and x/4
                    // gives x*0.25.
                    var f7 = new OptNNMltExpr();
                    var l = 1.0;
                    foreach (var x in f3.Positive)
                        if (x is IOptLiteralExpr)
                            l *= x.res;
                        else
                            f7.Positive.Add(x);
                    foreach (var x in f3.Negative)
                        if (x is IOptLiteralExpr)
                            l /= x.res;
                        else
                            f7.Negative.Add(x);
                    if (l != 1)
                        f7.Positive.Add(new OptNLiteralExpr(l));
                    Result = f7;
                }
            }
            return Result;
        }


        /// <summary>
        /// Trims each list's capacity to its count and recurses into every factor.
        /// </summary>
        public override void ClampLists()
        {
            this.Positive.Capacity = Positive.Count;
            this.Negative.Capacity = Negative.Count;
            foreach (var v in Positive)
                v.ClampLists();
            foreach (var v in Negative)
                v.ClampLists();
        }

        /// <summary>
        /// A product is always numeric, so a context where a number is not allowed throws. The
        /// children are checked through context.DeduceChild, which passes CB_N true and CB_S false.
        /// </summary>
        public override void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S, Dictionary<string, ExprContextArea> NumChecks, Dictionary<string, ExprContextArea> StrChecks)
        {
            var context = new VarTypeContext(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn, NumChecks, StrChecks);
            if (!CB_N)
                throw new ConflictingExprTypesException(null, null);
            ExecuteOnEverySubExpr(context.DeduceChild);
        }



        /// <summary>
        /// Structural comparison: same node type, same list sizes and factors equal position by
        /// position, so x*y and y*x are not the same.
        /// </summary>
        public override bool IsSame(IOptExpr oe)
        {
            bool Result;
            if (!(oe is OptNNMltExpr oe1) || (oe1.Positive.Count != Positive.Count) || (oe1.Negative.Count != Negative.Count))
                Result = false;
            else
                Result = PABCSystem_implementation______.PABCSystem_implementation______.ZipTuple(oe1.Positive, Positive).All(IsSamePositive)
                    && PABCSystem_implementation______.PABCSystem_implementation______.ZipTuple(oe1.Negative, Negative).All(IsSameNegative);
            return Result;
        }


        /// <summary>
        /// The iterator is lazy; each child's actions are gathered only when enumeration reaches
        /// that step, and the yielded actions must run in the order given.
        /// </summary>
        public override IEnumerable<Action> GetCalc()
        {
            IEnumerable<Action> Result;
            IEnumerable<Action> a()
            {
                yield return () =>
                {
                    res = 1;
                };
                var e = new Action[Positive.Count];
                for (var i = 0; i < e.Length; i += 1)
                    e[i] = (Action)Delegate.Combine(Positive[i].GetCalc().ToArray()) ?? (() => { });
                yield return () =>
                {
                    for (var i = 0; i < e.Length; i += 1)
                    {
                        e[i]();
                        res *= Positive[i].res;
                    }
                };
                var en = new Action[Negative.Count];
                for (var i = 0; i < en.Length; i += 1)
                    en[i] = (Action)Delegate.Combine(Negative[i].GetCalc().ToArray()) ?? (() => { });
                yield return () =>
                {
                    for (var i = 0; i < en.Length; i += 1)
                    {
                        en[i]();
                        res /= Negative[i].res;
                    }
                };
            }
            Result = a();
            return Result;
        }


        /// <summary>
        /// Writes the node tag and a fixed byte 1, then the Positive count and each factor, then
        /// the Negative count and each divisor.
        /// </summary>
        public override void Save(BinaryWriter bw)
        {
            bw.Write((byte)Bin.OpsBin.MltBin);
            bw.Write((byte)1);
            bw.Write(Positive.Count);
            foreach (var pi in Positive)
                pi.Save(bw);
            bw.Write(Negative.Count);
            foreach (var ni in Negative)
                ni.Save(bw);
        }


        /// <summary>
        /// Starts reading at the Positive count, so the tag and byte written by Save must already
        /// have been read by the caller. Each factor is loaded through OptExprBase.Load and cast,
        /// so a non-numeric entry throws.
        /// </summary>
        public OptNNMltExpr(BinaryReader br, double[] nv, string[] sv, object[] ov)
        {
            InitLists();
            var pc = br.ReadInt32();
            for (var i = 1; i <= pc; i += 1)
                Positive.Add((OptNExprBase)(OptExprBase.Load(br, nv, sv, ov)));
            var nc = br.ReadInt32();
            for (var i = 1; i <= nc; i += 1)
                Negative.Add((OptNExprBase)(OptExprBase.Load(br, nv, sv, ov)));
        }


        /// <summary>
        /// Prints as "(a*b/c)"; with no numerators the text starts with 1, as in "(1/c)", and an
        /// empty node prints "(1)".
        /// </summary>
        public override string ToString(string[] nvn, string[] svn, string[] ovn)
        {
            var sb = new StringBuilder();
            sb.Append("(");
            if (Positive.Count != 0)
            {
                sb.Append(Positive[0].ToString(nvn, svn, ovn));
                for (var i = 1; i <= Positive.Count - 1; i += 1)
                {
                    sb.Append("*");
                    sb.Append(Positive[i].ToString(nvn, svn, ovn));
                }
            }
            else
                sb.Append("1");
            for (var i = 0; i <= Negative.Count - 1; i += 1)
            {
                sb.Append("/");
                sb.Append(Negative[i].ToString(nvn, svn, ovn));
            }
            sb.Append(")");
            return sb.ToString();
        }


        /// <summary>
        /// Leaves both lists empty for the caller to fill.
        /// </summary>
        protected internal OptNNMltExpr()
        {
            InitLists();
        }

        /// <summary>
        /// Used as the ConvertAll converter in Copy; CopyNegative below does the same for divisors.
        /// </summary>
        protected internal OptNExprBase CopyPositive(OptNExprBase a)
        {
            OptNExprBase Result;
            Result = (OptNExprBase)(a.Copy());
            return Result;
        }

        protected internal OptNExprBase CopyNegative(OptNExprBase a)
        {
            OptNExprBase Result;
            Result = (OptNExprBase)(a.Copy());
            return Result;
        }

        /// <summary>
        /// Compares one pair of factors from the same position in two nodes; used by IsSame, as is
        /// IsSameNegative.
        /// </summary>
        protected internal bool IsSamePositive(Tuple<OptNExprBase, OptNExprBase> a)
        {
            bool Result;
            var t = a;
            Result = t.Item1.IsSame(t.Item2);
            return Result;
        }

        protected internal bool IsSameNegative(Tuple<OptNExprBase, OptNExprBase> a)
        {
            bool Result;
            var t = a;
            Result = t.Item1.IsSame(t.Item2);
            return Result;
        }

        public void SetWrapper(OptExprWrapper wrapper)
        {
            base.SetWrapper(wrapper);
        }
    }
}
