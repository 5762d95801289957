/*
 * Static helpers for the add-in: reading embedded resources as text, making folders under the
 * system temp path, filling the link templates for uploaded attachments, and setting up log4net
 * with the Windows event log as a fallback. The template helpers return an empty string when an
 * input is missing, so callers can append their result without checking.
 */
using System;
using System.IO;
using System.Reflection;

using log4net.Config;
using Talverio.Extensions.Outlook.Properties;

namespace Talverio.Extensions.Outlook.Util
{
    class Utils
    {
		public static string LoggerConfigFileName = "log4net-config.xml";
		
		public static readonly string Log = "Application";
		public static readonly string LogSource = "Talverio Outlook Addin";
		
		/// <summary>
		/// Looks the name up among this assembly's embedded resources; a missing or unreadable
		/// resource gives an empty string rather than null.
		/// </summary>
		public static string ReadString(string fileName)
		{
			Stream file = null;
			StreamReader reader = null;
			
			try
			{
				file = Assembly.GetExecutingAssembly().GetManifestResourceStream(fileName);
				if (file != null && file.CanRead)
				{
					reader = new StreamReader(file);
					return reader.ReadToEnd();
				}
				
				return string.Empty;
			}
			finally
			{
				if (file != null)
					file.Close();
				if (reader != null)
					reader.Close();
			}
		}

        #region Temporary Helpers

        /// <summary>
        /// Reuses the folder if it already exists, keeping its files; a nested name such as
        /// OutlookTalverio\2 is created along with any missing parents.
        /// </summary>
        public static string CreateTemporaryFolder(string folderName)
        {
            string path = Path.Combine(Path.GetTempPath(), folderName);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }


        /// <summary>
        /// Fills {0} with the URL and {1} with the name; if either is null or empty, the result is
        /// empty and nothing is listed.
        /// </summary>
        public static string CreateAttachListItem(string displayName, string dropUrl, bool plain)
        {
            if (!string.IsNullOrEmpty(dropUrl) && !string.IsNullOrEmpty(displayName))
            {
          	    var schema = !plain ? Resources.schema_html_attachListItem : Resources.schema_plain_attachListItem;

                return string.Format(schema, dropUrl, displayName);
            }

            return string.Empty;
        }

        /// <summary>
        /// Wraps the items in the list template under the label; an empty items string yields an
        /// empty result.
        /// </summary>
        public static string CreateAttachList(string attachmentsLabel, string items, bool plain)
        {
            if (!string.IsNullOrEmpty(attachmentsLabel) && !string.IsNullOrEmpty(items))
            {
                var schema = !plain ? Resources.schema_html_attachList : Resources.schema_plain_attachList;
                return string.Format(schema, attachmentsLabel, items);
            }

            return string.Empty;
        }

        #endregion



        #region Logger

        /// <summary>
        /// Reads the log4net settings from the XML file in
        /// Talverio.Api.Utils.Utils.AssemblyDirectory. On failure it writes the error to the event
        /// log under LogSource, the source SetupWindowsEvents registers.
        /// </summary>
        public static void SetupLogger()
        {
            try
            {
                XmlConfigurator.Configure(new FileInfo(Path.Combine(Talverio.Api.Utils.Utils.AssemblyDirectory, LoggerConfigFileName)));
            }
            catch (Exception e)
            {
                string message = string.Format("Error configuring logger: {0}", e != null ? e.Message : "null");
                System.Diagnostics.EventLog.WriteEntry(LogSource, message, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Registers LogSource in the Application log only when it is missing; later calls find it
        /// and do nothing.
        /// </summary>
        public static void SetupWindowsEvents()
        {
            if (!System.Diagnostics.EventLog.SourceExists(LogSource))
            { 
                System.Diagnostics.EventLog.CreateEventSource(LogSource, Log);
            }
        }

        #endregion
    }
}
