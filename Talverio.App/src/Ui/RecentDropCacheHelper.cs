/*
 * Keeps the recent-drops list in application settings as strings in RecentDrop's line format,
 * newest first. Entries can be pushed, removed by code, replaced as a whole, replaced only when
 * changed, loaded back and cleared. Push and the two update methods save the settings. Remove and
 * clear only change the collection in memory.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

using Talverio.App.Properties;

namespace Talverio.App.Ui
{
    public class RecentDropCacheHelper
    {
        private RecentDropCacheHelper() {}

        /// <summary>
        /// Inserting at index 0 puts the newest drop first. No size limit or duplicate check is
        /// applied here.
        /// </summary>
        public static void PushItemIntoCache(RecentDrop drop) {
            if (Settings.Default.RecentDrops == null) {
                Settings.Default.RecentDrops = new StringCollection();
            }
            Settings.Default.RecentDrops.Insert(0, drop.ToString());
            Settings.Default.Save();
        }

        /// <summary>
        /// Matches on the code plus the splitter, so removing "ab" leaves a line that starts with
        /// "abc|". Only the first matching line is removed, and the settings are not saved here.
        /// </summary>
        public static void RemoveFromCache(string code) {
            StringCollection col = Settings.Default.RecentDrops;
            if(col == null) {
                return;
            }
            var found = -1;
            for (var i = 0; i < Settings.Default.RecentDrops.Count; i++) {
                if (col[i].StartsWith(code + RecentDrop.Splitter)) {
                    found = i;
                    break;
                }
            }
            if (found >= 0) {
                col.RemoveAt(found);
            }
        }

        /// <summary>
        /// Replaces the stored list with the drops in the order given, then saves it.
        /// </summary>
        public static void UpdateRecentDropCache(List<RecentDrop> drops) {
            int maxRecentDrops = Settings.Default.MaxRecentDrops;
            StringCollection newRecentDrops = new StringCollection();
            foreach(RecentDrop drop in drops) {
                newRecentDrops.Add(drop.ToString());
            }
            Settings.Default.RecentDrops = newRecentDrops;
            Settings.Default.Save();
        }

        /// <summary>
        /// Returns true when it rewrote the store, and false when the stored lines already match.
        /// They must match in count and, position by position, in text. For example, the same drops
        /// in the same order but with one changed view count differ, so the store is rewritten.
        /// </summary>
        public static bool ConditionalUpdateRecentDropCache(List<RecentDrop> drops) {
            StringCollection col = Settings.Default.RecentDrops;
            if(col == null) {
                UpdateRecentDropCache(drops);
                return true;
            }

            if(drops.Count != col.Count) {
                UpdateRecentDropCache(drops);
                return true;
            }

            for (int i = 0; i < drops.Count; i++) {
                RecentDrop drop = drops[i];
                string stored = col[i];
                if(!drop.ToString().Equals(stored)) {
                    UpdateRecentDropCache(drops);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A missing collection counts as empty. Lines that fail to parse are skipped, so the list
        /// can be shorter than the stored collection.
        /// </summary>
        public static List<RecentDrop> LoadRecentDropsFromCache() {
            int count = Settings.Default.RecentDrops == null ? 0 : Settings.Default.RecentDrops.Count;
            List<RecentDrop> recent;
            if(count == 0) {
                recent = new List<RecentDrop>(count);
            } else {
                recent = new List<RecentDrop>(count);
                foreach(string line in Settings.Default.RecentDrops) {
                    RecentDrop drop = RecentDrop.UnmarshalFromString(line);
                    if(drop != null) {
                        recent.Add(drop);
                    }
                }
            }
            return recent;
        }

        /// <summary>
        /// Empties the stored collection in memory without saving the settings.
        /// </summary>
        public static void ClearCache() {
            StringCollection col = Settings.Default.RecentDrops;
            if(col == null) {
                return;
            }
            col.Clear();
        }
    }
}
