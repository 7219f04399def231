/*
 * Statements wrap an OptExprWrapper, and each ExprStm operation forwards to that expression.
 * ReplaceVar, Optimize and FinalOptimize return a new ExprStm with the same vname and do not
 * reassign the fields of the receiver. StmBlock keeps its statements in list order and links to
 * the next block, and that chain may loop back on itself.
 */
using System.Collections.Generic;
using ExprParser;

namespace StmParser
{
  public abstract class StmBase
  {
    public abstract StmBase ReplaceVar(string vn, OptExprWrapper oe);
    
    public abstract StmBase Optimize(HashSet<string> nvn, HashSet<string> svn);
    
    public abstract StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn);
    
    public abstract int VarUseCount(string vn);
  }
  
  /// the assignment vname = e
  public class ExprStm : StmBase
  {
    /// <summary>
    /// This is never passed to the expression, so ReplaceVar never renames the target of the
    /// assignment.
    /// </summary>
    public string vname;
    
    public OptExprWrapper e;
    
    public ExprStm(string vname, OptExprWrapper e)
    {
      this.vname = vname;
      this.e = e;
    }
    
    public override StmBase ReplaceVar(string vn, OptExprWrapper oe)
    {
      return new ExprStm(vname, e.ReplaceVar(vn, oe));
    }
    
    public override StmBase Optimize(HashSet<string> nvn, HashSet<string> svn)
    {
      return new ExprStm(vname, e.Optimize(nvn, svn));
    }
    
    public override StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
    {
      return new ExprStm(vname, e.FinalOptimize(nvn, svn, ovn));
    }
    
    /// <summary>
    /// Counts only uses inside e, so a statement assigning to vn alone yields whatever e reports.
    /// </summary>
    public override int VarUseCount(string vn)
    {
      return e.VarUseCount(vn);
    }
  }
  
  public class StmBlock
  {
    public List<StmBase> stms = new List<StmBase>();
    
    /// the block that runs after this one
    public StmBlock next;
  }
  
  public class StmBlockRef
  {
  }
}
