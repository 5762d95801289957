using System;
using System.Diagnostics;

namespace Talverio.App.Util
{
    public class IntegrationUtil
    {
        /// <summary>
        /// Opens the URL in the user's default browser.
        /// </summary>
        public static void OpenInBrowser(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to open {0}: {1}", url, e.Message);
            }
        }
    }
}
