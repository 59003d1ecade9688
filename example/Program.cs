using System;
using ReUnlocker.UI;

namespace Example
{
    /// <summary>
    /// Reads autorun entries from standard input, one a line as
    /// "name|command|registry key|value name" (the later fields may be left out), and prints
    /// "name: reason" for each, or "name: OK" where the entry is not suspicious.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string? line;
            while ((line = Console.ReadLine()) != null)
            {
                var fields = line.Split('|');
                var entry = new AutorunInfo
                {
                    Name = fields[0],
                    Path = fields.Length > 1 ? fields[1] : null,
                    RegPath = fields.Length > 2 ? fields[2] : null,
                    RegKeyName = fields.Length > 3 ? fields[3] : null
                };
                Console.WriteLine($"{entry.Name}: {(entry.IsSuspicious ? entry.SuspiciousReason : "OK")}");
            }
        }
    }
}
