/*
 * AssemblyDirectory returns the folder of the running assembly's file, taken from its CodeBase URI
 * with percent escapes such as %20 decoded.
 */
using System;
using System.IO;
using System.Reflection;

namespace Talverio.Api.Utils
{
    public class Utils
    {
        public static string AssemblyDirectory
        {
            get
            {
                var codeBase = Assembly.GetExecutingAssembly().CodeBase;
                var uri = new UriBuilder(codeBase);
                var path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }
    }
}
