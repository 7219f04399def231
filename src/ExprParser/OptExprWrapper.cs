/*
 * Wraps an optimized expression tree together with the storage it reads variables from: three
 * pairs of arrays hold numeric, string and untyped ("o") variable values and their names, where
 * index i of a names array names slot i of the matching value array. Optimize, FinalOptimize and
 * ReplaceVar follow one pipeline: unbind the tree from slots back to names, check the incoming
 * typed names against NumChecks/StrChecks, deduce each variable's kind, allocate fresh slot
 * arrays, rebind and optimize, then return either this wrapper or a new one of the subtype
 * matching the result. To evaluate, ResetCalc builds MainCalcProc from the tree, and StartCalc
 * fills the slots from name dictionaries and runs it. Save and Load write and read the check keys,
 * the names and the tree in one fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PABCSystem;
using PABCSystem_implementation______;

namespace ExprParser
{
    public abstract class OptExprWrapper
    {
        /// <summary>
        /// Value slots the bound tree reads; each array's length must match its names array, since
        /// StartCalc indexes both with the same i.
        /// </summary>
        public double[] n_vars;
        public string[] s_vars;
        public object[] o_vars;
        public string[] n_vars_names;
        public string[] s_vars_names;
        public string[] o_vars_names;
        /// <summary>
        /// Keys are names that must stay numeric (NumChecks) or string (StrChecks); StartCalc
        /// rejects a call that supplies such a name under the other kind, and only the keys survive
        /// Save/Load, with values reset to null.
        /// </summary>
        public Dictionary<string, ExprContextArea> NumChecks;
        public Dictionary<string, ExprContextArea> StrChecks;
        /// <summary>
        /// Stays null until ResetCalc sets it; StartCalc skips evaluation while it is null.
        /// </summary>
        public CalcDelegate MainCalcProc;
        public abstract OptExprBase GetMain();
        public abstract void SetMain(OptExprBase Main);
        protected internal abstract OptExprWrapper GetNewInst();
        public abstract object Calc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars);
        public OptExprWrapper()
        {
            // Starts with empty check dictionaries so Copy, IsSame and the optimizers can
            // enumerate them without null checks.
            InitChecks();
        }
        public void InitChecks()
        {
            NumChecks = new Dictionary<string, ExprContextArea>();
            StrChecks = new Dictionary<string, ExprContextArea>();
        }
        public OptExprWrapper Copy()
        {
            // The slot and name arrays are assigned by reference, so the copy and the original
            // read and write the same value arrays; only the two check dictionaries are new
            // instances, and their ExprContextArea values are shared.
            var res = GetNewInst();
            res.n_vars = n_vars;
            res.s_vars = s_vars;
            res.o_vars = o_vars;
            res.n_vars_names = n_vars_names;
            res.s_vars_names = s_vars_names;
            res.o_vars_names = o_vars_names;
            res.NumChecks = NumChecks.ToDictionary(a => a.Key, a => a.Value);
            res.StrChecks = StrChecks.ToDictionary(a => a.Key, a => a.Value);
            return res;
        }
        public bool IsSame(OptExprWrapper wrapper)
        {
            bool res = true;
            // SequenceEqual compares in enumeration order, so the same names listed in a different
            // order count as different; && stops before the tree comparison once any list differs.
            res &=
            n_vars_names.SequenceEqual(wrapper.n_vars_names) &&
            s_vars_names.SequenceEqual(wrapper.s_vars_names) &&
            o_vars_names.SequenceEqual(wrapper.o_vars_names) &&
            NumChecks.SequenceEqual(wrapper.NumChecks) &&
            StrChecks.SequenceEqual(wrapper.StrChecks) &&
            GetMain().IsSame(wrapper.GetMain());
            return res;
        }
        protected internal OptExprWrapper GetOptInst(IOptExpr Main, Dictionary<string, ExprContextArea> NumChecks, Dictionary<string, ExprContextArea> StrChecks)
        {
            OptExprWrapper res;
            // Reuse this wrapper only when the checks match pair for pair, values included, and
            // the new tree is the same as the current one; otherwise pick the wrapper subtype from
            // the runtime type of the tree.
            if (this.NumChecks.SequenceEqual(NumChecks) &&
                this.StrChecks.SequenceEqual(StrChecks) &&
                Main.IsSame(GetMain()))
                res = this;
            else
            if (Main is OptNExprBase)
                res = new OptNExprWrapper((OptNExprBase)Main);
            else
            if (Main is OptSExprBase)
                res = new OptSExprWrapper((OptSExprBase)Main);
            else
                res = new OptOExprWrapper(Main as OptOExprBase);
            // The tree is linked to whichever wrapper is returned, including this one.
            Main.SetWrapper(res);
            return res;
        }
        public OptExprWrapper Optimize(HashSet<string> gnvn, HashSet<string> gsvn)
        {
            OptExprWrapper res;
            // Turn slot references back into names using the current names arrays, so the tree can
            // be rebound to the new arrays built below.
            var e = GetMain().UnFixVarExprs(n_vars_names, s_vars_names, o_vars_names);
            HashSet<string> nvn = gnvn;
            // A name the caller declares numeric but this expression requires to be a string, or
            // the reverse below, throws before anything is changed.
            foreach (var n in nvn)
                if (StrChecks.ContainsKey(n))
                    throw new ConflictingExprTypesException(null, null);
            HashSet<string> svn = gsvn;
            foreach (var n in svn)
                if (NumChecks.ContainsKey(n))
                    throw new ConflictingExprTypesException(null, null);
            // The new checks keep only the keys, with null values, minus names the caller already
            // types; e.g. NumChecks {a,b} with gnvn {a} leaves nc {b}.
            var nc = NumChecks.ToDictionary(a => a.Key, a => (ExprContextArea)null);
            var sc = StrChecks.ToDictionary(a => a.Key, a => (ExprContextArea)null);
            foreach (var n in gnvn)
                nc.Remove(n);
            foreach (var n in gsvn)
                sc.Remove(n);
            var n_names = n_vars_names.ToHashSet();
            var s_names = s_vars_names.ToHashSet();
            var o_names = o_vars_names.ToHashSet();
            // Caller-typed names move out of the untyped set into the numeric or string set, so a
            // name x found in o_vars_names and in gnvn becomes numeric.
            foreach (var n in gnvn)
            {
                o_names.Remove(n);
                n_names.Add(n);
            }
            foreach (var n in gsvn)
            {
                o_names.Remove(n);
                s_names.Add(n);
            }
            var n_vars_list = new HashSet<string>();
            var s_vars_list = new HashSet<string>();
            var o_vars_list = new HashSet<string>();
            // Deduction gets the name sets, the caller's typed sets and the new check
            // dictionaries, and fills the three lists that size and name the new slots.
            e.DeduseVarsTypes(n_names, s_names, o_names, gnvn, gsvn, null, n_vars_list, s_vars_list, o_vars_list, true, true, nc, sc);


            // Slots start at 0, "" and null; each value array has the same count as the names
            // array built from its set, and both are handed to FixVarExprs together.
            var n_vars_arr = PABCSystem.PABCSystem.ArrFill(n_vars_list.Count, 0.0);
            var s_vars_arr = PABCSystem.PABCSystem.ArrFill(s_vars_list.Count, "");
            var o_vars_arr = PABCSystem.PABCSystem.ArrFill(o_vars_list.Count, (object)null);

            var n_vars_name_arr = n_vars_list.ToArray();
            var s_vars_name_arr = s_vars_list.ToArray();
            var o_vars_name_arr = o_vars_list.ToArray();

            // Bind name references to the new slot arrays, then optimize the bound tree against
            // the same names.
            e = e.FixVarExprs(n_vars_arr, s_vars_arr, o_vars_arr, n_vars_name_arr, s_vars_name_arr, o_vars_name_arr);
            e = e.Optimize(n_vars_name_arr, s_vars_name_arr, o_vars_name_arr);

            res = GetOptInst(e, nc, sc);

            // When this wrapper is reused, its names, checks and slot arrays stay as they were and
            // the arrays built above are dropped.
            if (res == this)
                return res;
            res.NumChecks = nc;
            res.StrChecks = sc;
            res.n_vars_names = n_vars_name_arr;
            res.s_vars_names = s_vars_name_arr;
            res.o_vars_names = o_vars_name_arr;
            res.n_vars = n_vars_arr;
            res.s_vars = s_vars_arr;
            res.o_vars = o_vars_arr;
            // ClampLists runs only on the new-wrapper path.
            e.ClampLists();
            return res;
        }
        /// <summary>
        /// Unlike Optimize, the caller's three sets serve as both the known names and the typed
        /// names, so this wrapper's own names arrays are not used for deduction, and binding goes
        /// through FinalFixVarExprs.
        /// </summary>
        public OptExprWrapper FinalOptimize(HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn)
        {
            OptExprWrapper res;
            var e = GetMain().UnFixVarExprs(n_vars_names, s_vars_names, o_vars_names);
            HashSet<string> nvn = gnvn;
            foreach (var n in nvn)
                if (StrChecks.ContainsKey(n))
                    throw new ConflictingExprTypesException(null, null);
            HashSet<string> svn = gsvn;
            foreach (var n in svn)
                if (NumChecks.ContainsKey(n))
                    throw new ConflictingExprTypesException(null, null);
            var nc = NumChecks.ToDictionary(a => a.Key, a => (ExprContextArea)null);
            var sc = StrChecks.ToDictionary(a => a.Key, a => (ExprContextArea)null);
            foreach (var n in gnvn)
                nc.Remove(n);
            foreach (var n in gsvn)
                sc.Remove(n);
            var n_vars_list = new HashSet<string>();
            var s_vars_list = new HashSet<string>();
            var o_vars_list = new HashSet<string>();
            e.DeduseVarsTypes(
                gnvn, gsvn, govn,
                gnvn, gsvn, govn,
                n_vars_list, s_vars_list, o_vars_list, true, true, nc, sc);

            var n_vars_arr = PABCSystem.PABCSystem.ArrFill(n_vars_list.Count, 0.0);
            var s_vars_arr = PABCSystem.PABCSystem.ArrFill(s_vars_list.Count, "");
            var o_vars_arr = PABCSystem.PABCSystem.ArrFill(o_vars_list.Count, (object)null);

            var n_vars_name_arr = n_vars_list.ToArray();
            var s_vars_name_arr = s_vars_list.ToArray();
            var o_vars_name_arr = o_vars_list.ToArray();

            e = e.FinalFixVarExprs(n_vars_arr, s_vars_arr, o_vars_arr, n_vars_name_arr, s_vars_name_arr, o_vars_name_arr);
            e = e.Optimize(n_vars_name_arr, s_vars_name_arr, o_vars_name_arr);

            res = GetOptInst(e, nc, sc);

            if (res == this)
                return res;
            res.NumChecks = nc;
            res.StrChecks = sc;
            res.n_vars_names = n_vars_name_arr;
            res.s_vars_names = s_vars_name_arr;
            res.o_vars_names = o_vars_name_arr;
            res.n_vars = n_vars_arr;
            res.s_vars = s_vars_arr;
            res.o_vars = o_vars_arr;
            e.ClampLists();
            return res;
        }
        public OptExprWrapper ReplaceVar(string vn, OptExprBase oe, string[] envn, string[] esvn, string[] eovn)
        {
            OptExprWrapper res;
            var e = GetMain().UnFixVarExprs(n_vars_names, s_vars_names, o_vars_names);
            // The inserted expression is unbound with its own names, so its variables join this
            // tree by name.
            e = e.ReplaceVar(vn, oe.UnFixVarExprs(envn, esvn, eovn) as OptExprBase);
            // Conflicts are checked against the inserted expression's names: its numeric names
            // must not be required strings here, and its string names must not be required
            // numbers.
            foreach (var n in envn)
                if (StrChecks.ContainsKey(n))
                    throw new ConflictingExprTypesException(null, null);
            foreach (var n in esvn)
                if (NumChecks.ContainsKey(n))
                    throw new ConflictingExprTypesException(null, null);
            var nc = NumChecks.ToDictionary(a => a.Key, a => (ExprContextArea)null);
            var sc = StrChecks.ToDictionary(a => a.Key, a => (ExprContextArea)null);
            foreach (var n in envn)
                nc.Remove(n);
            foreach (var n in esvn)
                sc.Remove(n);
            var n_names = n_vars_names.ToHashSet();
            var s_names = s_vars_names.ToHashSet();
            var o_names = o_vars_names.ToHashSet();
            foreach (var n in envn)
            {
                o_names.Remove(n);
                n_names.Add(n);
            }
            foreach (var n in esvn)
            {
                o_names.Remove(n);
                s_names.Add(n);
            }
            // Untyped names of the inserted expression are added as untyped only if neither side
            // already types them; e.g. eovn {z} with z already in n_names keeps z numeric.
            foreach (var n in eovn)
                if (!n_names.Contains(n) && !s_names.Contains(n))
                    o_names.Add(n);
            var n_vars_list = new HashSet<string>();
            var s_vars_list = new HashSet<string>();
            var o_vars_list = new HashSet<string>();
            // The inserted expression's name sets act as the typed sets for deduction.
            e.DeduseVarsTypes(n_names, s_names, o_names, envn.ToHashSet(), esvn.ToHashSet(), eovn.ToHashSet(),
                n_vars_list, s_vars_list, o_vars_list, true, true, nc, sc);
            var n_vars_arr = PABCSystem.PABCSystem.ArrFill(n_vars_list.Count, 0.0);
            var s_vars_arr = PABCSystem.PABCSystem.ArrFill(s_vars_list.Count, "");
            var o_vars_arr = PABCSystem.PABCSystem.ArrFill(o_vars_list.Count, (object)null);

            var n_vars_name_arr = n_vars_list.ToArray();
            var s_vars_name_arr = s_vars_list.ToArray();
            var o_vars_name_arr = o_vars_list.ToArray();

            e = e.FixVarExprs(n_vars_arr, s_vars_arr, o_vars_arr, n_vars_name_arr, s_vars_name_arr, o_vars_name_arr);
            e = e.Optimize(n_vars_name_arr, s_vars_name_arr, o_vars_name_arr);

            res = GetOptInst(e, nc, sc);

            if (res == this)
                return res;
            res.NumChecks = nc;
            res.StrChecks = sc;
            res.n_vars_names = n_vars_name_arr;
            res.s_vars_names = s_vars_name_arr;
            res.o_vars_names = o_vars_name_arr;
            res.n_vars = n_vars_arr;
            res.s_vars = s_vars_arr;
            res.o_vars = o_vars_arr;
            e.ClampLists();
            return res;
        }
        public OptExprWrapper ReplaceVar( string vn, OptExprWrapper oe)
        {
            // Unpacks the other wrapper's tree and its three names arrays for the full overload.
            return ReplaceVar(vn, oe.GetMain(), oe.n_vars_names, oe.s_vars_names, oe.o_vars_names);
        }
        public int VarUseCount(string vn)
        {
            // Searches numeric names, then string, then untyped, and counts uses of the first slot
            // found; the result is 0 when the name is in none of them.
            int c = 0;
            int i = n_vars_names.IndexOf(vn);
            if (i != -1)
                c = GetMain().NVarUseCount(i);
            else
            {
                i = s_vars_names.IndexOf(vn);
                if (i != -1)
                    c = GetMain().SVarUseCount(i);
                else
                {
                    i = o_vars_names.IndexOf(vn);
                    if (i != -1)
                        c = GetMain().OVarUseCount(i);
                }
            }
            return c;
        }
        public void ResetCalc()
        {
            // Delegate.Combine merges the tree's calc steps into one multicast delegate invoked in
            // sequence order; for an empty sequence it yields null, which leaves MainCalcProc
            // null. GetCalc is called twice, once for the test and once for the value.
            MainCalcProc = (Delegate.Combine(GetMain().GetCalc().Cast<Delegate>().ToArray()) as Action) == null ? null : new CalcDelegate((Delegate.Combine(GetMain().GetCalc().Cast<Delegate>().ToArray()) as Action).Invoke);
        }
        protected internal void StartCalc(Dictionary<string, double> n_vars, Dictionary<string, string> s_vars)
        {
            Dictionary<string, ExprContextArea>.KeyCollection keys;
            // Validation runs before any slot is written, so a rejected call leaves the previous
            // slot values in place.
            foreach (string n in NumChecks.Keys)
                if (s_vars.ContainsKey(n))
                    throw new ValueCannotBeStr();
            keys = StrChecks.Keys;
            foreach (string n in keys)
                if (n_vars.ContainsKey(n))
                    throw new ValueCannotBeNum();
            // The parameters shadow the fields, so this. selects the slot arrays. Names missing
            // from the dictionaries reset their slots, e.g. names [x,y] with {x:2} give slots
            // [2,0].
            for (int i = 0; i < n_vars_names.Length; i++)
            {
                string n = n_vars_names[i];
                if (n_vars.ContainsKey(n))
                    this.n_vars[i] = n_vars[n];
                else
                    this.n_vars[i] = 0;
            }
            for (int i = 0; i < s_vars_names.Length; i++)
            {
                string n = s_vars_names[i];
                if (s_vars.ContainsKey(n))
                    this.s_vars[i] = s_vars[n];
                else
                    this.s_vars[i] = "";
            }
            // Untyped slots take a numeric value first, then a string, else null; a name present
            // in both dictionaries gets the boxed double.
            for (int i = 0; i < o_vars_names.Length; i++)
            {
                string n = o_vars_names[i];
                if (n_vars.ContainsKey(n))
                    o_vars[i] = n_vars[n];
                else
                if (s_vars.ContainsKey(n))
                    o_vars[i] = s_vars[n];
                else
                    o_vars[i] = null;
            }
            // Evaluation only happens once ResetCalc has set MainCalcProc.
            if (MainCalcProc != null)
                MainCalcProc();

        }
        public static OptExprWrapper FromExpr(Expr e, Func<OptExprBase, OptExprBase> conv)
        {
            // Conversion is delegated to OptConverter, with conv passed through to it.
            var conv_ = new ExprParser_implementation______.OptConverter();
            var o = conv_.GetOptExprWrapper(e, conv);
            return o;
        }
        public void Save(BinaryWriter bw)
        {
            // Layout: count and keys of NumChecks, then of StrChecks, then count and entries of
            // each names array, then the tree; check values are not written. Load reads in the
            // same order.
            bw.Write(NumChecks.Count);
            foreach (var s in NumChecks.Keys)
                bw.Write(s);
            bw.Write(StrChecks.Count);
            foreach (var s in StrChecks.Keys)
                bw.Write(s);
            bw.Write(n_vars_names.Length);
            foreach (var s in n_vars_names)
                bw.Write(s);
            bw.Write(s_vars_names.Length);
            foreach (var s in s_vars_names)
                bw.Write(s);
            bw.Write(o_vars_names.Length);
            foreach (var s in o_vars_names)
                bw.Write(s);
            GetMain().Save(bw);
        }
        public static OptExprWrapper Load(BinaryReader br)
        {
            OptExprWrapper res;
            int nvc = br.ReadInt32();
            var nch = new Dictionary<string, ExprContextArea>();
            // Check values come back as null, so a loaded wrapper's checks hold keys only.
            for (int i = 1; i <= nvc; i++)
                nch[br.ReadString()] = null;
            int svc = br.ReadInt32();
            var sch = new Dictionary<string, ExprContextArea>();
            for (int i = 1; i <= svc; i++)
                sch[br.ReadString()] = null;
            int vnc = br.ReadInt32();
            var nvn = new string[vnc];
            // The "" prefill is overwritten by the read loop that follows.
            for (int i = 0; i < vnc; i++)
                nvn[i] = "";
            for (int i = 0; i < nvn.Length; i++)
                nvn[i] = br.ReadString();
            int vsc = br.ReadInt32();
            var svn = new string[vsc];
            for (int i = 0; i < vsc; i++)
                svn[i] = "";
            for (int i = 0; i < svn.Length; i++)
                svn[i] = br.ReadString();
            int ovc = br.ReadInt32();
            var ovn = new string[ovc];
            for (int i = 0; i < ovc; i++)
                ovn[i] = "";
            for (int i = 0; i < ovn.Length; i++)
                ovn[i] = br.ReadString();
            // Slot arrays are created first and handed to OptExprBase.Load so the loaded tree
            // reads the same arrays that are stored on the wrapper below.
            var n_vars__ = PABCSystem.PABCSystem.ArrFill(nvn.Length, 0.0);
            var s_vars__ = PABCSystem.PABCSystem.ArrFill(svn.Length, "");
            var o_vars__ = PABCSystem.PABCSystem.ArrFill(ovn.Length, (object)null);
            var e = OptExprBase.Load(br, n_vars__, s_vars__, o_vars__);
            // The wrapper subtype is chosen from the loaded tree's runtime type, as in GetOptInst.
            if (e is OptNExprBase)
                res = new OptNExprWrapper((OptNExprBase)e);
            else
            if (e is OptSExprBase)
                res = new OptSExprWrapper((OptSExprBase)e);
            else
                res = new OptOExprWrapper(e as OptOExprBase);
            res.NumChecks = nch;
            res.StrChecks = sch;
            res.n_vars_names = nvn;
            res.s_vars_names = svn;
            res.o_vars_names = ovn;
            res.n_vars = n_vars__;
            res.s_vars = s_vars__;
            res.o_vars = o_vars__;
            return res;
        }
        public override string ToString()
        {
            // Renders the tree with the names arrays so slots print as variable names.
            return GetMain().ToString(n_vars_names, s_vars_names, o_vars_names);
        }
        public string DebugStr { get => ToString(); }
    }
}
