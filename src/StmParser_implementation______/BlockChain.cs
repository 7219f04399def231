using System;
using System.Collections.Generic;
using System.Linq;
using ExprParser;
using StmParser;

namespace StmParser_implementation______
{
  public class BlockChainContext
  {
    public StmBlock curr;
    
    public BlockChainContext(StmBlock curr)
    {
      this.curr = curr;
    }
  }
  
  /// <summary>
  /// FinalOptimize also passes ovn, which is null when final optimization is off.
  /// </summary>
  public class ChainBuildState
  {
    public BlockChainContext context;
    
    public Dictionary<StmBlock, OptBlockBackupData> prev_bls;
    
    public HashSet<string> nvn, svn, ovn;
    
    public Func<StmBase, StmBase> opt_proc;
    
    public StmBase Optimize(StmBase s)
    {
      return s.Optimize(nvn, svn);
    }
    
    public StmBase FinalOptimize(StmBase s)
    {
      return s.FinalOptimize(nvn, svn, ovn);
    }
    
    public ExprStm ToExprStm(KeyValuePair<string, OptExprWrapper> kv)
    {
      return new ExprStm(kv.Key, kv.Value);
    }
  }
  
  public class ExprStmOptContainer
  {
    public ExprStm e;
    
    public ExprStmOptContainer(ExprStm e)
    {
      this.e = e;
    }
    
    /// the inits whose variable some statement of chain reads, each through opt_proc
    public static IEnumerable<StmBase> GetFinalVarChain(List<StmBase> chain, IEnumerable<ExprStm> inits, Func<StmBase, StmBase> opt_proc)
    {
      return inits.Where(i => chain.Any(s => s.VarUseCount(i.vname) != 0)).Select(opt_proc);
    }
  }
  
  /// the state at a block's entry
  public class OptBlockBackupData
  {
    public int res_count, at_count;
    
    public HashSet<string> nvn, svn, ovn;
    
    public OptBlockBackupData(int res_count, int at_count, HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
    {
      this.res_count = res_count;
      this.at_count = at_count;
      this.nvn = new HashSet<string>(nvn);
      this.svn = new HashSet<string>(svn);
      this.ovn = ovn == null ? null : new HashSet<string>(ovn);
    }
  }
  
  public partial class StmParser_implementation______
  {
    /// Optimizes the blocks from curr along next into res, until the chain ends or comes back to a block it holds
    static GBCResT GetBlockChain(StmBlock first, StmBlock curr, ref int at_count, ref HashSet<string> nvn, ref HashSet<string> svn, ref HashSet<string> ovn, Dictionary<StmBlock, OptBlockBackupData> prev_bls, List<List<StmBase>> res, ref List<ExprStmOptContainer> final_inits, ref Dictionary<ExprStmOptContainer, StmBase> ref_subs, ref Dictionary<string, OptExprWrapper> ref_subs_init, Func<StmBase, StmBase> opt_proc, Func<StmBase, StmBase> nfinal_opt_proc)
    {
      for (; curr != null && !prev_bls.ContainsKey(curr); curr = curr.next)
      {
        // Taken before the block is walked, so a return here can roll back to this entry; the sets
        // are copied.
        prev_bls[curr] = new OptBlockBackupData(res.Count, at_count, nvn, svn, ovn);
        List<StmBase> list = new List<StmBase>();
        foreach (StmBase stm in curr.stms)
        {
          StmBase opt = opt_proc(stm);
          list.Add(opt);
          at_count++;
          if (!(opt is ExprStm es))
            continue;
          // later statements are optimized knowing the type of what was assigned
          nvn.Remove(es.vname);
          svn.Remove(es.vname);
          ovn?.Remove(es.vname);
          if (es.e.GetMain() is OptNExprBase)
            nvn.Add(es.vname);
          else if (es.e.GetMain() is OptSExprBase)
            svn.Add(es.vname);
          else
            ovn?.Add(es.vname);
        }
        res.Add(list);
      }
      if (curr == null)
      {
        // Only a chain that ends has assignments dropped or moved.
        FindRefSubs(res.SelectMany(l => l).ToList(), ref_subs);
        return GBCResT.GBCR_done;
      }
      // Back at the first block on the non-final pass: the whole chain is one loop.
      if (curr == first && opt_proc == nfinal_opt_proc)
      {
        first.next = first;
        return GBCResT.GBCR_all_loop;
      }
      // Roll back to the entry of the block returned to. For A, B, C with C leading to B, B's
      // entry holds res_count 1, so only A's list stays.
      OptBlockBackupData b = prev_bls[curr];
      res.RemoveRange(b.res_count, res.Count - b.res_count);
      at_count = b.at_count;
      nvn = new HashSet<string>(b.nvn);
      svn = new HashSet<string>(b.svn);
      ovn = b.ovn == null ? null : new HashSet<string>(b.ovn);
      if (curr != first)
      {
        first.next = curr;
        return GBCResT.GBCR_found_loop;
      }
      // in a loop nothing is unassigned: walk it again without the final optimization
      prev_bls.Clear();
      return GetBlockChain(first, first, ref at_count, ref nvn, ref svn, ref ovn, prev_bls, res, ref final_inits, ref ref_subs, ref ref_subs_init, nfinal_opt_proc, nfinal_opt_proc);
    }
    
    /// Each assignment that the later statements read at most once before it is assigned again, later assignments first:
    /// to the statement that reads it, or to null when nothing does.
    /// Its expression moves to where its reader's ends up, so no variable of it may be assigned in between,
    /// and a statement reads one such assignment at most, for the caller replaces each reader once.
    static void FindRefSubs(List<StmBase> all, Dictionary<ExprStmOptContainer, StmBase> ref_subs)
    {
      int[] land = new int[all.Count];
      HashSet<int> readers = new HashSet<int>();
      for (int i = all.Count - 1; i >= 0; i--)
      {
        // land is where a statement ends up once moved; filling it from the end makes a reader's
        // known first.
        land[i] = i;
        if (!(all[i] is ExprStm a))
          continue;
        int reads = 0, reader = -1;
        // Two reads rule it out; the scan ends at the next assignment of the variable, counting
        // that statement's own reads.
        for (int j = i + 1; j < all.Count && reads <= 1; j++)
        {
          int c = all[j].VarUseCount(a.vname);
          if (c != 0)
          {
            reads += c;
            reader = j;
          }
          if (all[j] is ExprStm b && b.vname == a.vname)
            break;
        }
        if (reads > 1 || reader != -1 && (all.Skip(i + 1).Take(land[reader] - i - 1).OfType<ExprStm>().Any(s => a.e.VarUseCount(s.vname) != 0) || !readers.Add(reader)))
          continue;
        ref_subs[new ExprStmOptContainer(a)] = reader == -1 ? null : all[reader];
        // For a = q; b = a+1; q = 5; c = b, b lands at c's index 3, so a would pass q = 5 and
        // stays.
        land[i] = reader == -1 ? -1 : land[reader];
      }
    }
  }
}
