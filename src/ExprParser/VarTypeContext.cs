/*
 * Holds the context that per-child callbacks need. ExprOptimizer2 keeps the three variable name
 * arrays and optimizes a child with them, as a numeric node's Optimize does through its lambda.
 * VarTypeContext bundles the name sets and check dictionaries taken by DeduseVarsTypes so that it
 * can be called back on each child.
 */
using PABCSystem;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace ExprParser
{
    public class ExprOptimizer2
    {
        public string[] NumNames;

        public string[] StrNames;

        public string[] ObjNames;



        public void Init()
        {
        }



        public ExprOptimizer2(string[] _NumNames, string[] _StrNames, string[] _ObjNames)
        {
            Init();
            NumNames = _NumNames;
            StrNames = _StrNames;
            ObjNames = _ObjNames;
        }


        /// <summary>
        /// Returns the child's optimized form, which may be a new object or the same one.
        /// </summary>
        public IOptExpr OptimizeChild(IOptExpr a)
        {
            return a.Optimize(NumNames, StrNames, ObjNames);
        }


        /// <summary>
        /// Leaves the name arrays null.
        /// </summary>
        protected internal ExprOptimizer2()
        {
            Init();
        }

    }

    public class VarTypeContext
    {
        public HashSet<string> AllNumNames;

        public HashSet<string> AllStrNames;

        public HashSet<string> AllObjNames;

        public HashSet<string> GlobalNumNames;

        public HashSet<string> GlobalStrNames;

        public HashSet<string> GlobalObjNames;

        public HashSet<string> LocalNumNames;

        public HashSet<string> LocalStrNames;

        public HashSet<string> LocalObjNames;

        public Dictionary<string, ExprContextArea> NumChecks;

        public Dictionary<string, ExprContextArea> StrChecks;



        public void Init()
        {
        }



        public VarTypeContext(HashSet<string> _AllNumNames, HashSet<string> _AllStrNames, HashSet<string> _AllObjNames, HashSet<string> _GlobalNumNames, HashSet<string> _GlobalStrNames, HashSet<string> _GlobalObjNames, HashSet<string> _LocalNumNames, HashSet<string> _LocalStrNames, HashSet<string> _LocalObjNames, Dictionary<string, ExprContextArea> _NumChecks, Dictionary<string, ExprContextArea> _StrChecks)
        {
            Init();
            AllNumNames = _AllNumNames;
            AllStrNames = _AllStrNames;
            AllObjNames = _AllObjNames;
            GlobalNumNames = _GlobalNumNames;
            GlobalStrNames = _GlobalStrNames;
            GlobalObjNames = _GlobalObjNames;
            LocalNumNames = _LocalNumNames;
            LocalStrNames = _LocalStrNames;
            LocalObjNames = _LocalObjNames;
            NumChecks = _NumChecks;
            StrChecks = _StrChecks;
        }


        /// <summary>
        /// Always passes CB_N true and CB_S false, so it suits only children where a number is
        /// expected, as in a product. The same set and dictionary objects go to every child, not
        /// copies.
        /// </summary>
        public void DeduceChild(IOptExpr a)
        {
            a.DeduseVarsTypes(AllNumNames, AllStrNames, AllObjNames, GlobalNumNames, GlobalStrNames, GlobalObjNames, LocalNumNames, LocalStrNames, LocalObjNames, true, false, NumChecks, StrChecks);
        }


        /// <summary>
        /// Leaves every set and dictionary null.
        /// </summary>
        protected internal VarTypeContext()
        {
            Init();
        }

    }
}
