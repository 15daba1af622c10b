// Stand-in for the core engine (Armour.Core.dll): the Armour.Data results its key management
// (KMS), directory (GDD) and contact lookups return.

using System.Collections.Generic;
using Armour.Core;

namespace Armour.Data
{
    public enum KmsResultCode
    {
        // Success.
        SC,
        ScError,
        // The user is blocked by the KMS.
        SC_Blocked,
        // The device time is out of the KMS's window.
        ScError_WotOutOfTime
    }

    public class KmsResult
    {
        public KmsResultCode ResultCode { get; internal set; }

        /// <summary>
        /// The KMS's own error number, 0 on success.
        /// </summary>
        public int ErrorCode { get; internal set; }
    }

    public class CommunityDetails
    {
        public enum CommunityType
        {
            // An ordinary community of Armour users.
            Standard,
            System,
            Internet,
            External
        }

        public enum CommunityRole
        {
            User,
            Admin
        }

        public CommunityType Type { get; set; }

        public CommunityRole Role { get; set; }
    }

    /// <summary>
    /// A contact found by a lookup, with the fields that matched the search text (key, value).
    /// </summary>
    public class LookupContact
    {
        public Contact Contact { get; internal set; }

        public List<KeyValuePair<string, string>> MatchingFields { get; internal set; }
    }

    public class LookupContactResult
    {
        /// <summary>
        /// All matches, also those outside the requested page.
        /// </summary>
        public int ResultCount { get; internal set; }

        public List<LookupContact> Contacts { get; internal set; }
    }

    public class GddLookupResult
    {
        public int ResultCount { get; internal set; }

        public List<LookupContact> Contacts { get; internal set; }
    }

    public class GddLookupSelfResult
    {
        /// <summary>
        /// The directory entry of the user; null before the bootstrap.
        /// </summary>
        public Contact Contact { get; internal set; }
    }
}
