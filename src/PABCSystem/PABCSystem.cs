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
    
    public static bool __TypeCheckAndAssignForIsMatch<T>(object o, ref T r)
    {
      if (!(o is T t))
        return false;
      r = t;
      return true;
    }
    
    public static void Writeln(object o)
    {
      Console.WriteLine(o);
    }
    
    public static string Readln()
    {
      return Console.ReadLine();
    }
    
    public static void aus(ref string s, string a)
    {
      s += a;
    }
    
    public static int IndexOf<T>(this T[] a, T v)
    {
      return Array.IndexOf(a, v);
    }
  }
}
