/*
 * Declares the contract for optimizable expression nodes: reading a result and its type, binding
 * and unbinding variables through parallel arrays, substituting a variable, deducing variable
 * types, comparing nodes, counting variable uses, optimizing, calculating and printing. The
 * sub-interfaces add operand access for power, sum and product nodes, and a parameter check for
 * function nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using ExprParser_implementation______;
using PABCSystem;
using LocaleData;

namespace ExprParser
{
  public interface IOptExpr
  {
    object GetRes();
    
    Type GetResType();
    
    /// <summary>
    /// FixVarExprs and FinalFixVarExprs take the same six arrays, while UnFixVarExprs takes only
    /// the three name arrays.
    /// </summary>
    IOptExpr FixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no);
    
    IOptExpr UnFixVarExprs(string[] nn, string[] ns, string[] no);
    
    IOptExpr FinalFixVarExprs(double[] sn, string[] ss, object[] so, string[] nn, string[] ns, string[] no);
    
    IOptExpr ReplaceVar(string vn, OptExprBase oe);
    
    ///result may have no vns if it is loop itself
    void DeduseVarsTypes(HashSet<string> anvn, HashSet<string> asvn, HashSet<string> aovn, HashSet<string> gnvn, HashSet<string> gsvn, HashSet<string> govn, HashSet<string> lnvn, HashSet<string> lsvn, HashSet<string> lovn, bool CB_N, bool CB_S, Dictionary<string, ExprContextArea> NumChecks, Dictionary<string, ExprContextArea> StrChecks);
    
    bool IsSame(IOptExpr oe);
    
    /// <summary>
    /// The three use counts look variables up by integer id rather than by name.
    /// </summary>
    int NVarUseCount(int id);
    
    int SVarUseCount(int id);
    
    int OVarUseCount(int id);
    
    IOptExpr Optimize(string[] nvn, string[] svn, string[] ovn);
    
    void SetWrapper(OptExprWrapper wrapper);
    
    /// <summary>
    /// Меняет local переменные (nv, sv) на глобальные
    /// </summary>
    void ClampLists();
    
    /// <summary>
    /// Calculation is exposed as a sequence of Action delegates, not as a single value.
    /// </summary>
    IEnumerable<Action> GetCalc();
    
    ///Optimize uses all possible syntax
    string ToString(string[] nvn, string[] svn, string[] ovn);
  }
  
  public interface IOptPowExpr : IOptExpr
  {
    /// <summary>
    /// Power nodes expose only the positive operand group.
    /// </summary>
    IEnumerable<OptExprBase> GetPositive();
  }
  
  public interface IOptPlusExpr : IOptExpr
  {
    IEnumerable<OptExprBase> GetPositive();
    
    IEnumerable<OptExprBase> GetNegative();
  }
  
  public interface IOptMltExpr : IOptExpr
  {
    /// <summary>
    /// Product nodes can report whether a negative group exists without enumerating it.
    /// </summary>
    bool AnyNegative();
    
    IEnumerable<OptExprBase> GetPositive();
    
    IEnumerable<OptExprBase> GetNegative();
  }
  
  public interface IOptFuncExpr : IOptExpr
  {
    void CheckParams();
  }
  
}
