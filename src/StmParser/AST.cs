/*
 * Statement-level declarations: a source of block references, comparison kinds and variable access
 * modes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using PABCSystem;

namespace StmParser
{
  public interface IFileRefStm
  {
    IEnumerable<StmBlockRef> GetRefs();
  }
  
  /// <summary>
  /// Members start at 1, so default(comprT) is 0 and matches no named member.
  /// </summary>
  public enum comprT
  {
    equ = 1,
    less = 2,
    more = 3
  }
  
  public enum VarAccessT
  {
    none = 0,
    read_only = 1,
    init_only = 2
  }
}
