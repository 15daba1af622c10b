using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Armour
{   
    /// <summary>
    /// Update feed (update.json)
    /// </summary>
    [DataContract]
    public class UpdateFeed
    {
        /// <summary>
        /// Represents all available updates
        /// </summary>
        [DataMember(Name = "updates")]
        public List<Update> Updates { get; set; }

        /// <summary>
        /// Filters out newer updates based on a version
        /// </summary>
        /// <param name="currentVersion">The current version of the app.</param>
        /// <returns>The newest update, or null if there are no newer updates.</returns>
        public Update FindNewestUpdate(Version currentVersion)
        {
            // Updates must not be null here, since its Count is read first. CheckForUpdates checks
            // this before calling. An empty list returns null.
            if (Updates.Count > 0)
            {
                return Updates
                    .Where(u => u.Version > currentVersion)
                    .OrderByDescending(u => u.Version)
                    .FirstOrDefault();
            }
            return null;
        }
    }

    /// <summary>
    /// Update definition (part of update.json)
    /// </summary>
    [DataContract]
    public class Update
    {
        /// <summary>
        /// Cached Version object
        /// </summary>
        private Version ver = null;

        /// <summary>
        /// Cached DateTimeOffset
        /// </summary>
        private DateTimeOffset? time = null;

        /// <summary>
        /// The title of the update.
        /// </summary>
        [DataMember(Name = "title")]
        public string Title { get; set; }

        /// <summary>
        /// The release notes of the update, in Markdown.
        /// </summary>
        [DataMember(Name = "readme")]
        public string ReleaseNotes { get; set; }

        /// <summary>
        /// The download link of the update (package file) for x32.
        /// </summary>
        [DataMember(Name = "package32")]
        public string Download32 { get; set; }

        /// <summary>
        /// The signature of the update (package file) for x32.
        /// </summary>
        [DataMember(Name = "sign32")]
        public string Signature32 { get; set; }

        /// <summary>
        /// The download link of the update (package file) for x64.
        /// </summary>
        [DataMember(Name = "package64")]
        public string Download64 { get; set; }

        /// <summary>
        /// The signature of the update (package file) for x64.
        /// </summary>
        [DataMember(Name = "sign64")]
        public string Signature64 { get; set; }

        /// <summary>
        /// The version of the update (in string format).
        /// </summary>
        [DataMember(Name = "version")]
        public string VersionString { get; set; }

        /// <summary>
        /// The timestamp of the update (in string format).
        /// </summary>
        [DataMember(Name = "timestamp")]
        public string TimestampString { get; set; }

        /// <summary>
        /// The version of the update.
        /// </summary>
        [IgnoreDataMember]
        public Version Version
        {
            get
            {
                // Parsed on first read and cached. Later changes to VersionString are not picked
                // up.
                if (ver == null)
                {
                    if (!string.IsNullOrWhiteSpace(VersionString))
                    {
                        // Throws for a string Version cannot parse, for example one with a single
                        // component. In that case ver stays null.
                        ver = new Version(VersionString);
                    }
                    else
                    {
                        // A missing version becomes 0.0, which is never newer than the current
                        // build, so such an entry is never chosen.
                        ver = new Version();
                    }
                }
                return ver;
            }
        }

        /// <summary>
        /// The timestamp of the update.
        /// </summary>
        [IgnoreDataMember]
        public DateTimeOffset Timestamp
        {
            get
            {
                if (!time.HasValue)
                {
                    if (DateTimeOffset.TryParse(TimestampString, out DateTimeOffset timestamp))
                    {
                        time = timestamp;
                    }
                    else
                    {
                        // An unparsable or missing timestamp falls back to the time of the first
                        // read. It is cached, so it stays fixed after that.
                        time = DateTimeOffset.Now;
                    }
                }
                return time.Value;
            }
        }
    }
}
