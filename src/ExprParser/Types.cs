namespace ExprParser
{
    /// The value type of NumChecks and StrChecks: only the keys carry meaning, every value is null
    public abstract class ExprContextArea
    {
    }

    public delegate void CalcDelegate();

    public delegate void NumFallbackAction();

    /// <summary>
    /// Marker tested by Optimize before folding an expression into a literal.
    /// </summary>
    public interface IOptLiteralExpr
    {
    }

    public interface IOptSimpleExpr
    {
    }

    public static class Bin
    {
        /// <summary>
        /// Tag bytes written by OptSNMltExpr.Save. Changing these values changes the saved format.
        /// </summary>
        public enum OpsBin : byte
        {
            SMLTN = 2,
            MltBin = 3
        }
    }
}
