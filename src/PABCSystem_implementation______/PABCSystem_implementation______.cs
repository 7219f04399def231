/*
 * Extension that pairs two sequences element by element into Tuples; like Enumerable.Zip, it stops
 * at the shorter sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PABCSystem_implementation______
{
  public static class PABCSystem_implementation______
  {
    public static IEnumerable<Tuple<T1, T2>> ZipTuple<T1, T2>(this IEnumerable<T1> a, IEnumerable<T2> b)
    {
      return a.Zip(b, Tuple.Create);
    }
  }
}
