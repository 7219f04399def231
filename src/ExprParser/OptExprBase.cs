/*
 * Defines the abstract base for expression tree nodes and its numeric and string result
 * subclasses. Tree-wide operations such as fixing, unfixing and replacing variables, optimizing,
 * deducing variable types, counting variable uses, setting the wrapper and clamping lists all pass
 * through TransformAllSubExprs, which subclasses override to visit their children. Load reads a
 * mode byte and a kind byte from a binary stream and builds the matching node, handing the reader
 * on so composite nodes read their own operands. Results are held as a Double or String and
 * converted through ObjToStr and ObjToNum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ExprParser_implementation______;

namespace ExprParser
{
	public abstract class OptExprBase : IOptExpr
	{
		/// <summary>
		/// Shared by every node; a freshly constructed NumberFormatInfo is culture-independent, so
		/// numbers print the same whatever the current culture.
		/// </summary>
		protected internal static NumberFormatInfo NumberFormat = new NumberFormatInfo();
		public OptExprWrapper wrapper;
		public abstract OptExprBase Copy();
		public abstract object GetRes();
		public abstract Type GetResType();
		public abstract Boolean IsSame(IOptExpr oe);
		public void InitFields() {}
		public OptExprBase() {
			InitFields();
		}
		/// <summary>
		/// A null ifnot passes null as the fallback; otherwise its Invoke is adapted to a
		/// NumFallbackAction.
		/// </summary>
		public static OptNExprBase AsDefinitelyNumExpr(OptExprBase o,Action ifnot = null) {
			return new OptFunc_DeflyNum(new OptExprBase[]{o},ifnot!=null ? new NumFallbackAction(ifnot.Invoke) : null);
		}
		public static OptSExprBase AsStrExpr(OptExprBase o) {
			return new OptFunc_Str(new OptExprBase[]{o});
		}
		/// <summary>
		/// Null gives "", a string passes through, and any other value is unboxed as Double, so a
		/// boxed int or other type throws InvalidCastException.
		/// </summary>
		public static String ObjToStr(object o) {
			String res = "";
			if(o==null) res = "";
			else if(o is String) res = o as String;
			else res = ((Double)o).ToString(NumberFormat);
			return res;
		}
		/// <summary>
		/// Null counts as 0, and a string throws ExpectedNumValueException before any cast is
		/// tried.
		/// </summary>
		public static Double ObjToNum(object o) {
			Double res = 0;
			if(o!=null) {
				if(o is String) throw new ExpectedNumValueException(o);
				else res = (Double)o;
			}
			return res;
		}
		/// <summary>
		/// Same as ObjToNum but without the string check, so a string surfaces as an
		/// InvalidCastException from the cast.
		/// </summary>
		public static Double ObjToNumUnsafe(object o) {
			Double res = 0;
			if(o!=null) {
				res = (Double)o;
			}
			return res;
		}
		/// <summary>
		/// The base node has no children, so f is never called and the node itself is returned; the
		/// helpers below depend on overrides applying f to each child.
		/// </summary>
		protected internal virtual IOptExpr TransformAllSubExprs(Func<IOptExpr,IOptExpr> f) {
			IOptExpr res = this;
			return res;
		}
		/// <summary>
		/// Uses the transform as a visitor: p runs on each child and the child is returned
		/// unchanged.
		/// </summary>
		protected internal void ExecuteOnEverySubExpr(Action<IOptExpr> p) { TransformAllSubExprs( o => {p(o);return o;} ); }
		/// <summary>
		/// Gathers f of each direct child in visit order; for a childless node the list is empty.
		/// </summary>
		protected internal List<T> SelectAllSubExprs<T>(Func<IOptExpr,T> f) {
			var res = new List<T>(); 
			TransformAllSubExprs( o=> {res.Add(f(o));return o;} );
			return res;
		}
		public virtual IOptExpr FixVarExprs(Double[] sn,String[] ss,object[] so,String[] nn,String[] ns,String[] no) {
			return TransformAllSubExprs( o=>o.FixVarExprs(sn,ss,so,nn,ns,no) );
		}
		public virtual IOptExpr UnFixVarExprs(String[] nn,String[] ns,String[] no) {
			return TransformAllSubExprs(o=>o.UnFixVarExprs(nn,ns,no));
		}
		public virtual IOptExpr FinalFixVarExprs(Double[] sn,String[] ss,object[] so,String[] nn,String[] ns,String[] no) {
			return TransformAllSubExprs(o=>o.FinalFixVarExprs(sn,ss,so,nn,ns,no));
		}
		public virtual IOptExpr Optimize(String[] nvn,String[] svn,String[] ovn) {
			return TransformAllSubExprs(o=>o.Optimize(nvn,svn,ovn));
		}
		/// <summary>
		/// Takes the numeric, string and object variable name arrays from the given wrapper.
		/// </summary>
		public IOptExpr Optimize(OptExprWrapper wrapper) {
			return Optimize(wrapper.n_vars_names,wrapper.s_vars_names,wrapper.o_vars_names);
		}
		/// <summary>
		/// Each child sets its own wrapper and recurses, so calling this on the root spreads one
		/// wrapper over the tree.
		/// </summary>
		public void SetWrapper(OptExprWrapper wrapper) {
			this.wrapper = wrapper;
			this.ExecuteOnEverySubExpr(w=>w.SetWrapper(wrapper));
		}
		public virtual void ClampLists() {
			this.ExecuteOnEverySubExpr(a=>a.ClampLists());
		}
		public virtual IOptExpr ReplaceVar(String vn,OptExprBase oe) {
			return TransformAllSubExprs(o=>o.ReplaceVar(vn,oe));
		}
		public virtual void DeduseVarsTypes(HashSet<String> anvn,HashSet<String> asvn,HashSet<String> aovn,
		                            HashSet<String> gnvn,HashSet<String> gsvn,HashSet<String> govn,
		                            HashSet<String> lnvn,HashSet<String> lsvn,HashSet<String> lovn,
		                                    Boolean CB_N,Boolean CB_S,
		                                    Dictionary<String,ExprContextArea> NumChecks,Dictionary<String,ExprContextArea> StrChecks) {
			// A numeric node where numbers are disallowed, or a string node where strings are
			// disallowed, is rejected before descending into children.
			if((this is OptNExprBase)&(!CB_N)) throw new ConflictingExprTypesException((Type)null,(Type)null);
			if((this is OptSExprBase)&(!CB_S)) throw new ConflictingExprTypesException((Type)null,(Type)null);
			ExecuteOnEverySubExpr(o=>o.DeduseVarsTypes(anvn,asvn,aovn,gnvn,gsvn,govn,lnvn,lsvn,lovn,CB_N,CB_S,NumChecks,StrChecks));
		}
		/// <summary>
		/// A childless node returns 0, because Sum of an empty list is 0.
		/// </summary>
		public virtual int NVarUseCount(int id) {
			return SelectAllSubExprs(o=>o.NVarUseCount(id)).Sum();
		}
		public virtual int SVarUseCount(int id) {
			return SelectAllSubExprs(o=>o.SVarUseCount(id)).Sum();
		}
		public virtual int OVarUseCount(int id) {
			return SelectAllSubExprs(o=>o.OVarUseCount(id)).Sum();
		}
		public virtual void Save(BinaryWriter bw) {
			throw new SaveNotImplementedException(this);
		}
		/// <summary>
		/// Unknown mode or kind values throw InvalidExprTException. Example: bytes 1 and 1 followed
		/// by an 8-byte double yield an OptNLiteralExpr.
		/// </summary>
		public static OptExprBase Load(BinaryReader br,Double[] nv,String[] sv,object[] ov) {
			OptExprBase res;
			Byte mode = br.ReadByte();
			Byte n = br.ReadByte();
			switch(mode) {
			case 1: switch(n) {
				case 1: res = new OptNLiteralExpr(br.ReadDouble());break;
				// BinaryReader.ReadString expects a length-prefixed string.
				case 2: res = new OptSLiteralExpr(br.ReadString());break;
				case 3: res = new OptNullLiteralExpr();break;
				default: throw new InvalidExprTException(mode,n);
				}break;
			case 2: switch(n) {
				case 1: res = new OptNNPlusExpr(br,nv,sv,ov);break;
				case 2: res = new OptSSPlusExpr(br,nv,sv,ov);break;
				case 4: res = new OptOPlusExpr(br,nv,sv,ov);break;
				default: throw new InvalidExprTException(mode,n);
				}break;
			case (byte)Bin.OpsBin.MltBin: switch(n) {
				case 1: res = new OptNNMltExpr(br,nv,sv,ov);break;
				case (byte)Bin.OpsBin.SMLTN: res = new OptSNMltExpr(br,nv,sv,ov);break;
				case 4: res = new OptOMltExpr(br,nv,sv,ov);break;
				default: throw new InvalidExprTException(mode,n);
				}break;
			case 4: switch(n) {
				case 1: res = new OptNPowExpr(br,nv,sv,ov);break;
				default: throw new InvalidExprTException(mode,n);
				}break;
			case 5: res = ExprParser_implementation______.ExprParser_implementation______.LoadFunc(br,n,nv,sv,ov) as OptExprBase;break;
			case 6: switch(n) {
				// Variable nodes are bound to the value array of their type: nv, sv or ov.
				case 1: res = new OptNVarExpr(br,nv);break;
				case 2: res = new OptSVarExpr(br,sv);break;
				case 3: res = new OptOVarExpr(br,ov);break;
				default: throw new InvalidExprTException(mode,n);
				}break;
			default: throw new InvalidExprTException(mode,n);
			}
			return res;
		}
		public virtual IEnumerable<Action> GetCalc() {
			return new Action[0];
		}
		public override String ToString() {
			String res = "";
			// Without a wrapper, null name arrays are passed on.
			res = ToString(wrapper?.n_vars_names,wrapper?.s_vars_names,wrapper?.o_vars_names);
			return res;
		}
		public virtual String ToString(String[] nvn,String[] svn,String[] ovn) {
			var res = "";
			// Fallback for nodes without their own override; it shows only the runtime type name.
			res = string.Format("{0}(.ToString(*vn) not found)",this.GetType());
			return res;
		}
	}
	public abstract class OptNExprBase : OptExprBase
	{
		/// <summary>
		/// Holds the latest numeric result, starting at 0; GetRes returns it boxed.
		/// </summary>
		public Double res = 0;
		public void InitResult() {}
		public OptNExprBase() {
			InitResult();
		}
		public override object GetRes() {
			object res = this.res;
			return res;
		}
		public override Type GetResType() {
			Type res = typeof(Double);
			return res;
		}
	}
	public abstract class OptSExprBase : OptExprBase
	{
		public String res;
		/// <summary>
		/// Null becomes "", so right after construction res is always "".
		/// </summary>
		public void NormalizeResult() {
			if(String.IsNullOrEmpty(res)) res = "";
		}
		public OptSExprBase() {
			NormalizeResult();
		}
		public override object GetRes() {
			object res = this.res;
			return res;
		}
		public override Type GetResType() {
			Type res = typeof(String);
			return res;
		}
	}
}
