/*
 * Flattens a chain of statement blocks, starting at one block, into a single statement list. A
 * recursive GetBlockChain overload fills per-block statement lists plus pending initializations
 * and variable substitutions, and reports a GBCResT outcome. That outcome decides the
 * post-processing: substitutions are inlined, pending initializations are inserted or appended as
 * a final chain, and the block's next link is either cleared or queued in the waiting set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using LocaleData;
using ExprParser;
using ExprParser_implementation______;
using StmParser;
namespace StmParser_implementation______
{
  /// ordered by priority from lowest to highest
  public enum GBCResT
  {
    GBCR_done,
    GBCR_all_loop,
    GBCR_found_loop,
    GBCR_context_halt,
    GBCR_nonconst_context_jump
  }
  
  [MetadataAttribute]
  public partial class StmParser_implementation______
  {
    static StmParser_implementation______()
    {
    }
    
    /// <summary>
    /// These aliases let callers compare against result values without qualifying the enum.
    /// </summary>
    public const GBCResT GBCR_done = GBCResT.GBCR_done;
    
    public const GBCResT GBCR_all_loop = GBCResT.GBCR_all_loop;
    
    public const GBCResT GBCR_found_loop = GBCResT.GBCR_found_loop;
    
    public const GBCResT GBCR_context_halt = GBCResT.GBCR_context_halt;
    
    public const GBCResT GBCR_nonconst_context_jump = GBCResT.GBCR_nonconst_context_jump;
    
    /// <summary>
    /// Static and null until assigned, so every caller shares the same three arrays.
    /// </summary>
    public static object[] ScratchObjectsOne = null;
    
    public static object[] ScratchObjectsTwo = null;
    
    public static object[] ScratchObjectsThree = null;
    
    public static int CountStatements(List<StmParser.StmBase> a)
    {
      int Result = default(int);
      
      List<StmParser.StmBase> list = a;
      
      Result=list.Count;
      return Result;
    }
    
    /// <summary>
    /// Results GBCR_done and GBCR_context_halt inline each recorded substitution into its using
    /// statement. GBCR_found_loop and GBCR_nonconst_context_jump insert the pending initializations
    /// instead, and GBCR_all_loop appends them through GetFinalVarChain.
    /// </summary>
    public static List<StmParser.StmBase> GetBlockChain(StmParser.StmBlock curr, bool allow_final_opt, HashSet<StmParser.StmBlock> waiting)
    {
      List<StmParser.StmBase> Result = default(List<StmParser.StmBase>);
      BlockChainContext context = new BlockChainContext(curr);
      
      ChainBuildState state = new ChainBuildState();
      state.context = context;
      
      state.prev_bls = new Dictionary<StmParser.StmBlock, OptBlockBackupData>();
      
      List<List<StmParser.StmBase>> result = new List<List<StmParser.StmBase>>();
      int at_count = 0;
      
      List<ExprStmOptContainer> final_inits = new List<ExprStmOptContainer>();
      Dictionary<ExprStmOptContainer, StmParser.StmBase> ref_subs = new Dictionary<ExprStmOptContainer, StmParser.StmBase>();
      Dictionary<string, ExprParser.OptExprWrapper> ref_subs_init = new Dictionary<string, ExprParser.OptExprWrapper>();
      
      state.nvn = new HashSet<string>();
      
      state.svn = new HashSet<string>();
      
      // When final optimization is off, ovn stays null and no object-variable name set is passed
      // to the inner call.
      if (allow_final_opt) 
        state.ovn = new HashSet<string>();
      else state.ovn = null;
      // The non-final optimizer is passed alongside opt_proc, so the inner call always has access
      // to both.
      Func<StmParser.StmBase, StmParser.StmBase> nfinal_opt_proc = state.Optimize;
      
      if (allow_final_opt) 
        state.opt_proc = state.FinalOptimize;
      else state.opt_proc = nfinal_opt_proc;
      // The block is passed as both chain start and current block; result, final_inits, ref_subs
      // and ref_subs_init are filled by this call.
      GBCResT GetBlockChain_res = StmParser_implementation______.GetBlockChain(state.context.curr, state.context.curr, ref at_count, ref state.nvn, ref state.svn, ref state.ovn, state.prev_bls, result, ref final_inits, ref ref_subs, ref ref_subs_init, state.opt_proc, nfinal_opt_proc);
      
      // Capacity is the total statement count, e.g. chains of 3 and 2 statements give 5.
      Result=new List<StmParser.StmBase>(result.Sum(CountChainStatements));
      
      foreach (var item in result) 
        Result.AddRange(item);
      
      switch (GetBlockChain_res)
      {
        case GBCResT.GBCR_done:
        case GBCResT.GBCR_context_halt: 
          // The loop iterates a copy of the keys while it rewrites dictionary values below.
          ExprStmOptContainer[] ref_subs_array = ref_subs.Keys.ToArray();
          
          foreach (var ref_sub in ref_subs_array) 
          {
            // List.Remove drops only the first occurrence of the substitution's own statement.
            Result.Remove(ref_sub.e);
            
            StmParser.StmBase bef = ref_subs[ref_sub];
            
            // aft is the using statement with the variable name replaced by the expression; a null
            // user yields a null aft.
            StmParser.StmBase aft = bef != null ? bef.ReplaceVar(ref_sub.e.vname, ref_sub.e.e) : null;
            
            ExprStmOptContainer[] ref_subs_array2 = ref_subs.Keys.ToArray();
            
            // Entries whose user was the statement just removed are redirected to aft.
            foreach (var ref_sub2 in ref_subs_array2) 
            {
              if (ref_subs[ref_sub2] == ref_sub.e)
                ref_subs[ref_sub2] = aft;
            }
            if (bef == null) continue;
            // bef must still be in Result; LastIndexOf returns -1 otherwise and the indexer throws
            // ArgumentOutOfRangeException.
            Result[Result.LastIndexOf(bef)] = aft;
          }
          break;
        case GBCResT.GBCR_found_loop:
        case GBCResT.GBCR_nonconst_context_jump: 
          // For a non-constant jump the inits go before the last statement, e.g. at index 4 of 5,
          // so the jump stays last. Extracted final inits come before converted substitution
          // inits.
          Result.InsertRange(GetBlockChain_res != GBCResT.GBCR_nonconst_context_jump ? Result.Count :Result.Count - 1, final_inits.Select(ExtractExprStm).Concat(ref_subs_init.Select(state.ToExprStm)));
          break;
        case GBCResT.GBCR_all_loop: 
          // GetFinalVarChain receives a copy of Result, and its output is appended after the
          // existing statements.
          Result.AddRange(ExprStmOptContainer.GetFinalVarChain(Result.ToList(), final_inits.Select(ExtractExprStm).Concat(ref_subs_init.Select(state.ToExprStm)), state.opt_proc));
          break;
      }
      // GBCR_all_loop matches no case here, so curr.next is left as it is.
      switch (GetBlockChain_res)
      {
        case GBCResT.GBCR_done:
        case GBCResT.GBCR_context_halt:
        case GBCResT.GBCR_nonconst_context_jump:
          state.context.curr.next = null;
          break;
        case GBCResT.GBCR_found_loop:
          // HashSet.Add ignores a block that is already waiting.
          waiting.Add(state.context.curr.next);

          break;
      }
      return Result;
    }
    
    /// <summary>
    /// Selector for the Sum that sizes the flattened list.
    /// </summary>
    public static int CountChainStatements(List<StmParser.StmBase> a)
    {
      int Result = default(int);
      
      List<StmParser.StmBase> list = a;
      
      Result=list.Count;
      return Result;
    }
    
    /// <summary>
    /// Projects a container to its ExprStm so pending inits can be concatenated as statements.
    /// </summary>
    public static StmParser.ExprStm ExtractExprStm(ExprStmOptContainer a)
    {
      StmParser.ExprStm Result = default(StmParser.ExprStm);
      
      ExprStmOptContainer container = a;
      
      Result=container.e;
      return Result;
    }
    
    /// <summary>
    /// A failed locale load is printed and the method waits for a line of input; the exception is
    /// swallowed, so callers continue.
    /// </summary>
    public static void LoadParsingLocale()
    {
      try
        {
          LocaleData.LocaleData.LoadLocale("#Parsing");
        }
      catch(Exception e) 
        {
          PABCSystem.PABCSystem.Writeln(e);
          PABCSystem.PABCSystem.Readln();
        }
    }
  }
  
  /// <summary>
  /// Marker attribute with no members, applied to the parser class.
  /// </summary>
  public class MetadataAttribute : Attribute
  {
    public MetadataAttribute()
    {
    }
  }
}
