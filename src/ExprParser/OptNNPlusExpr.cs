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
            this.res = 0;
            
for (int i = 0; i<= Positive.Count - 1; i++)
            {
                
this.res = this.res +(Positive[i].res);
            }
;
            
for (int i = 0; i<= Negative.Count - 1; i++)
            {
                
this.res = this.res -(Negative[i].res);
            }
;
        }
        protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr,IOptExpr> f)
        {
            IOptExpr Result = default(IOptExpr);
                        var mapPositive = new Func<OptNExprBase,OptNExprBase>(item => (OptNExprBase)(f(item)));
            var mapNegative = new Func<OptNExprBase,OptNExprBase>(item => (OptNExprBase)(f(item)));
            var need_copy = false;
            var newPositive = Positive.ConvertAll(item => { var mappedPos = mapPositive(item); if (!(ReferenceEquals(item, mappedPos))) need_copy = true; return mappedPos; });
            var newNegative = Negative.ConvertAll(item => { var mappedNeg = mapNegative(item); if (!(ReferenceEquals(item, mappedNeg))) need_copy = true; return mappedNeg; });
                        if (need_copy)
            {
                var copy = new OptNNPlusExpr();
                copy.Positive = newPositive;
                copy.Negative = newNegative;
                Result = copy;
            }
            else 
                Result = this;
            ;
            
            return Result;
        }
        public OptNNPlusExpr(List<OptNExprBase> Positive, List<OptNExprBase> Negative)
        {
            InitLists();
            this.Positive = Positive;
            this.Negative = Negative;
        }
        public override OptExprBase Copy()
        {
            OptExprBase result = (OptExprBase)(null);
                        result = new OptNNPlusExpr(Positive.ConvertAll(item => ((OptNExprBase)((OptExprBase)item.Copy()))), Negative.ConvertAll(item => ((OptNExprBase)((OptExprBase)item.Copy()))));
            
            return result;
        }
        public IEnumerable<OptExprBase> GetPositive()
        {
            IEnumerable<OptExprBase> Result = default(IEnumerable<OptExprBase>);
                        Result = Positive.Cast<OptExprBase>();
            
            return Result;
        }
        public IEnumerable<OptExprBase> GetNegative()
        {
            IEnumerable<OptExprBase> Result = default(IEnumerable<OptExprBase>);
                        Result = Negative.Cast<OptExprBase>();
            
            return Result;
        }
        public override IOptExpr Optimize(string[] nvn, string[] svn, string[] ovn)
        {
            IOptExpr Result = default(IOptExpr);
                        var optimizeSub = new Func<IOptExpr,IOptExpr>(item => (IOptExpr)(item.Optimize(nvn,svn,ovn)));
            var tmp = TransformAllSubExprs(optimizeSub) as OptNNPlusExpr;
            OptNNPlusExpr cmp;
            if ((Enumerable.Any(tmp.Positive.Concat(tmp.Negative), item => (item is IOptPlusExpr))))
            {
                cmp = new OptNNPlusExpr();
                var l = tmp.Positive;
                
foreach (var item in l)
                {
                    
{
                        var need_add = true;
                        if (item is OptNNPlusExpr nested)
                        {
                            need_add=false;
                            
cmp.Positive.AddRange(nested.Positive);
                            
cmp.Negative.AddRange(nested.Negative);
                        }
                        ;
                        
if (need_add)
                            
cmp.Positive.Add(item);
                    }
                }
;
                var l2 = tmp.Negative;
                
foreach (var item in l2)
                {
                    
{
                        var need_add = true;
                        if (item is OptNNPlusExpr nested)
                        {
                            need_add=false;
                            
cmp.Negative.AddRange(nested.Positive);
                            
cmp.Positive.AddRange(nested.Negative);
                        }
                        ;
                        
if (need_add)
                            
cmp.Negative.Add(item);
                    }
                }
                ;
            }
            else 
                cmp = tmp;
            ;
            
            
cmp.Positive.RemoveAll(item=> (item is IOptLiteralExpr) && (item.res==0));
            
cmp.Negative.RemoveAll(item=> (item is IOptLiteralExpr) && (item.res==0));
            if ((cmp.Positive.Count == 1) && (cmp.Negative.Count == 0))
                
Result = cmp.Positive[0];
            
else 
            {
                var l1 = cmp.Positive.Count(item=> item is IOptLiteralExpr);
                var l4 = cmp.Negative.Count(item=> item is IOptLiteralExpr);
                if ((l1 == cmp.Positive.Count) && (l4 == cmp.Negative.Count))
                {
                    var r = new OptNLiteralExpr();
                    var l3 = cmp.Positive;
                    
foreach (var item in l3)
                    {
                        
r.res = r.res +item.res;
                    }
;
                    var l5 = cmp.Negative;
                    
foreach (var item in l5)
                    {
                        
r.res = r.res -item.res;
                    }
                    ;
                    
Result = r;
                }
                
else if ((l1 < 2) && (l4 == 0))
                    
Result = cmp;
                
else 
                {
                    var res = new OptNNPlusExpr();
                    var val = (double)(0);
                    var l6 = cmp.Positive;
                    
foreach (var item in l6)
                    {
                        
if (item is IOptLiteralExpr)
                            
val=val+item.res;
                        
else
                            
res.Positive.Add(item);
                    }
;
                    var l7 = cmp.Negative;
                    
foreach (var item in l7)
                    {
                        
if (item is IOptLiteralExpr)
                            
val=val-item.res;
                        
else
                            
res.Negative.Add(item);
                    }

                    ;
                    
if (val != 0)
                        
res.Positive.Add(new OptNLiteralExpr(val));
                    
Result = res;
                }
                ;
            }
;
            
            return Result;
        }
        public override void ClampLists()
        {
            Positive.Capacity = Positive.Count();
            Negative.Capacity = Negative.Count();
            var l = Positive;
            
foreach (var item in l)
            {
                
item.ClampLists();
            }
;
            var l1 = Negative;
            
foreach (var item in l1)
            {
                
item.ClampLists();
            }
        }
        public override void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S, Dictionary<string,ExprContextArea> NumChecks, Dictionary<string,ExprContextArea> StrChecks)
        {
            var obj = (OptNNPlusExpr)(this);
            var deduce = new Action<IOptExpr>(item => 
{item.DeduseVarsTypes(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn, true, false, NumChecks, StrChecks);});
            {
                if (!CB_N)
                    
throw new ConflictingExprTypesException(null, null);
            }
            ;
            
obj.ExecuteOnEverySubExpr(deduce);
        }
        public override bool IsSame(IOptExpr oe)
        {
            bool Result = default(bool);
                        {
                if (!(oe is OptNNPlusExpr t))
                    
return false;
                
if (!(t.Positive.Count() == Positive.Count()))
                    
return false;
                
if (!(t.Negative.Count() == Negative.Count()))
                    
return false;
                
Result = t.Positive.Zip(Positive, Tuple.Create).All(pair => (pair.Item1.IsSame(pair.Item2)))         && true & t.Negative.Zip(Negative, Tuple.Create).All(pair => (pair.Item1.IsSame(pair.Item2)));
            }
            ;
            
            return Result;
        }
        public override IEnumerable<Action> GetCalc()
        {
            IEnumerable<Action> Result = default(IEnumerable<Action>);
                        Result = GetCalcN();
            
            return Result;
        }
        public IEnumerable<Action> GetCalcN()
        {
            return Positive.Concat(Negative).SelectMany(item => item.GetCalc()).Append(Calc);
        }
        public override void Save(System.IO.BinaryWriter bw)
        {
            bw.Write((byte)2);
            bw.Write((byte)1);
            bw.Write(Positive.Count());
            var l = Positive;
            
foreach (var item in l)
            {
                
item.Save(bw);
            }
;
            bw.Write(Negative.Count());
            var l1 = Negative;
            
foreach (var item in l1)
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
                
Positive.Add((OptNExprBase)(OptExprBase.Load(br, nv, sv, ov)));
            }
;
            var negativeCount = br.ReadInt32();
            
for (int i = 1; i<= negativeCount; i++)
            {
                
Negative.Add((OptNExprBase)(OptExprBase.Load(br, nv, sv, ov)));
            }
        }
        public override string ToString(string[] nvn, string[] svn, string[] ovn)
        {
            string Result = "";
                        StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(@"(");
            if (Positive.Count > 0)
            {
                
sb.Append(Positive[0].ToString(nvn,svn,ovn));
                
for (int i = 1; i<= Positive.Count - 1; i++)
                {
                    
{
                        sb.Append(@"+");
                        sb.Append(Positive[i].ToString(nvn,svn,ovn));

                    }
                }
;
            }
            ;
            
for (int i = 0; i<= Negative.Count - 1; i++)
            {
                
{
                    sb.Append(@"-");
                    sb.Append(Negative[i].ToString(nvn,svn,ovn));
                }
            }
;
            sb.Append(@")");
            Result = sb.ToString();
            
            return Result;
        }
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
