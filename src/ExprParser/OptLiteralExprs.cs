/*
 * Holds small holder objects that each keep arguments in public fields and forward one IOptExpr
 * call with them: fixing, unfixing or final-fixing variables, optimizing, replacing a variable,
 * deducing variable types, counting variable uses and setting a wrapper. It also defines literal
 * expression nodes for numbers, strings and null. A caller builds a holder once, then calls its
 * single method on each expression; the methods that return IOptExpr hand back whatever the
 * forwarded call returns. ResultCollector and NExprMapper also keep state across calls: a growing
 * result list and a sticky change flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using ExprParser;

namespace ExprParser
{
/// <summary>
/// Apply runs Visitor only for its side effects and returns the same reference it received. An
/// Action-based step such as WrapperSetter.ApplyWrapper can therefore sit where an
/// expression-to-expression mapping is expected.
/// </summary>
public class ActionVisitor
{
/// <summary>
/// No null check is made, so Apply on an instance built with the parameterless constructor throws
/// NullReferenceException when the delegate is invoked.
/// </summary>
public System.Action<IOptExpr> Visitor;
public void Init()
{
}
public ActionVisitor(System.Action<IOptExpr> visitor)
{
	Init();
	Visitor = visitor;
}

public IOptExpr Apply(IOptExpr expr)
{
	IOptExpr result;
	IOptExpr current = expr;
	Visitor(current);
	result = current;
	return result;
}
protected internal ActionVisitor()
{
Init();
}
static ActionVisitor()
{
}
}
/// <summary>
/// Holds only the delegate; ResultCollector.Collect is what invokes it.
/// </summary>
public class FuncEvaluator<T>
{
public static byte InitFlag;
public System.Func<IOptExpr, T> Evaluator;
public void Init()
{
}
public FuncEvaluator(System.Func<IOptExpr, T> evaluator)
{
	Init();
	Evaluator = evaluator;
}
protected internal FuncEvaluator()
{
Init();
}
static FuncEvaluator()
{
}
}
/// <summary>
/// Neither Evaluator nor res is set by the constructor, so the caller must assign both before the
/// first Collect or it throws.
/// </summary>
public class ResultCollector<T>
{
public static byte InitFlag;
public FuncEvaluator<T> Evaluator;
public System.Collections.Generic.List<T> res;
public void Init()
{
}

/// <summary>
/// Each call appends exactly one evaluated item, keeping duplicates and call order, and returns the
/// input reference unchanged.
/// </summary>
public IOptExpr Collect(IOptExpr expr)
{
	IOptExpr result;
	IOptExpr current = expr;
	res.Add(Evaluator.Evaluator(current));
	result = current;
	return result;
}
public ResultCollector()
{
Init();
}
static ResultCollector()
{
}
}
/// <summary>
/// StrValues, NumNames, StrNames and ObjNames are all string[], so swapping constructor arguments
/// still compiles. Keep the positional order identical to FixVarExprs.
/// </summary>
public class FixVarExprsApplier
{
public double[] NumValues;
public string[] StrValues;
public object[] ObjValues;
public string[] NumNames;
public string[] StrNames;
public string[] ObjNames;
public void Init()
{
}
public FixVarExprsApplier(double[] numValues, string[] strValues, object[] objValues, string[] numNames, string[] strNames, string[] objNames)
{
	Init();
	NumValues = numValues;
	StrValues = strValues;
	ObjValues = objValues;
	NumNames = numNames;
	StrNames = strNames;
	ObjNames = objNames;
}

/// <summary>
/// The callee may return a different node than it was given, so callers must keep the returned
/// expression rather than the argument.
/// </summary>
public IOptExpr ApplyFix(IOptExpr expr)
{
	IOptExpr result;
	IOptExpr current = expr;
	result = current.FixVarExprs(NumValues, StrValues, ObjValues, NumNames, StrNames, ObjNames);
	return result;
}
protected internal FixVarExprsApplier()
{
Init();
}
static FixVarExprsApplier()
{
}
}
/// <summary>
/// Takes only the three name arrays, with no values, and forwards them to UnFixVarExprs in the same
/// order.
/// </summary>
public class UnFixVarExprsApplier
{
public string[] NumNames;
public string[] StrNames;
public string[] ObjNames;
public void Init()
{
}
public UnFixVarExprsApplier(string[] numNames, string[] strNames, string[] objNames)
{
	Init();
	NumNames = numNames;
	StrNames = strNames;
	ObjNames = objNames;
}

public IOptExpr ApplyUnFix(IOptExpr expr)
{
	IOptExpr result;
	IOptExpr current = expr;
	result = current.UnFixVarExprs(NumNames, StrNames, ObjNames);
	return result;
}
protected internal UnFixVarExprsApplier()
{
Init();
}
static UnFixVarExprsApplier()
{
}
}
/// <summary>
/// Same fields and argument order as FixVarExprsApplier; only the forwarded method differs.
/// </summary>
public class FinalFixVarExprsApplier
{
public double[] NumValues;
public string[] StrValues;
public object[] ObjValues;
public string[] NumNames;
public string[] StrNames;
public string[] ObjNames;
public void Init()
{
}
public FinalFixVarExprsApplier(double[] numValues, string[] strValues, object[] objValues, string[] numNames, string[] strNames, string[] objNames)
{
	Init();
	NumValues = numValues;
	StrValues = strValues;
	ObjValues = objValues;
	NumNames = numNames;
	StrNames = strNames;
	ObjNames = objNames;
}

public IOptExpr ApplyFinalFix(IOptExpr expr)
{
	IOptExpr result;
	IOptExpr current = expr;
	result = current.FinalFixVarExprs(NumValues, StrValues, ObjValues, NumNames, StrNames, ObjNames);
	return result;
}
protected internal FinalFixVarExprsApplier()
{
Init();
}
static FinalFixVarExprsApplier()
{
}
}
/// <summary>
/// Its behavior is identical to ExprOptimizerStep: both forward the three name arrays to Optimize
/// and return its result.
/// </summary>
public class ExprOptimizer
{
public string[] NumVarNames;
public string[] StrVarNames;
public string[] ObjVarNames;
public void Init()
{
}
public ExprOptimizer(string[] numVarNames, string[] strVarNames, string[] objVarNames)
{
	Init();
	NumVarNames = numVarNames;
	StrVarNames = strVarNames;
	ObjVarNames = objVarNames;
}

public IOptExpr Apply(IOptExpr expr)
{
	IOptExpr result;
	IOptExpr current = expr;
	result = current.Optimize(NumVarNames, StrVarNames, ObjVarNames);
	return result;
}
protected internal ExprOptimizer()
{
Init();
}
static ExprOptimizer()
{
}
}
/// <summary>
/// ApplyWrapper returns void, so it matches System.Action&lt;IOptExpr&gt; and can be passed to
/// ActionVisitor.
/// </summary>
public class WrapperSetter
{
public OptExprWrapper wrapper;
public void Init()
{
}
public WrapperSetter(OptExprWrapper _wrapper)
{
	Init();
	wrapper = _wrapper;
}

public void ApplyWrapper(IOptExpr expr)
{
IOptExpr current = expr;
	current.SetWrapper(wrapper);
}
protected internal WrapperSetter()
{
Init();
}
static WrapperSetter()
{
}
}
/// <summary>
/// Init runs before the constructor assigns VarName. The empty-string default therefore only
/// survives with the parameterless constructor; the two-argument one overwrites it with whatever is
/// passed, including null.
/// </summary>
public class VarReplacer
{
public string VarName;
public OptExprBase Replacement;
public void Init()
{
	if (string.IsNullOrEmpty(VarName))
{
	VarName = "";
}
}
public VarReplacer(string varName, OptExprBase replacement)
{
	Init();
	VarName = varName;
	Replacement = replacement;
}

public IOptExpr ApplyReplace(IOptExpr expr)
{
	IOptExpr result;
	IOptExpr current = expr;
	// The replacement node is passed as-is on every call, so every replaced site receives the same
	// instance unless ReplaceVar copies it.
	result = current.ReplaceVar(VarName, Replacement);
	return result;
}
protected internal VarReplacer()
{
Init();
}
static VarReplacer()
{
}
}
/// <summary>
/// The same set and dictionary instances are passed on every call, so any changes the callee makes
/// to them carry over between expressions handled by one instance.
/// </summary>
public class TypeDeducer
{
public System.Collections.Generic.HashSet<string> AllNumVars;
public System.Collections.Generic.HashSet<string> AllStrVars;
public System.Collections.Generic.HashSet<string> AllObjVars;
public System.Collections.Generic.HashSet<string> GlobalNumVars;
public System.Collections.Generic.HashSet<string> GlobalStrVars;
public System.Collections.Generic.HashSet<string> GlobalObjVars;
public System.Collections.Generic.HashSet<string> LocalNumVars;
public System.Collections.Generic.HashSet<string> LocalStrVars;
public System.Collections.Generic.HashSet<string> LocalObjVars;
public System.Collections.Generic.Dictionary<string, ExprContextArea> NumChecks;
public System.Collections.Generic.Dictionary<string, ExprContextArea> StrChecks;
public void Init()
{
}
public TypeDeducer(System.Collections.Generic.HashSet<string> allNumVars, System.Collections.Generic.HashSet<string> allStrVars, System.Collections.Generic.HashSet<string> allObjVars, System.Collections.Generic.HashSet<string> globalNumVars, System.Collections.Generic.HashSet<string> globalStrVars, System.Collections.Generic.HashSet<string> globalObjVars, System.Collections.Generic.HashSet<string> localNumVars, System.Collections.Generic.HashSet<string> localStrVars, System.Collections.Generic.HashSet<string> localObjVars, System.Collections.Generic.Dictionary<string, ExprContextArea> numChecks, System.Collections.Generic.Dictionary<string, ExprContextArea> strChecks)
{
	Init();
	AllNumVars = allNumVars;
	AllStrVars = allStrVars;
	AllObjVars = allObjVars;
	GlobalNumVars = globalNumVars;
	GlobalStrVars = globalStrVars;
	GlobalObjVars = globalObjVars;
	LocalNumVars = localNumVars;
	LocalStrVars = localStrVars;
	LocalObjVars = localObjVars;
	NumChecks = numChecks;
	StrChecks = strChecks;
}

public void ApplyDeduce(IOptExpr expr)
{
IOptExpr current = expr;
	// Both boolean flags are true here; TypeDeducerPartial differs only by passing false as the
	// second flag.
	current.DeduseVarsTypes(AllNumVars, AllStrVars, AllObjVars, GlobalNumVars, GlobalStrVars, GlobalObjVars, LocalNumVars, LocalStrVars, LocalObjVars, true, true, NumChecks, StrChecks);
}
protected internal TypeDeducer()
{
Init();
}
static TypeDeducer()
{
}
}
/// <summary>
/// Identifies the variable by integer id, not by name; the S and O counters below follow the same
/// shape for the other two kinds.
/// </summary>
public class NVarUseCounter
{
public int VarId;
public void Init()
{
}
public NVarUseCounter(int varId)
{
	Init();
	VarId = varId;
}

public int CountNVarUses(IOptExpr expr)
{
	int result;
	IOptExpr current = expr;
	result = current.NVarUseCount(VarId);
	return result;
}
protected internal NVarUseCounter()
{
Init();
}
static NVarUseCounter()
{
}
}
public class SVarUseCounter
{
public int VarId;
public void Init()
{
}
public SVarUseCounter(int varId)
{
	Init();
	VarId = varId;
}

public int CountSVarUses(IOptExpr expr)
{
	int result;
	IOptExpr current = expr;
	result = current.SVarUseCount(VarId);
	return result;
}
protected internal SVarUseCounter()
{
Init();
}
static SVarUseCounter()
{
}
}
public class OVarUseCounter
{
public int VarId;
public void Init()
{
}
public OVarUseCounter(int varId)
{
	Init();
	VarId = varId;
}

public int CountOVarUses(IOptExpr expr)
{
	int result;
	IOptExpr current = expr;
	result = current.OVarUseCount(VarId);
	return result;
}
protected internal OVarUseCounter()
{
Init();
}
static OVarUseCounter()
{
}
}
/// <summary>
/// GetResType reports object for every instance, whatever res holds at run time, including null.
/// </summary>
public abstract class OptOExprBase : OptExprBase
{
public object res;
public void Init()
{
}

public override object GetRes()
{
	object value = res;
	return value;
}

public override Type GetResType()
{
	Type type = typeof(object);
	return type;
}
public OptOExprBase()
{
Init();
}
static OptOExprBase()
{
}
}
/// <summary>
/// Number literal node whose value comes only from the constructor.
/// </summary>
public sealed class OptNLiteralExpr : OptNExprBase, IOptLiteralExpr, IOptSimpleExpr, IOptExpr
{
public void Init()
{
}
public OptNLiteralExpr(double val)
{
	Init();
	res = val;
}

public override OptExprBase Copy()
{
	OptExprBase copy = new OptNLiteralExpr(res);
	return copy;
}

public override bool IsSame(IOptExpr oe)
{
	// Uses double ==, so a NaN literal is never the same as another NaN literal, even a copy of
	// itself. Meanwhile 0.0 and -0.0 compare as the same.
	return oe is OptNLiteralExpr other && other.res == res;
}

public override void Save(BinaryWriter bw)
{
// Writes the same leading byte as the other literals, then kind byte 1 for a number, then the
// value.
bw.Write((byte)1);
	bw.Write((byte)1);
	bw.Write(res);
}

public override string ToString(string[] nvn, string[] svn, string[] ovn)
{
	string text = "";
	text = res.ToString(NumberFormat);
	return text;
}
protected internal OptNLiteralExpr()
{
Init();
}
public void SetWrapper(OptExprWrapper wrapper)
{
base.SetWrapper(wrapper);
}
static OptNLiteralExpr()
{
}
}
/// <summary>
/// String literal node; IsSame compares contents with string ==, which is ordinal and
/// case-sensitive.
/// </summary>
public sealed class OptSLiteralExpr : OptSExprBase, IOptLiteralExpr, IOptSimpleExpr, IOptExpr
{
public void Init()
{
}
public OptSLiteralExpr(string val)
{
	Init();
	res = val;
}

public override OptExprBase Copy()
{
	OptExprBase copy = new OptSLiteralExpr(res);
	return copy;
}

public override bool IsSame(IOptExpr oe)
{
	return oe is OptSLiteralExpr other && other.res == res;

}

public override void Save(BinaryWriter bw)
{
bw.Write((byte)1);
	bw.Write((byte)2);
	// BinaryWriter.Write(string) writes a length-prefixed string and throws on null.
	bw.Write(res);
}

public override string ToString(string[] nvn, string[] svn, string[] ovn)
{
	string text = "";
	string escaped = ExprParser_implementation______.ExprParser_implementation______.EscapeStrSyms(res);
	// The length limit applies to the escaped text. For example, 150 escaped characters print as
	// the first 100 followed by ..." and then [150] with the full escaped length.
	text = (escaped.Length > 100) ? string.Format(@"""{0}...""[{1}]", escaped.Substring(0, 100), escaped.Length) : string.Format(@"""{0}""", escaped);
	return text;
}
protected internal OptSLiteralExpr()
{
Init();
}
public void SetWrapper(OptExprWrapper wrapper)
{
base.SetWrapper(wrapper);
}
static OptSLiteralExpr()
{
}
}
/// <summary>
/// Null literal node; its res is always null and its reported type is object, from OptOExprBase.
/// </summary>
public sealed class OptNullLiteralExpr : OptOExprBase, IOptLiteralExpr, IOptSimpleExpr, IOptExpr
{
public void Init2()
{
}
public OptNullLiteralExpr()
{
	Init2();
	res = null;
}

public override OptExprBase Copy()
{
	OptExprBase copy = new OptNullLiteralExpr();
	return copy;
}

public override bool IsSame(IOptExpr oe)
{
	// Any OptNullLiteralExpr matches, because there is no payload to compare.
	bool result = (oe) is OptNullLiteralExpr;
	return result;
}

public override void Save(BinaryWriter bw)
{
// Only the two tag bytes are written, with kind byte 3 and no payload; a reader must not expect a
// value after them.
bw.Write((byte)1);
	bw.Write((byte)3);
}

public override string ToString(string[] nvn, string[] svn, string[] ovn)
{
	string text = "";
	text = "null";
	return text;
}
public void SetWrapper(OptExprWrapper wrapper)
{
base.SetWrapper(wrapper);
}
static OptNullLiteralExpr()
{
}
}
public class FuncExprMapper
{
public System.Func<IOptExpr, IOptExpr> Mapper;
public void Init()
{
}
public FuncExprMapper(System.Func<IOptExpr, IOptExpr> mapper)
{
	Init();
	Mapper = mapper;
}
protected internal FuncExprMapper()
{
Init();
}
static FuncExprMapper()
{
}
}
/// <summary>
/// need_copy is a sticky flag. It becomes true the first time a mapped node differs by reference
/// and is never reset here, so the caller must clear it between uses.
/// </summary>
public class NExprMapper
{
public FuncExprMapper Mapper;
public bool need_copy;
public void Init()
{
}

public OptNExprBase MapNode(OptNExprBase node)
{
	OptNExprBase result;
	OptNExprBase current = node;
	// If the mapper returns a non-numeric node, the as cast yields null. The null is returned and
	// need_copy is set, because null never equals the input reference.
	result = (Mapper.Mapper(current) as OptNExprBase);
	if (!(object.ReferenceEquals(current, result)))
{
	need_copy = true;
}
	return result;
}

/// <summary>
/// Behaves exactly like MapNode, including setting need_copy and passing through null.
/// </summary>
public OptNExprBase TryMapNode(OptNExprBase node)
{
	OptNExprBase result;
	OptNExprBase current = node;
	result = (Mapper.Mapper(current) as OptNExprBase);
	if (!(object.ReferenceEquals(current, result)))
{
	need_copy = true;
}
	return result;
}
public NExprMapper()
{
Init();
}
static NExprMapper()
{
}
}
public class ExprOptimizerStep
{
public string[] NumVarNames;
public string[] StrVarNames;
public string[] ObjVarNames;
public void Init()
{
}
public ExprOptimizerStep(string[] numVarNames, string[] strVarNames, string[] objVarNames)
{
	Init();
	NumVarNames = numVarNames;
	StrVarNames = strVarNames;
	ObjVarNames = objVarNames;
}

public IOptExpr Apply(IOptExpr expr)
{
	IOptExpr result;
	IOptExpr current = expr;
	result = current.Optimize(NumVarNames, StrVarNames, ObjVarNames);
	return result;
}
protected internal ExprOptimizerStep()
{
Init();
}
static ExprOptimizerStep()
{
}
}
/// <summary>
/// Same fields as TypeDeducer, but the second flag passed to DeduseVarsTypes is false instead of
/// true.
/// </summary>
public class TypeDeducerPartial
{
public System.Collections.Generic.HashSet<string> AllNumVars;
public System.Collections.Generic.HashSet<string> AllStrVars;
public System.Collections.Generic.HashSet<string> AllObjVars;
public System.Collections.Generic.HashSet<string> GlobalNumVars;
public System.Collections.Generic.HashSet<string> GlobalStrVars;
public System.Collections.Generic.HashSet<string> GlobalObjVars;
public System.Collections.Generic.HashSet<string> LocalNumVars;
public System.Collections.Generic.HashSet<string> LocalStrVars;
public System.Collections.Generic.HashSet<string> LocalObjVars;
public System.Collections.Generic.Dictionary<string, ExprContextArea> NumChecks;
public System.Collections.Generic.Dictionary<string, ExprContextArea> StrChecks;
public void Init()
{
}
public TypeDeducerPartial(System.Collections.Generic.HashSet<string> allNumVars, System.Collections.Generic.HashSet<string> allStrVars, System.Collections.Generic.HashSet<string> allObjVars, System.Collections.Generic.HashSet<string> globalNumVars, System.Collections.Generic.HashSet<string> globalStrVars, System.Collections.Generic.HashSet<string> globalObjVars, System.Collections.Generic.HashSet<string> localNumVars, System.Collections.Generic.HashSet<string> localStrVars, System.Collections.Generic.HashSet<string> localObjVars, System.Collections.Generic.Dictionary<string, ExprContextArea> numChecks, System.Collections.Generic.Dictionary<string, ExprContextArea> strChecks)
{
	Init();
	AllNumVars = allNumVars;
	AllStrVars = allStrVars;
	AllObjVars = allObjVars;
	GlobalNumVars = globalNumVars;
	GlobalStrVars = globalStrVars;
	GlobalObjVars = globalObjVars;
	LocalNumVars = localNumVars;
	LocalStrVars = localStrVars;
	LocalObjVars = localObjVars;
	NumChecks = numChecks;
	StrChecks = strChecks;
}

public void ApplyDeducePartial(IOptExpr expr)
{
IOptExpr current = expr;
	current.DeduseVarsTypes(AllNumVars, AllStrVars, AllObjVars, GlobalNumVars, GlobalStrVars, GlobalObjVars, LocalNumVars, LocalStrVars, LocalObjVars, true, false, NumChecks, StrChecks);
}
protected internal TypeDeducerPartial()
{
Init();
}
static TypeDeducerPartial()
{
}
}
}
