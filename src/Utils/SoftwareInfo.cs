/*
 * Resolves paths against the program's base directory and reports the executing assembly's version
 * and the last write time of its file.
 */
using System;
using System.IO;
using System.Reflection;

namespace BelbeTra.VendingMachines.Tagging.UI.Utils
{
    public static class SoftwareInfo
    {
        public static string GetAbsoluteUriFor(string relativePath)
        {
            // A relative path is appended to the base folder: "Videos/Intro.wmv" becomes a file
            // URI under that folder. An absolute relativePath replaces the base entirely.
            return new Uri(new Uri(AppDomain.CurrentDomain.BaseDirectory), relativePath).AbsoluteUri;
        }

        public static string GetAbsolutePathFor(string relativePath)
        {
            // Path.Combine returns relativePath unchanged when it is rooted.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);
        }

        public static string GetSoftwareVersionString()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// The build's date: when the program file was written.
        /// </summary>
        public static DateTime GetVersionDate()
        {
            return File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
        }
    }
}
