using System;
using System.IO;

namespace SolraZo.Utils
{
    class FileUtil
    {
        public static void writeToFile(String path, String text)
        {
            // Creates a missing file; existing text is kept and added to.
            File.AppendAllText(path, text);
        }
    }
}
