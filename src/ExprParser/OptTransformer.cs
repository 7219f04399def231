/*
 * Helper types for rewriting expression trees. ExprTransformer wraps a function that maps one
 * expression to another. TransformTracker applies that function and records whether any result
 * differs by reference from its input. OptimizeContext holds the number, string and object
 * variable name arrays and forwards them to Optimize.
 */
using System;

namespace ExprParser
{
    public class ExprTransformer
    {
        public Func<IOptExpr, IOptExpr> Transform;

        public ExprTransformer(Func<IOptExpr, IOptExpr> _f)
        {
            Transform = _f;
        }

        protected internal ExprTransformer()
        {
        }
    }

    public class TransformTracker
    {
        public ExprTransformer Transformer;
        /// <summary>
        /// These methods only ever set this flag to true, so the caller must clear it between
        /// passes.
        /// </summary>
        public bool need_copy;

        public OptExprBase ApplyTransform(OptExprBase a)
        {
            // A result that is not an OptExprBase becomes null through the as cast, and need_copy
            // is then set.
            var res = Transformer.Transform(a) as OptExprBase;
            if (a != res)
                need_copy = true;
            return res;
        }

        public OptExprBase ApplyTransformCopy(OptExprBase a)
        {
            var res = Transformer.Transform(a) as OptExprBase;
            if (a != res)
                need_copy = true;
            return res;
        }
    }

    public class OptimizeContext
    {
        public String[] NumVarNames;
        public String[] StrVarNames;
        public String[] ObjVarNames;

        public OptimizeContext(string[] _nvn, string[] _svn, string[] _ovn)
        {
            NumVarNames = _nvn;
            StrVarNames = _svn;
            ObjVarNames = _ovn;
        }

        protected internal OptimizeContext()
        {
        }

        public IOptExpr OptimizeSubExpr(IOptExpr a)
        {
            return a.Optimize(NumVarNames, StrVarNames, ObjVarNames);
        }
    }

}
