/*
 * Small helper objects that hold the state for delegate-style operations on expression trees. One
 * wraps a transform function, one applies it to numeric nodes and records whether anything
 * changed, one bundles the three name arrays that Optimize needs, and one bundles the name sets
 * and check maps for DeduseVarsTypes. The last is an enumerable that orders calc actions. Each
 * helper keeps its inputs in public fields, so its methods take only the expression argument and
 * read the rest from those fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExprParser
{
    public class ExprTransformHolder
    {
        public Func<IOptExpr, IOptExpr> Transform;
        public void Init() { }

        public ExprTransformHolder(Func<IOptExpr, IOptExpr> _f) : this()
        {
            Transform = _f;
        }

        protected internal ExprTransformHolder()
        {
            Init();
        }
    }
    public class NumericTransformer
    {
        public ExprTransformHolder Holder;
        public bool need_copy;
        public void Reset() { }

        /// <summary>
        /// Runs Holder's transform and casts the result back to the numeric base type, so a
        /// non-numeric result becomes null. need_copy turns true as soon as any call returns an
        /// object other than its input, and nothing in this class resets it. After a list is
        /// mapped, it therefore tells whether any element changed.
        /// </summary>
        public OptNExprBase TransformNumeric(OptNExprBase a)
        {
            OptNExprBase d = Holder.Transform(a) as OptNExprBase;
            if (a != d) { need_copy = true; }
            return d;
        }

        public NumericTransformer()
        {
            Reset();
        }
    }
    public class PowerOptimizer
    {
        public OptNPowExpr PowerExpr;
        public string[] NumNames;
        public string[] StrNames;
        public string[] ObjNames;
        public void Init() { }

        public PowerOptimizer(string[] _nvn, string[] _svn, string[] _ovn) : this()
        {
            NumNames = _nvn;
            StrNames = _svn;
            ObjNames = _ovn;
        }
        /// <summary>
        /// True only for a numeric literal with value 1 that is not the same object as PowerExpr's
        /// first positive operand. That operand is read first, so PowerExpr and its Positive list
        /// must be set and non-empty before the call.
        /// </summary>
        public bool IsUnitPowerBase(OptNExprBase a)
        {
            return a != PowerExpr.Positive[0] && a is OptNLiteralExpr && a.res == 1;
        }
        public IOptExpr OptimizeExpr(IOptExpr a)
        {
            return a.Optimize(NumNames, StrNames, ObjNames);
        }

        protected internal PowerOptimizer()
        {
            Init();
        }
    }
    public class ExprContextChecker
    {
        public HashSet<string> anvn;
        public HashSet<string> AllStrNames;
        public HashSet<string> AllObjNames;
        public HashSet<string> GlobalNumNames;
        public HashSet<string> GlobalStrNames;
        public HashSet<string> GlobalObjNames;
        public HashSet<string> LocalNumNames;
        public HashSet<string> LocalStrNames;
        public HashSet<string> lovn;
        public Dictionary<string, ExprContextArea> NumChecks;
        public Dictionary<string, ExprContextArea> StrChecks;
        public void Init() { }
        public ExprContextChecker(HashSet<string> _anvn, HashSet<string> _asvn, HashSet<string> _aovn, HashSet<string> _gnvn, HashSet<string> _gsvn, HashSet<string> _govn, HashSet<string> _lnvn, HashSet<string> _lsvn, HashSet<string> _lovn, Dictionary<string, ExprContextArea> _NumChecks, Dictionary<string, ExprContextArea> _StrChecks) : this()
        {
            anvn = _anvn;
            AllStrNames = _asvn;
            AllObjNames = _aovn;
            GlobalNumNames = _gnvn;
            GlobalStrNames = _gsvn;
            GlobalObjNames = _govn;
            LocalNumNames = _lnvn;
            LocalStrNames = _lsvn;
            lovn = _lovn;
            NumChecks = _NumChecks;
            StrChecks = _StrChecks;
        }
        /// <summary>
        /// Forwards every stored set and check map to DeduseVarsTypes, together with the fixed
        /// flags true and false, so the caller supplies only the expression.
        /// </summary>
        public void DeduceTypes(IOptExpr a)
        {
            a.DeduseVarsTypes(anvn, AllStrNames, AllObjNames, GlobalNumNames, GlobalStrNames, GlobalObjNames, LocalNumNames, LocalStrNames, lovn, true, false, NumChecks, StrChecks);
        }

        protected internal ExprContextChecker()
        {
            Init();
        }
    }
    /// <summary>
    /// Yields the calc actions of un's Base, then those of un.Positive, then un.Calc itself, so
    /// operand values are computed before the product that reads them. un must be set before
    /// enumeration.
    /// </summary>
    public class CalcIteratorBaseThenPositive : IEnumerable<Action>
    {
        public OptSNMltExpr un;

        public IEnumerator<Action> GetEnumerator()
        {
            return un.Base.GetCalc().Concat(un.Positive.GetCalc()).Append(un.Calc).GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
