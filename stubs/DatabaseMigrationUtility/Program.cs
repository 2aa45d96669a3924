// Stand-in for the database migration utility, which is a program of its own and not part of
// this project: it only leaves a trace of its start beside itself.
using System;
using System.IO;

namespace DatabaseMigrationUtility
{
    internal static class Program
    {
        private static void Main()
        {
            string trace = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DatabaseMigrationUtility.started");
            File.AppendAllText(trace, DateTime.Now.ToString("o") + Environment.NewLine);
        }
    }
}
