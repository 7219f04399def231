/*
 * Two one-parameter conversion nodes, one yielding a number and one a string. Optimization first
 * optimizes the parameter, then removes the node when the parameter already has the target kind,
 * folds it into a literal when the parameter is a literal, and otherwise keeps it. At run time
 * GetCalc lists the parameter's steps before the node's own Calc, so Calc can read the parameter's
 * finished result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ExprParser
{
    /// Its one parameter as a number: null 0, a number itself, a string: ifnot() when given, else ExpectedNumValueException
    public sealed class OptFunc_DeflyNum : OptNExprBase
    {
        public OptExprBase[] pars;
        /// <summary>
        /// Called instead of converting when the parameter's value is a string; Save does not write
        /// it, so a node read back by LoadFunc has none.
        /// </summary>
        public NumFallbackAction ifnot;

        public OptFunc_DeflyNum(OptExprBase[] pars, NumFallbackAction ifnot)
        {
            this.pars = pars;
            this.ifnot = ifnot;
        }

        internal void Calc()
        {
            var o = pars[0].GetRes();
            // When ifnot runs, res keeps its earlier value.
            if (o is string && ifnot != null)
                ifnot();
            else
                res = ObjToNum(o);
        }

        protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
        {
            var p = (OptExprBase)f(pars[0]);
            // Returns this when f hands back the same parameter, so an unchanged subtree is not
            // rebuilt.
            return p == pars[0] ? this : new OptFunc_DeflyNum(new[] { p }, ifnot);
        }

        public override IOptExpr Optimize(string[] nvn, string[] svn, string[] ovn)
        {
            var e = (OptFunc_DeflyNum)TransformAllSubExprs(a => a.Optimize(nvn, svn, ovn));
            if (e.pars[0] is OptNExprBase)
                return e.pars[0];
            if (!(e.pars[0] is IOptLiteralExpr))
                return e;
            // Calc runs once here and its result becomes a number literal, so the node leaves no
            // run-time step.
            e.Calc();
            return new OptNLiteralExpr(e.res);
        }

        public override void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S, Dictionary<string, ExprContextArea> NumChecks, Dictionary<string, ExprContextArea> StrChecks)
        {
            if (!CB_N)
                throw new ConflictingExprTypesException(typeof(double), null);
            // The parameter is checked as able to be a number only, so an unknown-type variable
            // passed directly is recorded as a number that needs a check.
            pars[0].DeduseVarsTypes(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn, true, false, NumChecks, StrChecks);
        }

        public override OptExprBase Copy()
        {
            return new OptFunc_DeflyNum(new[] { pars[0].Copy() }, ifnot);
        }

        public override bool IsSame(IOptExpr oe)
        {
            return oe is OptFunc_DeflyNum f && f.pars[0].IsSame(pars[0]);
        }

        public override IEnumerable<Action> GetCalc()
        {
            return pars[0].GetCalc().Append(Calc);
        }

        public override void Save(BinaryWriter bw)
        {
            // Two tag bytes come before the parameter; LoadFunc maps kind 1 after them to this
            // class.
            bw.Write((byte)5);
            bw.Write((byte)1);
            pars[0].Save(bw);
        }

        public override string ToString(string[] nvn, string[] svn, string[] ovn)
        {
            // Prints only the parameter, so the conversion leaves no trace in the text.
            return pars[0].ToString(nvn, svn, ovn);
        }
    }

    /// Its one parameter as a string (OptExprBase.ObjToStr)
    public sealed class OptFunc_Str : OptSExprBase
    {
        public OptExprBase[] pars;

        public OptFunc_Str(OptExprBase[] pars)
        {
            this.pars = pars;
        }

        internal void Calc()
        {
            res = ObjToStr(pars[0].GetRes());
        }

        protected internal override IOptExpr TransformAllSubExprs(Func<IOptExpr, IOptExpr> f)
        {
            var p = (OptExprBase)f(pars[0]);
            return p == pars[0] ? this : new OptFunc_Str(new[] { p });
        }

        public override IOptExpr Optimize(string[] nvn, string[] svn, string[] ovn)
        {
            var e = (OptFunc_Str)TransformAllSubExprs(a => a.Optimize(nvn, svn, ovn));
            // A parameter that already yields a string needs no conversion, so it replaces this
            // node.
            if (e.pars[0] is OptSExprBase)
                return e.pars[0];
            if (!(e.pars[0] is IOptLiteralExpr))
                return e;
            e.Calc();
            return new OptSLiteralExpr(e.res);
        }

        public override void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S, Dictionary<string, ExprContextArea> NumChecks, Dictionary<string, ExprContextArea> StrChecks)
        {
            if (!CB_S)
                throw new ConflictingExprTypesException(typeof(string), null);
            // Unlike the number conversion, the parameter may be checked as either a number or a
            // string, since both can be turned into text.
            pars[0].DeduseVarsTypes(anvn, asvn, aovn, gnvn, gsvn, govn, lnvn, lsvn, lovn, true, true, NumChecks, StrChecks);
        }

        public override OptExprBase Copy()
        {
            return new OptFunc_Str(new[] { pars[0].Copy() });
        }

        public override bool IsSame(IOptExpr oe)
        {
            return oe is OptFunc_Str f && f.pars[0].IsSame(pars[0]);
        }

        public override IEnumerable<Action> GetCalc()
        {
            return pars[0].GetCalc().Append(Calc);
        }

        public override void Save(BinaryWriter bw)
        {
            // As with the number conversion, two tag bytes precede the parameter; LoadFunc maps
            // kind 2 to this class.
            bw.Write((byte)5);
            bw.Write((byte)2);
            pars[0].Save(bw);
        }

        public override string ToString(string[] nvn, string[] svn, string[] ovn)
        {
            return pars[0].ToString(nvn, svn, ovn);
        }
    }
}
