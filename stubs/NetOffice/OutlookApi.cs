// Stand-in, not the real library: NetOffice's Outlook API is not served here, and Outlook itself is
// a host program that is not rebuilt. This holds only the members the Outlook add-in calls, plus
// what a host needs to drive it: building a mail with attachments and raising its send event.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NetOffice.OutlookApi.Enums;

namespace NetOffice
{
    public class COMObject
    {
    }
}

namespace NetOffice.OfficeApi
{
    /// <summary>
    /// The ribbon control that a ribbon callback was raised for.
    /// </summary>
    public interface IRibbonControl
    {
        string Id { get; }
    }
}

namespace NetOffice.OutlookApi
{
    public delegate void Application_ItemSendEventHandler(COMObject item, ref bool cancel);

    public class Application : COMObject
    {
        public event Application_ItemSendEventHandler ItemSendEvent;

        /// <summary>
        /// What Outlook does when an item is sent: runs the handlers and returns whether one of them
        /// cancelled the send.
        /// </summary>
        public bool RaiseItemSend(COMObject item)
        {
            bool cancel = false;
            if (ItemSendEvent != null)
            {
                ItemSendEvent(item, ref cancel);
            }
            return cancel;
        }
    }

    public class MailItem : COMObject
    {
        public MailItem()
        {
            Attachments = new Attachments();
            HTMLBody = "";
            Body = "";
        }

        public Attachments Attachments { get; private set; }
        public OlBodyFormat BodyFormat { get; set; }
        public string HTMLBody { get; set; }
        public string Body { get; set; }
    }

    public class Attachments : COMObject, IEnumerable
    {
        private readonly List<Attachment> items = new List<Attachment>();

        public int Count
        {
            get { return items.Count; }
        }

        public Attachment Add(string fileName, byte[] data, OlAttachmentType type = OlAttachmentType.olByValue)
        {
            var attachment = new Attachment(this, fileName, data, type);
            items.Add(attachment);
            return attachment;
        }

        internal void Remove(Attachment attachment)
        {
            items.Remove(attachment);
        }

        /// <summary>
        /// Enumerates a copy, so an attachment may be deleted while the list is walked.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new List<Attachment>(items).GetEnumerator();
        }
    }

    public class Attachment : COMObject
    {
        private readonly Attachments owner;
        private readonly byte[] data;

        internal Attachment(Attachments owner, string fileName, byte[] data, OlAttachmentType type)
        {
            this.owner = owner;
            this.data = data;
            FileName = fileName;
            DisplayName = fileName;
            Type = type;
        }

        public string FileName { get; private set; }
        public string DisplayName { get; set; }
        public OlAttachmentType Type { get; private set; }

        public void Delete()
        {
            owner.Remove(this);
        }

        public void SaveAsFile(string path)
        {
            File.WriteAllBytes(path, data);
        }
    }
}

namespace NetOffice.OutlookApi.Enums
{
    public enum OlBodyFormat
    {
        olFormatUnspecified = 0,
        olFormatPlain = 1,
        olFormatHTML = 2,
        olFormatRichText = 3
    }

    public enum OlAttachmentType
    {
        olByValue = 1,
        olByReference = 4,
        olEmbeddeditem = 5,
        olOLE = 6
    }
}
