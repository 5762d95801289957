/*
 * Checks how the Outlook add-in formats the list of drop links added to a mail. Plain mail gets
 * CRLF lines with two leading blank lines. HTML mail gets a div holding a paragraph and an
 * unordered list of anchors.
 */
using Talverio.Extensions.Outlook.Util;
using Xunit;

namespace Talverio.Tests
{
    public class OutlookAddinTests
    {
        [Fact]
        public void AttachListUsesThePlainSchemaForPlainMail()
        {
            string item = Utils.CreateAttachListItem("report.pdf", "http://drop/abc", true);
            Assert.Equal(" - report.pdf: http://drop/abc\r\n", item);
            // Items are built one at a time and passed to CreateAttachList already joined into one
            // string; true selects plain text.
            Assert.Equal("\r\n\r\nAttached:\r\n - report.pdf: http://drop/abc\r\n", Utils.CreateAttachList("Attached:", item, true));
        }

        [Fact]
        public void AttachListLinksEachDropInHtmlMail()
        {
            string item = Utils.CreateAttachListItem("report.pdf", "http://drop/abc", false);
            Assert.Equal("<li><a href=\"http://drop/abc\">report.pdf</a></li>", item);
            Assert.Equal("<div><p>Attached:</p><ul>" + item + "</ul></div>", Utils.CreateAttachList("Attached:", item, false));
        }

        [Fact]
        public void AttachListIsEmptyWithoutUrlNameOrItems()
        {
            // A missing URL or name yields no item, and no items yields no list at all, not even
            // the heading.
            Assert.Equal("", Utils.CreateAttachListItem("report.pdf", "", false));
            Assert.Equal("", Utils.CreateAttachListItem("", "http://drop/abc", true));
            Assert.Equal("", Utils.CreateAttachList("Attached:", "", false));
        }
    }
}
