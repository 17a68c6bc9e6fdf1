using System;
using System.IO;

namespace SelriVia.Tests
{
    // The repository's folders, and copies of the seed company that a test may change.
    static class Seed
    {
        public static readonly string Root = findRoot();

        static string findRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up until the solution file appears. Past the filesystem root, GetDirectoryName
            // returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "SelriVia.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        public static string NewFolder()
        {
            // A new GUID each time keeps folders from colliding. Nothing here deletes them.
            string dir = Path.Combine(Path.GetTempPath(), "selrivia-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // A copy of stubs/visma/FTG1; returns the company folder.
        public static string Company()
        {
            string company = Path.Combine(NewFolder(), "FTG1");
            Directory.CreateDirectory(company);
            // Only company.xml is copied into the new company folder.
            File.Copy(Path.Combine(Root, "stubs", "visma", "FTG1", "company.xml"), Path.Combine(company, "company.xml"));
            return company;
        }
    }
}
