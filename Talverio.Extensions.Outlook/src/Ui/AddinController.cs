/*
 * Turns the attachments of outgoing Outlook mail into links. When a mail is sent, the send handler
 * may ask the user first, makes sure the Talverio process is running, and hands the eligible
 * attachments to it over a named pipe. DoRequest saves each attachment to a temp folder, sends one
 * DropFilesRequest, and blocks on a modal progress window. The pipe's DataReceived handler closes
 * that window once every expected response, or an error for this request, arrives. The collected
 * per-file results then decide which attachments are deleted and which link list is appended to
 * the HTML or plain body, and failed files are logged and shown in one message box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using log4net;
using NetOffice.OutlookApi;

using Talverio.Api.Utils;

using Talverio.Extensions.Outlook.Gui;
using Talverio.Extensions.Outlook.I18n;
using Talverio.Extensions.Outlook.Util;
using Talverio.Extensions.Outlook.Properties;


using Talverio.Internal.Protocol;
using Talverio.IO;
using NetOffice.OutlookApi.Enums;

using Utils = Talverio.Extensions.Outlook.Util.Utils;

namespace Talverio.Extensions.Outlook.Ui
{
    /// <summary>
    /// Hooks the application's send event for as long as it lives; Dispose must be called to unhook
    /// it.
    /// </summary>
    class AddinController : IDisposable
    {
        /// <summary>
        /// Name passed to NamedPipeClient when connecting to the Talverio process.
        /// </summary>
        public static readonly string PipeId = "TalverioES_NamedPipe";
        /// <summary>
        /// Subfolder of the system temp path where attachments are saved before upload; duplicate
        /// names go into numbered folders below it.
        /// </summary>
        public static readonly string TempFolderName = "OutlookTalverio";
        public static readonly string TalverioLogoFileName = "TalverioLogo32.png";
        public static readonly string TalverioLogoCID = "TalverioLogo32.png@323123823";

        private static ILog Logger = LogManager.GetLogger(typeof(AddinController).Name);

        /// <summary>
        /// Number of one-second polls LaunchTalverio makes after starting the process, so it waits
        /// about ten seconds at most.
        /// </summary>
        private static int MaxAttempts = 10;

        #region Class vars

		
		/// <summary>
		/// Result for one uploaded file: Data holds the drop URL when the upload succeeded and the
		/// error text when Failed is true.
		/// </summary>
		private class FileEntry
		{
			public FileEntry(string data, bool failed){
				Data = data;
				Failed = failed;
			}
			
			public string Data { get; private set; }
			public bool Failed { get; private set; }
		}

        #endregion

        #region Properties

        private NetOffice.OutlookApi.Application App { get; set; }
        /// <summary>
        /// Set by the first ShowWelcome that passes the setting check, so the dialog appears at
        /// most once per controller.
        /// </summary>
        public bool WasWelcomeShown { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Subscribes OnSendItem at once, so every send from this application goes through the
        /// handler until Dispose.
        /// </summary>
        public AddinController(NetOffice.OutlookApi.Application appInstance)
        {
            this.App = appInstance;
            this.WasWelcomeShown = false;

            // Add event handlers
            this.App.ItemSendEvent += OnSendItem;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Unhooks the send handler and drops the application; App is then null, so a second call
        /// does nothing.
        /// </summary>
        public void Dispose()
        {
            // Remove event handlers
            if (this.App != null)
            {
                this.App.ItemSendEvent -= OnSendItem;
            }

            this.App = null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only the Settings command acts, by activating the settings window; Talverio and any
        /// other value do nothing.
        /// </summary>
        public void HandleRibbonAction(RibbonCommand cmd)
        {
            switch (cmd)
            {
                case RibbonCommand.Settings:
                    SettingsWindow.Instance.Activate();
                    break;
            }
        }
        /// <summary>
        /// Returns the embedded image for a ribbon button, or null for a command with no icon.
        /// </summary>
        public System.Drawing.Image GetRibbonButtonIcon(RibbonCommand cmd)
        {
            switch (cmd)
            {
                case RibbonCommand.Settings:
                    return Talverio.Extensions.Outlook.Properties.Resources.settings;
                case RibbonCommand.Talverio:
                    return Talverio.Extensions.Outlook.Properties.Resources._64;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Shows the welcome dialog modally, only when the setting allows it and this instance has
        /// not shown it; the flag is set before the dialog opens.
        /// </summary>
        public void ShowWelcome()
        {
            if (Settings.Default.ShowWelcome && !WasWelcomeShown)
            {
                this.WasWelcomeShown = true;

                WelcomeWindow wnd = new WelcomeWindow();
                wnd.ShowDialog();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs as Outlook sends an item; cancel is never set, so the send goes ahead with or
        /// without the upload. Only mail with at least one attachment is handled, and the user's No
        /// leaves the attachments untouched.
        /// </summary>
        private void OnSendItem(NetOffice.COMObject item, ref bool cancel)
        {
            if (item is MailItem)
            {
                MailItem email = item as MailItem;
                if (email.Attachments.Count > 0)
                {
                    // Ask the user if he wants to upload the files :)
                    if (!Settings.Default.UploadAutomatically)
                    {
                        MessageBoxResult ret = MessageBox.Show(Talverio.Extensions.Outlook.I18n.Strings.MessageWindow_Msg_UploadFiles,
                                                               Talverio.Extensions.Outlook.I18n.Strings.AppName,
                                                               MessageBoxButton.YesNo);

                        if (ret == MessageBoxResult.No)
                        {
                            return;
                        }
                    }

                    UploadAttachments(email);
                }
            }
        }

        /// <summary>
        /// Rewrites the mail before it leaves: uploaded attachments are deleted and replaced by a
        /// link list appended to the body. If Talverio can't be started, or DoRequest returns null
        /// or an empty result, the mail is left as it was.
        /// </summary>
        private void UploadAttachments(MailItem email)
        {
            if (!LaunchTalverio())
            {
                MessageBox.Show(Strings.MessageWindow_Msg_NoTalverio,
                                Strings.AppName,
                                MessageBoxButton.OK);
                return;
            }

            bool showWarning = false;
            var zipMultiple = Settings.Default.ZipMultiple;
            // Chooses the plain or HTML templates for both the items and the list, and which body
            // the list is appended to.
            var isPlain = (email.BodyFormat == OlBodyFormat.olFormatPlain);

            // Only attachments that pass GetValidAttachments are uploaded; the ones the HTML body
            // refers to stay in the mail.
            var attachList = GetValidAttachments(email);
            Dictionary<string, FileEntry> dictUploaded = DoRequest(attachList);

            if (dictUploaded != null && dictUploaded.Count > 0)
            {
                var results = new StringBuilder();

                if (!zipMultiple)
                {
                    foreach (Attachment attachment in attachList)
                    {
                        // Attachments are matched to responses by FileName. One with no matching
                        // key, such as a second one with a name already linked, keeps its
                        // attachment and raises no warning.
                        if (dictUploaded.ContainsKey(attachment.FileName))
                        {
                            var file = dictUploaded[attachment.FileName];
                            // An empty URL is treated as a failure here, even though its FileEntry
                            // says it succeeded.
                            if (!file.Failed &&  !string.IsNullOrEmpty(file.Data))
                            {
                                results.Append(Utils.CreateAttachListItem(attachment.DisplayName, file.Data, isPlain));
                                attachment.Delete();
                                // Removing successes leaves only failed entries behind, which
                                // ShowErrorFiles then lists.
                                dictUploaded.Remove(attachment.FileName);
                            }
                            else
                            {
                                showWarning = true;
                                Logger.Error(string.Format("File:[{0}] was not uploaded. Cause[{1}]", attachment.DisplayName, file.Data));
                            }
                        }
                    }
                }
                else
                {
                    // zip multiple option - 1 request to upload all.
                    var enumerator = dictUploaded.Keys.GetEnumerator();
                    // With compression a single response is expected, so the first key stands for
                    // every attachment; Count > 0 was checked above, so MoveNext succeeds. That
                    // response's name, not an attachment name, is shown in the link.
                    enumerator.MoveNext();
                    var fileName = enumerator.Current;
                    var file = dictUploaded[fileName];
                    // On success every attachment that went into the bundle is deleted; on failure
                    // all of them stay and the warning is raised.
                    if (!file.Failed)
                    {
                        // remove all attachments added
                        foreach (Attachment attachment in attachList)
                        {
                            attachment.Delete();
                        }
                        results.Append(Utils.CreateAttachListItem(fileName, file.Data, isPlain));
                    }
                    else 
                    {
                        showWarning = true;
                    }
                }

                // results stays empty when no file succeeded, so the body changes only if at least
                // one link was built.
                if (results.Length > 0)
                {
                    if (!isPlain)
                    {
                        email.HTMLBody += Utils.CreateAttachList(Strings.Email_Label_Files_Attached, results.ToString(), false);
                    }
                    else
                    {
                        email.Body += Utils.CreateAttachList(Strings.Email_Label_Files_Attached, results.ToString(), true);
                    }
                }

                if (showWarning)
                {
                    ShowErrorFiles(dictUploaded);
                }
            }
        }

        /// <summary>
        /// Saves the attachments to temp files, sends them to Talverio in one DropFilesRequest, and
        /// blocks until the progress window closes. It returns null for no attachments, otherwise
        /// the results keyed by the File each finished response names. Any exception is logged, and
        /// whatever results were collected so far are returned, possibly none.
        /// </summary>
        private Dictionary<string, FileEntry> DoRequest(List<Attachment> attachList)
        {
            if (attachList == null || attachList.Count == 0)
            {
                return null;
            }

		    Dictionary<string, FileEntry> uploadedFiles =
		        new Dictionary<string, FileEntry>();

            try
            {
                string folderTemp = Utils.CreateTemporaryFolder(TempFolderName);

                // Build request for Talverio
                var request = new DropFilesRequest();
                request.Compress = Settings.Default.ZipMultiple;
                foreach (Attachment attachment in attachList)
                {
                    // All attachments go to one shared temp folder. A second one with the same
                    // FileName goes into a bundle from a folder of its own; sent alone it stays in the
                    // mail, because its link could not be told from the first one's.
                    string filePath = Path.Combine(folderTemp, attachment.FileName);
                    if (request.Files.Contains(filePath))
                    {
                        if (!request.Compress)
                            continue;
                        // Example: with compression, a duplicate met when two files are already
                        // listed is saved under OutlookTalverio\2 in the temp path.
                        filePath = Path.Combine(Utils.CreateTemporaryFolder(Path.Combine(TempFolderName, request.Files.Count.ToString())), attachment.FileName);
                    }
                    attachment.SaveAsFile(filePath);
                    request.Files.Add(filePath);
                }

                int receivedResponses = 0;
                // With compression Talverio answers once for the whole bundle; otherwise it
                // answers once per saved file, and this count decides when the window closes.
                int numFilesToUpload = request.Compress ? 1 : request.Files.Count;

                // Progress Window
                ProgressWindow wnd = new ProgressWindow();
                wnd.UpdateAttachmentName(Strings.ProgressWindow_Label_StartingUpload);

                // Preparing the message to the Talverio Core
                using (NamedPipeClient client = new NamedPipeClient(PipeId))
                {
                    // Runs for each message from the pipe and closes the window through its
                    // Dispatcher; ShowDialog below returns only after such a close.
                    client.DataReceived += (sender, args) =>
                    {
                        // Read the response from the server
                        MessageType msgType = MessageType.DropFilesRequest;
                        Message msg = ProtocolUtils.Convert(args.Data, out msgType);

                        switch (msgType)
                        {
                            case MessageType.ErrorResponse:
                                ErrorResponse error = msg as ErrorResponse;
                                // Only an error carrying this request's Id ends the wait; any
                                // other error is still reported and logged, but the window stays
                                // open.
                                if (request.Id == error.Id)
                                {
                                    // Close the progress window
                                    if (wnd != null)
                                    {
                                        wnd.Dispatcher.Invoke(new Action(delegate()
                                        {
                                            wnd.Close();
                                        }));
                                    }
                                }

                                // Just these two codes show a message box; every error is logged.
                                switch (error.Code)
                                {
                                    case ErrorResponse.ErrorCode.PluginTypeNotSupported:
                                    case ErrorResponse.ErrorCode.FileDoesNotExist:
                                        MessageBox.Show(string.Format("Operation error: {0}", error.Error), 
                                                    Strings.AppName, MessageBoxButton.OK);
                                        break;
                                }

                                Logger.Error(string.Format("Operation error: {0} - Code: {1}", error.Error, error.Code));
                                break;

                            case MessageType.DropFilesResponse:
                                DropFilesResponse uploadResponse = msg as DropFilesResponse;
                                // Only finished responses count towards closing the window; a
                                // repeated File is counted again, but its first result is kept.
                                if (uploadResponse.Finished)
                                {
                                    receivedResponses++; 
                                    Logger.Debug(string.Format("Response completed for:[{0}] ", uploadResponse.File));
                                    // add the response            
                                    if (uploadResponse.File != null && !uploadedFiles.ContainsKey(uploadResponse.File))
                                    {
                                        // Failed is the inverse of Success, and Data takes the URL
                                        // or the error text to match.
                                        uploadedFiles.Add(uploadResponse.File, new FileEntry(uploadResponse.Success ? uploadResponse.DropUrl : uploadResponse.Error, !uploadResponse.Success));
                                    }

                                    if (receivedResponses >= numFilesToUpload)
                                    {
                                        Logger.Debug("Request done with success.");

                                        // Close the progress window
                                        if (wnd != null)
                                        {
                                            wnd.Dispatcher.Invoke(new Action(delegate()
                                            {
                                                wnd.Close();
                                            }));
                                        }
                                    }
                                }

                                wnd.UpdateAttachmentName(uploadResponse.File);
                                // Each file is worth 100 points of the total: with 4 files, 1
                                // finished and the current one at 50, this shows (100 + 50) / 4 =
                                // 37.
                                wnd.UpdateProgress((int)((receivedResponses * 100 + uploadResponse.Progress) / numFilesToUpload));
                                break;
                        }
                    };

                    // Connect and send the request
                    client.Connect();
                    string message = ProtocolUtils.CreateMessage(MessageType.DropFilesRequest, request);
                    // The request goes out only after the handler is attached, so no reply arrives
                    // unhandled before ShowDialog.
                    client.Send(message);

                    // Display an update status window
                    wnd.ShowDialog();

                    // It's finished, we no longer need the client... bye
                    client.Disconnect();
                }
            }
            catch (Exception e)
            {
                Logger.Error("An error occured during the request to core.", e);
            }

            return uploadedFiles;
        }

        /// <summary>
        /// Returns true at once if Talverio is already running; otherwise it starts it and polls
        /// once a second, blocking the caller, until it runs or MaxAttempts polls pass. Example:
        /// with MaxAttempts at 10, a process still not up after ten polls, about ten seconds, gives
        /// false.
        /// </summary>
        private bool LaunchTalverio()
        {
            if (!ProcessUtils.IsTalverioRunning())
            {
                ProcessUtils.LaunchTalverio();

                int attempts = 0;
                // Let's wait a little for startup
                const int sleepTime = 1000;

                do
                {
                    Thread.Sleep(sleepTime);
                    attempts++;
                }
                while (!ProcessUtils.IsTalverioRunning() && attempts < AddinController.MaxAttempts);

                if (ProcessUtils.IsTalverioRunning())
                {
                    Logger.Info("Talverio application launched with success.");
                }
                else
                {
                    Logger.Error(Strings.MessageWindow_Msg_NoTalverio);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Lists only entries whose Failed is true, with their error text, in one message box; the
        /// heading is shown even if none qualify.
        /// </summary>
        private void ShowErrorFiles(Dictionary<string, FileEntry> files)
        {
            var results = new StringBuilder();
			results.AppendLine("The following files were not uploaded:");
            foreach (string key in files.Keys)
            {
                if(files[key].Failed)
				    results.AppendLine(string.Format(" - File:[{0}] Cause:[{1}] ", key, files[key].Data));
            }
            MessageBox.Show(results.ToString());
        }

        /// <summary>
        /// Leaves out embedded Outlook items and any attachment whose DisplayName appears after
        /// cid: in the HTML body, as the body refers to it. The list is never null, only possibly
        /// empty.
        /// </summary>
        private List<Attachment> GetValidAttachments(MailItem email)
        {
            var attachList = new List<Attachment>();
            foreach (Attachment attachment in email.Attachments)
            {
                if (attachment.Type != OlAttachmentType.olEmbeddeditem
                    && !email.HTMLBody.Contains("cid:" + attachment.DisplayName))
                {
                    attachList.Add(attachment);
                }
            }
            return attachList;
        }

        #endregion

        #region Enums

        /// <summary>
        /// Buttons the ribbon asks about through GetRibbonButtonIcon and HandleRibbonAction.
        /// </summary>
        public enum RibbonCommand
        {
            Settings,
            Talverio
        }

        #endregion
    }
}
