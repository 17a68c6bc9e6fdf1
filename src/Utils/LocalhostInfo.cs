/*
 * Chooses a server variant from marker files: each method returns true when its own file exists
 * either in the current working directory or in the fixed installation folder. Only the existence
 * of the file counts, not its content. The checks do not exclude each other, so callers decide the
 * order in which they are tried.
 */
using System.IO;

namespace SolraZo.Utils
{
    public class LocalHostInfo
    {
        public static bool useLocalhostServer()
        {
            return File.Exists("cymevel.localhost") || File.Exists(@"C:\Program Files (x86)\SPCS\SPCS Administration\cymevel.localhost");
        }

        public static bool useTestServer()
        {
            return File.Exists("cymevel.test") || File.Exists(@"C:\Program Files (x86)\SPCS\SPCS Administration\cymevel.test");
        }

        public static bool useTest2Server()
        {
            return File.Exists("cymevel.test2") || File.Exists(@"C:\Program Files (x86)\SPCS\SPCS Administration\cymevel.test2");
        }
        
        public static bool useTest3Server()
        {
            return File.Exists("cymevel.test3") || File.Exists(@"C:\Program Files (x86)\SPCS\SPCS Administration\cymevel.test3");
        }

        public static bool useTest4Server()
        {
            return File.Exists("cymevel.test4") || File.Exists(@"C:\Program Files (x86)\SPCS\SPCS Administration\cymevel.test4");
        }

        public static bool useTest5Server()
        {
            return File.Exists("cymevel.test5") || File.Exists(@"C:\Program Files (x86)\SPCS\SPCS Administration\cymevel.test5");
        }
    }
}
