/*
 * Represents a numeric sum as two operand lists, where the result is the sum of the Positive
 * operands minus the sum of the Negative ones. Optimize rewrites the tree bottom-up: it first maps
 * every operand through TransformAllSubExprs, then merges nested sums into this one, drops zero
 * literals and folds the literal terms. GetCalc orders evaluation so that every operand's actions
 * run before this node's Calc reads their res values. Save and the BinaryReader constructor must
 * write and read the same layout: the positive count and operands, then the negative count and
 * operands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ExprParser
{
    public sealed class OptNNPlusExpr : OptNExprBase, IOptPlusExpr
    {
        public List<OptNExprBase> Positive;
        public List<OptNExprBase> Negative;
        public void InitLists()
        {
            Positive = new List<OptNExprBase>();
            Negative = new List<OptNExprBase>();
        }
        public void Calc()
        {
            // Calc only reads each operand's res, so the operands must already have been computed,
            // which is the order GetCalcN sets up.
            this.res = 0;
            
for (int i = 0; i<= Positive.Count - 1; i++)
            {
                
this.res = this.res +(Positive[i].res);
            }
            
for (int i = 0; i<= Negative.Count - 1; i++)
            {
                
this.res = this.res -(Negative[i].res);
            }
        }
        protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr,IOptExpr> f)
        {
            // A new node is built only when at least one operand comes back as a different object,
            // so an unchanged subtree keeps its identity.
            var need_copy = false;
            var newPositive = Positive.ConvertAll(item => { var mappedPos = (OptNExprBase)f(item); if (!(ReferenceEquals(item, mappedPos))) need_copy = true; return mappedPos; });
            var newNegative = Negative.ConvertAll(item => { var mappedNeg = (OptNExprBase)f(item); if (!(ReferenceEquals(item, mappedNeg))) need_copy = true; return mappedNeg; });
            if (need_copy)
            {
                var copy = new OptNNPlusExpr();
                copy.Positive = newPositive;
                copy.Negative = newNegative;
                return copy;
            }
            else 
                return this;
        }
        /// <summary>
        /// The constructor keeps the caller's lists themselves rather than copies, so later changes
        /// to those lists also change this node.
        /// </summary>
        public OptNNPlusExpr(List<OptNExprBase> Positive, List<OptNExprBase> Negative)
        {
            InitLists();
            this.Positive = Positive;
            this.Negative = Negative;
        }
        public override OptExprBase Copy()
        {
            // This is a deep copy: each operand is copied recursively, unlike the constructor
            // above, which shares the lists it is given.
            return new OptNNPlusExpr(Positive.ConvertAll(item => (OptNExprBase)item.Copy()), Negative.ConvertAll(item => (OptNExprBase)item.Copy()));
        }
        public IEnumerable<OptExprBase> GetPositive()
        {
            return Positive.Cast<OptExprBase>();
        }
        public IEnumerable<OptExprBase> GetNegative()
        {
            return Negative.Cast<OptExprBase>();
        }
        public override IOptExpr Optimize(string[] nvn, string[] svn, string[] ovn)
        {
            IOptExpr Result = default(IOptExpr);
            var tmp = TransformAllSubExprs(item => item.Optimize(nvn,svn,ovn)) as OptNNPlusExpr;
            OptNNPlusExpr cmp;
            // The test matches any IOptPlusExpr, but only OptNNPlusExpr operands are actually
            // merged below; other operands are carried over as they are.
            if ((Enumerable.Any(tmp.Positive.Concat(tmp.Negative), item => (item is IOptPlusExpr))))
            {
                cmp = new OptNNPlusExpr();
                
foreach (var item in tmp.Positive)
                {
                        var need_add = true;
                        if (item is OptNNPlusExpr nested)
                        {
                            need_add=false;
                            
cmp.Positive.AddRange(nested.Positive);
                            
cmp.Negative.AddRange(nested.Negative);
                        }
                        
if (need_add)
                            
cmp.Positive.Add(item);
                }
                
// A sum that is subtracted has its signs swapped, e.g. a - (b - c) becomes Positive [a, c] and
// Negative [b].
foreach (var item in tmp.Negative)
                {
                        var need_add = true;
                        if (item is OptNNPlusExpr nested)
                        {
                            need_add=false;
                            
cmp.Negative.AddRange(nested.Positive);
                            
cmp.Positive.AddRange(nested.Negative);
                        }
                        
if (need_add)
                            
cmp.Negative.Add(item);
                }
            }
            else 
                cmp = tmp;
            
            
// When nothing was merged, cmp may be this same node, so removing the zero literals edits this
// node's own lists.
cmp.Positive.RemoveAll(item=> (item is IOptLiteralExpr) && (item.res==0));
            
cmp.Negative.RemoveAll(item=> (item is IOptLiteralExpr) && (item.res==0));
            // A lone positive operand with nothing subtracted replaces the whole sum.
            if ((cmp.Positive.Count == 1) && (cmp.Negative.Count == 0))
                
Result = cmp.Positive[0];
            
else 
            {
                var l1 = cmp.Positive.Count(item=> item is IOptLiteralExpr);
                var l4 = cmp.Negative.Count(item=> item is IOptLiteralExpr);
                // If every operand is a literal, the whole sum folds to one literal; an empty sum
                // becomes a new literal with nothing added to it.
                if ((l1 == cmp.Positive.Count) && (l4 == cmp.Negative.Count))
                {
                    var r = new OptNLiteralExpr();
                    
foreach (var item in cmp.Positive)
                    {
                        
r.res = r.res +item.res;
                    }
                    
foreach (var item in cmp.Negative)
                    {
                        
r.res = r.res -item.res;
                    }
                    
Result = r;
                }
                
else if ((l1 < 2) && (l4 == 0))
                    
Result = cmp;
                
else 
                {
                    // Literals are folded into one trailing constant, e.g. Positive [a, 2, b] with
                    // Negative [3] gives val = 2 - 3 = -1, which yields a + b + (-1).
                    var res = new OptNNPlusExpr();
                    var val = 0.0;
                    
foreach (var item in cmp.Positive)
                    {
                        
if (item is IOptLiteralExpr)
                            
val=val+item.res;
                        
else
                            
res.Positive.Add(item);
                    }
                    
foreach (var item in cmp.Negative)
                    {
                        
if (item is IOptLiteralExpr)
                            
val=val-item.res;
                        
else
                            
res.Negative.Add(item);
                    }

                    
// A folded constant of zero is left out rather than added as a literal.
if (val != 0)
                        
res.Positive.Add(new OptNLiteralExpr(val));
                    
Result = res;
                }
            }
            
            return Result;
        }
        public override void ClampLists()
        {
            // This trims each list's spare capacity down to its count and then does the same
            // throughout the subtree.
            Positive.Capacity = Positive.Count();
            Negative.Capacity = Negative.Count();
            
foreach (var item in Positive)
            {
                
item.ClampLists();
            }
            
foreach (var item in Negative)
            {
                
item.ClampLists();
            }
        }
        public override void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S, Dictionary<string,ExprContextArea> NumChecks, Dictionary<string,ExprContextArea> StrChecks)
        {
            // Operands are checked with the numeric flag set and the string flag cleared, because
            // every operand of this sum must be numeric.
            var deduce = new Action<IOptExpr>(item => 
{item.DeduseVarsTypes(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn, true, false, NumChecks, StrChecks);});
                // If the context does not allow a numeric expression, the check fails at once,
                // before any operand is visited.
                if (!CB_N)
                    
throw new ConflictingExprTypesException(null, null);
            
ExecuteOnEverySubExpr(deduce);
        }
        public override bool IsSame(IOptExpr oe)
        {
                if (!(oe is OptNNPlusExpr t))
                    
return false;
                
if (!(t.Positive.Count() == Positive.Count()))
                    
return false;
                
if (!(t.Negative.Count() == Negative.Count()))
                    
return false;
                
// Operands are compared pairwise in order, so a+b and b+a do not count as the same.
return t.Positive.Zip(Positive, Tuple.Create).All(pair => (pair.Item1.IsSame(pair.Item2))) && t.Negative.Zip(Negative, Tuple.Create).All(pair => (pair.Item1.IsSame(pair.Item2)));
        }
        public override IEnumerable<Action> GetCalc()
        {
            return GetCalcN();
        }
        public IEnumerable<Action> GetCalcN()
        {
            // This is post-order: all operand actions come first, and this node's Calc comes last.
            return Positive.Concat(Negative).SelectMany(item => item.GetCalc()).Append(Calc);
        }
        public override void Save(System.IO.BinaryWriter bw)
        {
            // The constructor that reads this back starts at the positive count, so these two
            // leading bytes must already have been consumed before it runs.
            bw.Write((byte)2);
            bw.Write((byte)1);
            bw.Write(Positive.Count());
            
foreach (var item in Positive)
            {
                
item.Save(bw);
            }
            bw.Write(Negative.Count());
            
foreach (var item in Negative)
            {
                
item.Save(bw);
            }
        }
        public OptNNPlusExpr(System.IO.BinaryReader br, double[] nv, string[] sv, object[] ov)
        {
            InitLists();
            var positiveCount = br.ReadInt32();
            
for (int i = 1; i<= positiveCount; i++)
            {
                
// Each loaded operand is cast to OptNExprBase, so a stored operand that is not numeric throws
// here.
Positive.Add((OptNExprBase)(OptExprBase.Load(br, nv, sv, ov)));
            }
            var negativeCount = br.ReadInt32();
            
for (int i = 1; i<= negativeCount; i++)
            {
                
Negative.Add((OptNExprBase)(OptExprBase.Load(br, nv, sv, ov)));
            }
        }
        public override string ToString(string[] nvn, string[] svn, string[] ovn)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"(");
            // The output looks like "(x+y-z)"; with no positive operands it begins with a minus,
            // as in "(-z)".
            if (Positive.Count > 0)
            {
                
sb.Append(Positive[0].ToString(nvn,svn,ovn));
                
for (int i = 1; i<= Positive.Count - 1; i++)
                {
                        sb.Append(@"+");
                        sb.Append(Positive[i].ToString(nvn,svn,ovn));
                }
            }
            
for (int i = 0; i<= Negative.Count - 1; i++)
            {
                    sb.Append(@"-");
                    sb.Append(Negative[i].ToString(nvn,svn,ovn));
            }
            sb.Append(@")");
            return sb.ToString();
        }
        /// <summary>
        /// The parameterless constructor starts with two empty lists, which Optimize and
        /// TransformAllSubExprs then fill in.
        /// </summary>
        protected internal OptNNPlusExpr()
        {
            InitLists();
        }
        public void SetWrapper(OptExprWrapper wrapper)
        {
            base.SetWrapper(wrapper);
        }
    }
}
