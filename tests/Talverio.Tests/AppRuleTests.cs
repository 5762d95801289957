/*
 * Checks desktop app rules that need no running service. These cover how a RecentDrop is written
 * to and read from one text line, and when the settings-backed recent drop cache is rewritten.
 * They also cover PNG encoding of a bitmap and how Archiver names the zip it creates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Talverio.Api;
using Talverio.App;
using Talverio.App.Properties;
using Talverio.App.Ui;
using Talverio.App.Util;
using Xunit;

namespace Talverio.Tests
{
    public class AppRuleTests
    {
        [Fact]
        public void RecentDropRoundTripsAndRejectsBrokenLines()
        {
            // The title contains " | " to show that a separator inside the title survives the
            // round trip.
            var drop = new RecentDrop("abc", "http://drop/abc", DropType.Note, "a | title", 3);
            RecentDrop read = RecentDrop.UnmarshalFromString(drop.ToString());
            Assert.Equal("abc", read.Code);
            Assert.Equal("http://drop/abc", read.Url);
            Assert.Equal(DropType.Note, read.Type);
            Assert.Equal("a | title", read.Title);
            Assert.Equal(3UL, read.Views);

            // A line whose fields fail to parse logs through the app's Logger, which needs WPF, so
            // only the field count is checked here.
            Assert.Null(RecentDrop.UnmarshalFromString("abc|http://drop/abc|Note|dGl0bGU="));
        }

        [Fact]
        public void RecentDropCacheIsRewrittenOnlyWhenItChanged()
        {
            var drops = new List<RecentDrop> { new RecentDrop("a", "http://drop/a", DropType.Link, "a", 0) };
            // Clearing the setting first makes the first update count as a change, whatever an
            // earlier run left saved.
            Settings.Default.RecentDrops = null;

            Assert.True(RecentDropCacheHelper.ConditionalUpdateRecentDropCache(drops));
            // The same list with the same values is not a change, so nothing is rewritten.
            Assert.False(RecentDropCacheHelper.ConditionalUpdateRecentDropCache(drops));
            // Changing only the view count is enough for the helper to detect a change.
            drops[0].Views = 1;
            Assert.True(RecentDropCacheHelper.ConditionalUpdateRecentDropCache(drops));
            Assert.Equal(1UL, RecentDropCacheHelper.LoadRecentDropsFromCache()[0].Views);
        }

        [Fact]
        public void ScreenshotPngHoldsExactlyTheSavedImage()
        {
            using (var bitmap = new Bitmap(40, 30))
            using (var saved = new MemoryStream())
            {
                bitmap.Save(saved, ImageFormat.Png);
                // The helper's bytes must match byte for byte what Bitmap.Save writes in PNG
                // format.
                Assert.Equal(saved.ToArray(), ImageUtils.ConvertBitmapToPngByteArray(bitmap));
            }
        }

        [Fact]
        public void ArchiverNamesTheZipAfterAFolderOrTheDate()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(root, "Holiday");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(root, "b.txt"), "b");
            string folderZip = null, filesZip = null;
            try
            {
                // A single folder gives a zip named after that folder.
                folderZip = new Archiver(new[] { folder }).Zip();
                Assert.Equal("Holiday.zip", Path.GetFileName(folderZip));

                // Several entries, even if one is a folder, give a name starting with "Archive on
                // ".
                filesZip = new Archiver(new[] { folder, Path.Combine(root, "b.txt") }).Zip();
                Assert.StartsWith("Archive on ", Path.GetFileName(filesZip));
                Assert.EndsWith(".zip", filesZip);
            }
            finally
            {
                Directory.Delete(root, true);
                // The zips may sit outside root, so they are deleted separately after the
                // directory.
                if (folderZip != null) File.Delete(folderZip);
                if (filesZip != null) File.Delete(filesZip);
            }
        }
    }
}
