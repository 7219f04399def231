using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PABCSystem_implementation______
{
  public static class PABCSystem_implementation______
  {
    public static IEnumerable<Tuple<T1, T2>> ZipTuple<T1, T2>(this IEnumerable<T1> a, IEnumerable<T2> b)
    {
      return a.Zip(b, Tuple.Create);
    }
    
    public static void aux<T>(List<T> l, T v)
    {
      l.Add(v);
    }
    
    public static void aux<T>(List<T> l, IEnumerable<T> v)
    {
      l.AddRange(v);
    }
    
    public static void aux<T>(ref HashSet<T> s, T v)
    {
      s.Add(v);
    }
    
    public static void aux(ref StringBuilder sb, string s)
    {
      sb.Append(s);
    }
    
    public static IEnumerable<T> auw<T>(IEnumerable<T> a, IEnumerable<T> b)
    {
      return a.Concat(b);
    }
    
    public static void Deconstruct<T>(T v, ref T r)
    {
      r = v;
    }
  }
}
