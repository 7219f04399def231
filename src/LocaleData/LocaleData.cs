using System;
using System.Collections.Generic;
using System.IO;

namespace LocaleData
{
  public static class LocaleData
  {
    /// the key=value entries of the locales loaded so far
    public static Dictionary<string, string> Table = new Dictionary<string, string>();
    
    /// #Name is the file Locale/Name.txt that ships beside the library
    public static void LoadLocale(string name)
    {
      string path = Path.Combine(AppContext.BaseDirectory, "Locale", name.TrimStart('#') + ".txt");
      foreach (string line in File.ReadAllLines(path))
      {
        int i = line.IndexOf('=');
        if (i != -1)
          Table[line.Substring(0, i)] = line.Substring(i + 1);
      }
    }
  }
}
