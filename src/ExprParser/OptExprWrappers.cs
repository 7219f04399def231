/*
 * Typed wrappers that tie a root node of number, string or unknown kind to the calculation
 * machinery: setting Main registers the wrapper with the node and resets calculation, and Calc
 * runs StartCalc before reading Main's result.
 */
using System.Collections.Generic;

namespace ExprParser
{
    /// A wrapper whose Main is of kind T; it computes right after Main is set
    public abstract class OptExprWrapper<T> : OptExprWrapper where T : OptExprBase
    {
        public T Main;

        public override OptExprBase GetMain()
        {
            return Main;
        }

        public override void SetMain(OptExprBase Main)
        {
            // The cast throws InvalidCastException when the node is not of the wrapper's kind.
            this.Main = (T)Main;
            // Main now points back at this wrapper; a wrapper made by GetNewInst takes this link
            // over, since it calls SetMain with the same node.
            Main.SetWrapper(this);
            ResetCalc();
        }

        public override object Calc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
        {
            StartCalc(n_vars, s_vars);
            return Main.GetRes();
        }
    }

    public sealed class OptNExprWrapper : OptExprWrapper<OptNExprBase>
    {
        public OptNExprWrapper(OptNExprBase Main)
        {
            SetMain(Main);
        }

        protected internal override OptExprWrapper GetNewInst()
        {
            return new OptNExprWrapper(Main);
        }
    }

    public sealed class OptSExprWrapper : OptExprWrapper<OptSExprBase>
    {
        public OptSExprWrapper(OptSExprBase Main)
        {
            SetMain(Main);
        }

        protected internal override OptExprWrapper GetNewInst()
        {
            return new OptSExprWrapper(Main);
        }
    }

    public sealed class OptOExprWrapper : OptExprWrapper<OptOExprBase>
    {
        public OptOExprWrapper(OptOExprBase Main)
        {
            SetMain(Main);
        }

        protected internal override OptExprWrapper GetNewInst()
        {
            return new OptOExprWrapper(Main);
        }
    }
}
