/*
 * Represents a product of general operands as a list of factors and a list of divisors. Calc
 * evaluates it either as a floating-point quotient or, when a string is among the operands, as
 * that string repeated a rounded number of times. Optimize first optimizes the children, then
 * flattens nested products and drops literal ones. It then hands the node to the string-by-number
 * or number-only product types when the operand kinds allow, and otherwise folds numeric literals.
 * GetCalc orders child actions before this node's Calc, and Save and the reading constructor write
 * and read the two lists as counted sequences.
 */
using System.Collections.Generic;
using System.Linq;
using PABCSystem_implementation______;

namespace ExprParser
{
    public sealed class OptOMltExpr : OptOExprBase, IOptMltExpr
    {
        public List<OptExprBase> Positive;
        public List<OptExprBase> Negative;
        /// <summary>
        /// Called by the protected constructor, so every constructor starts with two empty lists.
        /// The public two-list constructor then replaces them with the caller's own list objects.
        /// </summary>
        public void InitLists()
        {
            Positive = new();
            Negative = new();
        }

        internal void Calc()
        {
            // A string operand anywhere switches Calc to repetition. Numeric factors multiply into
            // a count, divisors divide it, and the single string is repeated that many times, for
            // example "ab" * 3 gives "ababab".
            if (Positive.Concat(Negative).Any(a => a.GetRes() is string))
            {
                double num = 1;
                string str_expr = null;
                foreach (var i in Positive)
                {
                    var obj = i.GetRes();
                    if (obj is string)
                        if (str_expr == null) str_expr = obj as string;
                        else throw new CannotMltALotStringsException(this, Positive.Select(a => a.GetRes()).Where(a => a is string));
                    else if (obj == null)
                    {
                        // A null factor makes the whole result an empty string and stops
                        // evaluation at once, before any divisor is read.
                        res = "";
                        return;
                    }
                    else num *= (double)obj;
                }
                foreach (var i in Negative)
                {
                    var obj = i.GetRes();
                    // A string divisor throws. This also ends evaluation when the only string is a
                    // divisor, so str_expr is non-null by the time its length is read below.
                    if (obj is string) throw new CannotDivStringExprException(this);
                    else num /= OptExprBase.ObjToNumUnsafe(obj);
                }
                if (double.IsNaN(num) || double.IsInfinity(num)) throw new CannotConvertToIntException(this, num);
                // Adding 0.5 before the truncating conversion rounds to nearest: 2.6 becomes 3.1
                // and then 3. Likewise -0.3 becomes 0.2 and then 0, so a small negative count
                // gives an empty string instead of the exception below.
                System.Numerics.BigInteger times = new(num + 0.5);
                if (times < 0) throw new CanNotMltNegStringException(this, times);
                System.Numerics.BigInteger str_len = times * str_expr.Length;
                // The total length is checked as a BigInteger before the cast to int for the
                // builder capacity, so an oversized result throws instead of wrapping.
                if (str_len > int.MaxValue) throw new TooBigStringException(this, str_len);
                System.Text.StringBuilder sb = new System.Text.StringBuilder((int)str_len);
                for (int i = 1; i <= (int)times; i++)
                    sb.Append(str_expr);
                res = sb.ToString();
            }
            else
            {
                double num = 1;
                foreach (var i in Positive)
                {
                    var res = i.GetRes();
                    // Here a null operand counts as zero. A null factor zeroes the product, and a
                    // null divisor divides by zero, which under double arithmetic gives an
                    // infinity or NaN rather than an exception; for example 2 / null gives
                    // positive infinity.
                    if (res == null) num *= 0;
                    else num *= (double)res;
                }
                foreach (var i in Negative)
                {
                    var res = i.GetRes();
                    if (res == null) num /= 0;
                    else num /= (double)res;
                }
                this.res = num;
            }
        }

        protected internal override IOptExpr TransformAllSubExprs(System.Func<IOptExpr, IOptExpr> f)
        {
            // need_copy starts false and is read after both lists are mapped. Only when it has
            // become true is a new node built from the mapped lists; otherwise this same node is
            // returned and the mapped lists are dropped.
            var tracker = new TransformTracker();
            tracker.Transformer = new ExprTransformer(f);
            tracker.need_copy = false;
            var FPositive = Positive.ConvertAll<OptExprBase>(tracker.ApplyTransformCopy);
            var FNegative = Negative.ConvertAll<OptExprBase>(tracker.ApplyTransform);
            if (tracker.need_copy) return new OptOMltExpr()
            {
                Positive = FPositive,
                Negative = FNegative,
            };
            else return this;
        }


        public OptOMltExpr(List<OptExprBase> Positive, List<OptExprBase> Negative) : this()
        {
            this.Positive = Positive;
            this.Negative = Negative;
        }
        public override OptExprBase Copy() =>
            new OptOMltExpr(
                Positive.ConvertAll(a => a.Copy()),
                Negative.ConvertAll(a => a.Copy())
            );
        public bool AnyNegative() => Negative.Any();
        public IEnumerable<OptExprBase> GetPositive() => Positive;
        public IEnumerable<OptExprBase> GetNegative() => Negative;
        public override IOptExpr Optimize(string[] nvn, string[] svn, string[] ovn)
        {
            var context = new OptimizeContext(nvn, svn, ovn);
            OptOMltExpr expr = this.TransformAllSubExprs(context.OptimizeSubExpr) as OptOMltExpr;
            OptOMltExpr RES;
            // Nested products are flattened. One among the factors contributes its factors and
            // divisors as they are, while one among the divisors contributes them swapped; for
            // example a / (b / c) becomes factors a, c and divisor b.
            if (expr.Positive.Concat(expr.Negative).Any(qwe => qwe is IOptMltExpr))
            {
                RES = new OptOMltExpr();
                foreach (OptExprBase i in expr.Positive)
                {
                    bool default_match = true;
                    if (i is IOptMltExpr old_mlt_expr)
                    {
                        RES.Positive.AddRange(old_mlt_expr.GetPositive());
                        RES.Negative.AddRange(old_mlt_expr.GetNegative());
                        default_match = false;
                    }
                    if (default_match) RES.Positive.Add(i);
                }
                foreach (OptExprBase i in expr.Negative)
                {
                    bool default_match = true;
                    if (i is IOptMltExpr old_mlt_expr)
                    {
                        RES.Negative.AddRange(old_mlt_expr.GetPositive());
                        RES.Positive.AddRange(old_mlt_expr.GetNegative());
                        default_match = false;
                    }
                    if (default_match) RES.Negative.Add(i);
                }
            }
            else RES = expr;
            // Numeric literals equal to 1 are removed from both lists because they leave the
            // product unchanged. If a single factor then remains with no divisors, it replaces the
            // whole node.
            RES.Positive.RemoveAll(a => a is OptNLiteralExpr && (double)a.GetRes() == 1);
            RES.Negative.RemoveAll(a => a is OptNLiteralExpr && (double)a.GetRes() == 1);
            if (RES.Positive.Count == 1 && RES.Negative.Count == 0)
                return RES.Positive[0];
            // More than one string operand throws. Exactly one builds a string-by-number product
            // with the string as base and every other operand, converted to a number expression,
            // forming its count.
            int num_strings = RES.Positive.Concat(RES.Negative).Count(a => a is OptSExprBase);
            if (num_strings > 1)
                throw new CannotMltALotStringsException(this, RES.Positive.Concat(RES.Negative).Where(a => a is OptSExprBase));
            if (num_strings == 1)
            {
                OptSNMltExpr RESULT = new();
                OptNNMltExpr PosPower = new();
                foreach (var i in RES.Positive)
                    if (i is OptSExprBase old_str_expr)
                        RESULT.Base = old_str_expr;
                    else PosPower.Positive.Add(AsDefinitelyNumExpr(i));
                PosPower.Negative.AddRange(RES.Negative.Select(a => AsDefinitelyNumExpr(a)));
                RESULT.Positive = PosPower;
                return RESULT.Optimize(nvn, svn, ovn);
            }
            // When every operand is numeric or the null literal, a number-only product takes over
            // and optimizes itself.
            if (RES.Positive.Concat(RES.Negative).All(a => a is OptNExprBase || a is OptNullLiteralExpr))
            {
                OptNNMltExpr ret = new();
                ret.Positive = RES.Positive.ConvertAll(a => AsDefinitelyNumExpr(a));
                ret.Negative = RES.Negative.ConvertAll(a => AsDefinitelyNumExpr(a));
                return ret.Optimize(nvn, svn, ovn);
            }
            // With fewer than two literals there is nothing to fold, so the flattened node is
            // returned as it is.
            if (RES.Positive.Concat(RES.Negative).Count(a => a is IOptLiteralExpr) < 2)
                return RES;
            // Numeric literals fold into one factor, and null literals count as zero, as in Calc;
            // all other operands keep their lists. For example 2 * x / 4 leaves x plus a literal
            // 0.5 among the factors, while a folded value of exactly 1 adds no literal.
            OptOMltExpr new_mlt_expr = new();
            double mult = 1;
            foreach (var i in RES.Positive)
                if (i is OptNLiteralExpr num)
                    mult *= num.res;
                else
                    if (i is OptNullLiteralExpr) mult *= 0;
                else
                    new_mlt_expr.Positive.Add(i);
            foreach (var i in RES.Negative)
                if (i is OptNLiteralExpr num)
                    mult /= num.res;
                else
                    if (i is OptNullLiteralExpr) mult /= 0;
                else
                    new_mlt_expr.Negative.Add(i);
            if (mult != 1)
                new_mlt_expr.Positive.Add(new OptNLiteralExpr(mult));
            return new_mlt_expr;
        }
        /// <summary>
        /// Trims each list's capacity to its count and recurses into every operand, releasing spare
        /// list memory across the whole subtree.
        /// </summary>
        public override void ClampLists()
        {
            Positive.Capacity = Positive.Count;
            Negative.Capacity = Negative.Count;
            foreach (var i in Positive)
                i.ClampLists();
            foreach (var i in Negative)
                i.ClampLists();
        }
        /// <summary>
        /// Structural equality: the same node type, the same list lengths, and operands compared
        /// pairwise by position, so operand order matters.
        /// </summary>
        public override bool IsSame(IOptExpr oe)
        {
            if (oe is not OptOMltExpr expr) return false;
            if (expr.Positive.Count != Positive.Count) return false;
            if (expr.Negative.Count != Negative.Count) return false;
            return expr.Positive.ZipTuple(Positive).All(a => a.Item1.IsSame(a.Item2)) &&
                   expr.Negative.ZipTuple(Negative).All(a => a.Item1.IsSame(a.Item2));
        }
        /// <summary>
        /// Actions are produced lazily: every factor's actions, then every divisor's, then this
        /// node's Calc. Each operand's result is therefore ready when Calc reads it through GetRes.
        /// </summary>
        public override IEnumerable<System.Action> GetCalc()
        {
            IEnumerable<System.Action> Calc()
            {
                foreach (var a in Positive.Concat(Negative)) foreach (var c in a.GetCalc()) yield return c;
                yield return () => this.Calc();
            }
            return Calc();
        }

        /// <summary>
        /// Writes the operation tag and the byte 4, then each list as a count followed by its
        /// operands. The reading constructor below reads only the two counted lists, so the two
        /// leading bytes must be consumed before it runs.
        /// </summary>
        public override void Save(System.IO.BinaryWriter bw)
        {
            bw.Write((byte)Bin.OpsBin.MltBin);
            bw.Write((byte)4);
            bw.Write(Positive.Count);
            foreach (OptExprBase n in Positive) n.Save(bw);
            bw.Write(Negative.Count);
            foreach (OptExprBase n in Negative) n.Save(bw);
        }

        /// <summary>
        /// Rebuilds both lists in the order Save wrote them, loading each operand against the same
        /// value arrays.
        /// </summary>
        public OptOMltExpr(System.IO.BinaryReader br, double[] nv, string[] sv, object[] ov) : this()
        {
            int cnt;
            cnt = br.ReadInt32();
            for (int i = 1; i <= cnt; i++)
                Positive.Add(OptExprBase.Load(br, nv, sv, ov));
            cnt = br.ReadInt32();
            for (int i = 1; i <= cnt; i++)
                Negative.Add(OptExprBase.Load(br, nv, sv, ov));
        }
        /// <summary>
        /// Prints the form (a*b/c/d), using the given name arrays for each operand. With no factors
        /// it prints 1 as the numerator, for example (1/x).
        /// </summary>
        public override string ToString(string[] nvn, string[] svn, string[] ovn)
        {
            string res = "";
            System.Text.StringBuilder sb = new();
            sb.Append("(");
            if (Positive.Count != 0)
            {
                sb.Append(Positive[0].ToString(nvn, svn, ovn));
                for (int i = 1; i <= Positive.Count - 1; i++)
                {
                    sb.Append("*");
                    sb.Append(Positive[i].ToString(nvn, svn, ovn));
                }
            }
            else sb.Append("1");
            for (int i = 0; i <= Negative.Count - 1; i++)
            {
                sb.Append("/");
                sb.Append(Negative[i].ToString(nvn, svn, ovn));
            }
            sb.Append(")");
            res = sb.ToString();
            return res;
        }

        protected internal OptOMltExpr()
        {
            InitLists();
        }
    }
}
