/*
 * Small console and array helpers; IndexOf is the extension the variable nodes use for name
 * lookup, and it gives -1 when the value is absent.
 */
using System;

namespace PABCSystem
{
  public static class PABCSystem
  {
    public static T[] ArrFill<T>(int n, T v)
    {
      T[] Result = new T[n];
      Array.Fill(Result, v);
      return Result;
    }
    
    public static void Writeln(object o)
    {
      Console.WriteLine(o);
    }
    
    public static string Readln()
    {
      return Console.ReadLine();
    }
    
    public static int IndexOf<T>(this T[] a, T v)
    {
      return Array.IndexOf(a, v);
    }
  }
}
