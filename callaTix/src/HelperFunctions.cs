using System;
using System.Linq;

namespace callaTix
{
    public static class HelperFunctions
    {
        /// <summary>
        /// When set, deleting the local copy of a document whose status allows echoing keeps the
        /// file and only flags it as echoed.
        /// </summary>
        public static bool echo;

        /// <summary>
        /// Files of these types are neither opened nor uploaded nor downloaded.
        /// </summary>
        private static readonly string[] PROHIBITED_EXTENSIONS =
            { ".exe", ".com", ".bat", ".cmd", ".msi", ".scr", ".pif", ".vbs", ".js", ".jse", ".wsf", ".ps1", ".hta", ".lnk", ".dll", ".jar" };

        public static string UserName { get; private set; }

        public static bool EndsInProhibitedExtension(string path)
        {
            return PROHIBITED_EXTENSIONS.Any(extension => path.EndsWith(extension, StringComparison.OrdinalIgnoreCase));
        }

        public static void StoreUserName(string userName)
        {
            UserName = userName;
        }
    }
}
