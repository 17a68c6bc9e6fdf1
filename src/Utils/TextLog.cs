/*
 * Writes each debug text, followed by a newline, to the file named by LOG_TEXT_FILE_NAME in the
 * user's Personal folder, but only while TEXT_DEBUG_LOG is true; otherwise log does nothing.
 */
using System;

namespace SolraZo.Utils
{
    class TextLog
    {
        public static bool TEXT_DEBUG_LOG = false;
        public static String LOG_TEXT_FILE_NAME = "cymevel_log.txt";
        public static String LOG_PATH = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public static void log(String text)
        {
            if (TEXT_DEBUG_LOG)
            {
                FileUtil.writeToFile(LOG_PATH + "\\" + LOG_TEXT_FILE_NAME, text + "\n");
            }
        }
    }
}
