/*
 * Variable nodes of number, string and unknown type. Each starts by name with id -1; FixVarExprs
 * binds it to an index into a value array found by looking the name up in the matching name array,
 * and UnFixVarExprs turns the index back into a name. At run time the single step copies vars[id]
 * into res, so the array must hold the values before the steps run. FinalFixVarExprs turns a name
 * found nowhere into a default literal. Save writes only the index, and loading binds it to the
 * value array it is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PABCSystem;

namespace ExprParser
{
    /// A variable is either by name (id == -1) or fixed: the index id into the wrapper's n_vars array
    public sealed class OptNVarExpr : OptNExprBase, IOptSimpleExpr
    {
        /// <summary>
        /// Null on a node built from an index, so ToString prints the name at the index instead.
        /// </summary>
        public string name;
        public int id = -1;
        /// <summary>
        /// The value array the node reads from; set only on a fixed node.
        /// </summary>
        public double[] vars;

        public OptNVarExpr(string name)
        {
            this.name = name;
        }

        public OptNVarExpr(double[] vars, int id)
        {
            this.vars = vars;
            this.id = id;
        }

        public OptNVarExpr(BinaryReader br, double[] values) : this(values, br.ReadInt32())
        {
        }

        public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
        {
            return id == -1 ? this : new OptNVarExpr(nn[id]);
        }

        public override IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
        {
            // Only a named node is looked up; e.g. with nn = {"x", "y"} the name "y" becomes index
            // 1 into sn. A node already fixed, or whose name is missing, comes back unchanged.
            return id == -1 && nn.IndexOf(name) != -1 ? new OptNVarExpr(sn, nn.IndexOf(name)) : this;
        }

        public override IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
        {
            var res = FixVarExprs(sn, ss, so, nn, ns, no);
            // res == this also holds for a node already fixed, so id == -1 picks out the unbound
            // name, which becomes the literal 0.
            return res == this && id == -1 ? new OptNLiteralExpr(0) : res;
        }

        public override void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S, Dictionary<string, ExprContextArea> NumChecks, Dictionary<string, ExprContextArea> StrChecks)
        {
            // Throws when the position does not take a number or the name is already known as a
            // string.
            if (!CB_N || asvn.Contains(name))
                throw new ConflictingExprTypesException(typeof(double), typeof(string));
            // A variable of still-unknown type read here must be checked as a number; NumChecks
            // uses only the key.
            if (aovn.Contains(name))
                NumChecks[name] = null;
            // Names known as numbers or still unknown are recorded in lnvn; any other name adds
            // nothing.
            if (anvn.Contains(name) || aovn.Contains(name))
                lnvn.Add(name);
        }

        public override IOptExpr ReplaceVar(string vn, OptExprBase oe)
        {
            // Only a named node with the matching name is replaced; a value that is not numeric is
            // passed through AsDefinitelyNumExpr so the result stays a number node.
            return id != -1 || name != vn ? this : oe is OptNExprBase ? oe : AsDefinitelyNumExpr(oe);
        }

        public override int NVarUseCount(int id)
        {
            // Only a fixed node counts, since a named node's id is -1.
            return this.id == id ? 1 : 0;
        }

        public override IEnumerable<Action> GetCalc()
        {
            // vars and id are read when the step runs, not when it is built, so later writes to
            // the array are seen.
            yield return () => res = vars[id];
        }

        public override bool IsSame(IOptExpr oe)
        {
            // A named node and a fixed node for the same variable do not match, since both name
            // and id are compared.
            return oe is OptNVarExpr v && v.id == id && v.name == name;
        }

        public override OptExprBase Copy()
        {
            // MemberwiseClone is shallow, so the copy shares the same vars array and reads the
            // same values.
            return (OptExprBase)MemberwiseClone();
        }

        public override void Save(BinaryWriter bw)
        {
            bw.Write((byte)6);
            bw.Write((byte)1);
            // The name is not written, only the index that the loading constructor reads back.
            bw.Write(id);
        }

        public override string ToString(string[] nvn, string[] svn, string[] ovn)
        {
            return name ?? nvn[id];
        }
    }

    /// A variable is either by name (id == -1) or fixed: the index id into the wrapper's s_vars array
    public sealed class OptSVarExpr : OptSExprBase, IOptSimpleExpr
    {
        public string name;
        public int id = -1;
        public string[] vars;

        public OptSVarExpr(string name)
        {
            this.name = name;
        }

        public OptSVarExpr(string[] vars, int id)
        {
            this.vars = vars;
            this.id = id;
        }

        public OptSVarExpr(BinaryReader br, string[] values) : this(values, br.ReadInt32())
        {
        }

        public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
        {
            return id == -1 ? this : new OptSVarExpr(ns[id]);
        }

        public override IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
        {
            // The same lookup as for the number variable, but in ns, binding to ss.
            return id == -1 && ns.IndexOf(name) != -1 ? new OptSVarExpr(ss, ns.IndexOf(name)) : this;
        }

        public override IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
        {
            var res = FixVarExprs(sn, ss, so, nn, ns, no);
            // An unbound name becomes the empty string literal.
            return res == this && id == -1 ? new OptSLiteralExpr("") : res;
        }

        public override void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S, Dictionary<string, ExprContextArea> NumChecks, Dictionary<string, ExprContextArea> StrChecks)
        {
            // Mirrors the number case: the position must take a string and the name must not be
            // known as a number.
            if (!CB_S || anvn.Contains(name))
                throw new ConflictingExprTypesException(typeof(string), typeof(double));
            if (aovn.Contains(name))
                StrChecks[name] = null;
            if (asvn.Contains(name) || aovn.Contains(name))
                lsvn.Add(name);
        }

        public override IOptExpr ReplaceVar(string vn, OptExprBase oe)
        {
            // A value that is not a string is wrapped through AsStrExpr.
            return id != -1 || name != vn ? this : oe is OptSExprBase ? oe : AsStrExpr(oe);
        }

        public override int SVarUseCount(int id)
        {
            return this.id == id ? 1 : 0;
        }

        public override IEnumerable<Action> GetCalc()
        {
            yield return () => res = vars[id];
        }

        public override bool IsSame(IOptExpr oe)
        {
            return oe is OptSVarExpr v && v.id == id && v.name == name;
        }

        public override OptExprBase Copy()
        {
            return (OptExprBase)MemberwiseClone();
        }

        public override void Save(BinaryWriter bw)
        {
            bw.Write((byte)6);
            bw.Write((byte)2);
            bw.Write(id);
        }

        public override string ToString(string[] nvn, string[] svn, string[] ovn)
        {
            return name ?? svn[id];
        }
    }

    /// A variable of a type not known yet: by name (id == -1) or the index id into the wrapper's o_vars array
    public sealed class OptOVarExpr : OptOExprBase, IOptSimpleExpr
    {
        public string name;
        public int id = -1;
        public object[] vars;

        public OptOVarExpr(string name)
        {
            this.name = name;
        }

        public OptOVarExpr(object[] vars, int id)
        {
            this.vars = vars;
            this.id = id;
        }

        public OptOVarExpr(BinaryReader br, object[] values) : this(values, br.ReadInt32())
        {
        }

        public override IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no)
        {
            // The name comes from no, the unknown-type name array, at the fixed index.
            return id == -1 ? this : new OptOVarExpr(no[id]);
        }

        /// the variable takes the type of the first of nn, ns, no that holds its name
        public override IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
        {
            if (id != -1)
                return this;
            // A name found here yields a number or string variable node, so the result's class can
            // differ from this node's.
            if (nn.IndexOf(name) != -1)
                return new OptNVarExpr(sn, nn.IndexOf(name));
            if (ns.IndexOf(name) != -1)
                return new OptSVarExpr(ss, ns.IndexOf(name));
            if (no.IndexOf(name) != -1)
                return new OptOVarExpr(so, no.IndexOf(name));
            return this;
        }

        public override IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no)
        {
            var res = FixVarExprs(sn, ss, so, nn, ns, no);
            // An unbound name becomes OptNullLiteralExpr.
            return res == this && id == -1 ? new OptNullLiteralExpr() : res;
        }

        public override void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S, Dictionary<string, ExprContextArea> NumChecks, Dictionary<string, ExprContextArea> StrChecks)
        {
            // A name already known as a number or a string must meet a position that allows that
            // type.
            if (anvn.Contains(name))
            {
                if (!CB_N)
                    throw new ConflictingExprTypesException(typeof(double), typeof(string));
                lnvn.Add(name);
            }
            else if (asvn.Contains(name))
            {
                if (!CB_S)
                    throw new ConflictingExprTypesException(typeof(string), typeof(double));
                lsvn.Add(name);
            }
            else if (aovn.Contains(name))
            {
                // Still unknown: if both types are allowed it stays unknown, if one is allowed it
                // is narrowed to that type and recorded for a check, and if neither is allowed
                // nothing is recorded.
                if (CB_N && CB_S)
                    lovn.Add(name);
                else if (CB_N)
                {
                    NumChecks[name] = null;
                    lnvn.Add(name);
                }
                else if (CB_S)
                {
                    StrChecks[name] = null;
                    lsvn.Add(name);
                }
            }
        }

        public override IOptExpr ReplaceVar(string vn, OptExprBase oe)
        {
            // Any value replaces it as it is, as an unknown-type node stands for any kind.
            return id != -1 || name != vn ? this : oe;
        }

        public override int OVarUseCount(int id)
        {
            return this.id == id ? 1 : 0;
        }

        public override IEnumerable<Action> GetCalc()
        {
            yield return () => res = vars[id];
        }

        public override bool IsSame(IOptExpr oe)
        {
            return oe is OptOVarExpr v && v.id == id && v.name == name;
        }

        public override OptExprBase Copy()
        {
            return (OptExprBase)MemberwiseClone();
        }

        public override void Save(BinaryWriter bw)
        {
            bw.Write((byte)6);
            bw.Write((byte)3);
            bw.Write(id);
        }

        public override string ToString(string[] nvn, string[] svn, string[] ovn)
        {
            return name ?? ovn[id];
        }
    }
}
