/*
 * Holds an update feed read through data-contract attributes. The feed is a list of updates, and
 * each update carries its title, notes, 32- and 64-bit package and signature strings, and its
 * version and timestamp as strings. FindNewestUpdate selects the highest version above a given
 * one. Version and Timestamp parse their strings on first read and cache the result. Both are
 * excluded from serialization.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Armour
{
    [DataContract]
    public class UpdateFeed
    {
        [DataMember(Name = "updates")]
        public List<Update> Updates { get; set; }

        /// <summary>
        /// Scans the update list for the highest available version.
        /// </summary>
        public Update FindNewestUpdate(System.Version currentVersion)
        {
            // Find updates with a newer version.
            if (Updates.Count > 0)
            {
                // For example, with a current version of 1.2 and updates 1.1, 1.3 and 1.4, this
                // returns 1.4. If no update is newer, FirstOrDefault gives null.
                return Updates.Where(u => u.Version > currentVersion)
                    .OrderByDescending(u => u.Version)
                    .FirstOrDefault();
            }
            // An empty list yields null, the same result as having no newer update.
            return null;
        }
    }

    [DataContract]
    public class Update
    {
        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "readme")]
        public string ReleaseNotes { get; set; }

        [DataMember(Name = "package32")]
        public string Download32 { get; set; }

        [DataMember(Name = "sign32")]
        public string Signature32 { get; set; }

        [DataMember(Name = "package64")]
        public string Download64 { get; set; }

        [DataMember(Name = "sign64")]
        public string Signature64 { get; set; }

        [DataMember(Name = "version")]
        public string VersionString { get; set; }

        private System.Version ver;
        [IgnoreDataMember]
        public System.Version Version
        {
            get
            {
                // The parsed value is cached, so changing VersionString after the first read has
                // no effect.
                if (ver == null)
                {
                    if (!string.IsNullOrWhiteSpace(VersionString))
                    {
                        ver = new System.Version(VersionString);
                    }
                    else
                    {
                        // A blank version becomes 0.0, which never counts as newer.
                        ver = new System.Version();
                    }
                }
                return ver;
            }
        }

        [DataMember(Name = "timestamp")]
        public string TimestampString { get; set; }

        private System.DateTimeOffset? time;
        [IgnoreDataMember]
        public System.DateTimeOffset Timestamp
        {
            get
            {
                // The nullable field tells an unset value apart from a cached one.
                if (!time.HasValue)
                {
                    System.DateTimeOffset tempTime;
                    if (System.DateTimeOffset.TryParse(TimestampString, out tempTime))
                    {
                        time = tempTime;
                    }
                    else
                    {
                        // A missing or unparseable timestamp falls back to the current time. That
                        // value is cached, so later reads return the same moment.
                        time = System.DateTimeOffset.Now;
                    }
                }
                return time.Value;
            }
        }
    }
}
