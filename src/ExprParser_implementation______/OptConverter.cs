/*
 * Turns a parse tree into a wrapped optimizable expression, with two helpers: reading a function
 * node back from a stream and escaping a string for printing. Conversion records every variable
 * name as unknown type, picks the wrapper by the kind of the root, and ends with the wrapper's
 * Optimize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ExprParser;

namespace ExprParser_implementation______
{
  public static class ExprParser_implementation______
  {
    public static IOptExpr LoadFunc(BinaryReader br, byte n, double[] nv, string[] sv, object[] ov)
    {
      // n is the kind byte read after the function group; an unknown kind throws with group 5.
      switch (n)
      {
        case 1: return new OptFunc_DeflyNum(new[] { OptExprBase.Load(br, nv, sv, ov) }, null);
        case 2: return new OptFunc_Str(new[] { OptExprBase.Load(br, nv, sv, ov) });
        default: throw new InvalidExprTException(5, n);
      }
    }
    
    public static string EscapeStrSyms(string s)
    {
      StringBuilder sb = new StringBuilder();
      // Each character is handled on its own; e.g. a"b becomes a\"b, and a tab becomes a backslash
      // followed by t.
      foreach (char c in s)
        switch (c)
        {
          case '\\': sb.Append(@"\\"); break;
          case '"': sb.Append(@"\"""); break;
          case '\n': sb.Append(@"\n"); break;
          case '\r': sb.Append(@"\r"); break;
          case '\t': sb.Append(@"\t"); break;
          default: sb.Append(c); break;
        }
      return sb.ToString();
    }
  }
  
  public class OptConverter
  {
    HashSet<string> names;
    
    public OptExprWrapper GetOptExprWrapper(Expr e, Func<OptExprBase, OptExprBase> conv)
    {
      names = new HashSet<string>();
      // Convert fills names as it meets variables.
      OptExprBase main = Convert(e);
      if (conv != null)
        main = conv(main);
      OptExprWrapper res;
      if (main is OptNExprBase)
        res = new OptNExprWrapper((OptNExprBase)main);
      else if (main is OptSExprBase)
        res = new OptSExprWrapper((OptSExprBase)main);
      else
        res = new OptOExprWrapper(main as OptOExprBase);
      // Every variable starts as unknown type: the number and string arrays are empty and o_vars
      // has one slot per collected name.
      res.n_vars_names = new string[0];
      res.s_vars_names = new string[0];
      res.o_vars_names = names.ToArray();
      res.n_vars = new double[0];
      res.s_vars = new string[0];
      res.o_vars = new object[res.o_vars_names.Length];
      return res.Optimize(new HashSet<string>(), new HashSet<string>());
    }
    
    OptExprBase Convert(Expr e)
    {
      switch (e)
      {
        case NLiteralExpr n: return new OptNLiteralExpr(n.val);
        case SLiteralExpr s: return new OptSLiteralExpr(s.val);
        case PlusExpr p: return new OptOPlusExpr(p.Positive.ConvertAll(Convert), p.Negative.ConvertAll(Convert));
        // Sums and products start as unknown-type nodes, since their operands may be numbers or
        // strings.
        case MltExpr m: return new OptOMltExpr(m.Positive.ConvertAll(Convert), m.Negative.ConvertAll(Convert));
        // Each power operand is made numeric through AsDefinitelyNumExpr.
        case PowExpr w: return new OptNPowExpr(w.Positive.ConvertAll(a => OptExprBase.AsDefinitelyNumExpr(Convert(a))));
        case VarExpr v:
          names.Add(v.name);
          return new OptOVarExpr(v.name);
        // Any other node kind throws with its class name.
        default: throw new ArgumentException(e.GetType().Name);
      }
    }
  }
}
