using Armour.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Armour
{
    /// <summary>
    /// A container for common helper methods.
    /// </summary>
    public static class CoreHelper
    {
        #region Public methods

        /// <summary>
        /// Checks whether the provided community is a whitelisted gateway.
        /// </summary>
        /// <param name="community">The community to check.</param>
        /// <returns>A boolean value.</returns>
        public static bool IsGateway(string community)
        {
            // Empty or null communities are never treated as gateways, so the KMS lookup is
            // skipped for them.
            if (string.IsNullOrEmpty(community))
                return false;

            return Meta.Core.KMS.IsGatewayCommunity(community, out _);
        }

        /// <summary>
        /// Checks whether the provided community is a whitelisted gateway.
        /// </summary>
        /// <param name="community">The community to check.</param>
        /// <returns>A tuple containing boolean values.</returns>
        public static (bool isGateway, bool isMatch) IsGatewayCommunity(string community)
        {
            // Unlike IsGateway, this passes null or empty communities straight to the KMS lookup
            // and also returns its match flag.
            bool isGateway = Meta.Core.KMS.IsGatewayCommunity(community, out bool isMatch);
            return (isGateway, isMatch);
        }

        /// <summary>
        /// Checks whether the provided community is allowed by the white-list.
        /// </summary>
        /// <param name="community">The community to check.</param>
        /// <returns>A boolean value.</returns>
        public static bool IsWhitelisted(string community)
        {
            // An exact membership test against the available communities list.
            return Meta.Core.AvailableCommunities.Contains(community);
        }

        /// <summary>
        /// Checks whether the provided contact's community is allowed by the white-list.
        /// </summary>
        /// <param name="contact">The <see cref="Contact" /> object for the user/contact to check.</param>
        /// <returns>A boolean value.</returns>
        public static bool IsWhitelisted(Contact contact)
        {
            // A null contact counts as not whitelisted; a contact whose User is null is not
            // guarded.
            if (contact != null)
                return Meta.Core.AvailableCommunities.Contains(contact.User.Community);

            return false;
        }

        /// <summary>
        /// Parses a <see cref="BssResultCode" /> into an understandable summary.
        /// </summary>
        /// <param name="resultCode">The result code to parse.</param>
        /// <returns>A string containing a basic summary of the result code.</returns>
        public static string ExplainBssResult(BssResultCode resultCode)
        {
            // Maps sign-in result codes to short user-facing messages; codes not listed here show
            // "Unknown".
            switch (resultCode)
            {
                case BssResultCode.Success: return "Success";
                case BssResultCode.ServerError: return "Server connection failure";
                case BssResultCode.InvalidResponse: return "Invalid server response";
                case BssResultCode.InvalidPin: return "Invalid PIN";
                case BssResultCode.InvalidCredentials: return "Invalid credentials or PIN";
                case BssResultCode.InvalidUser: return "Invalid or blocked user";
                case BssResultCode.LoadFailure: return "Error saving settings";
                case BssResultCode.ServiceError: return "Service auth error";
                case BssResultCode.InvalidClient: return "Invalid client";

                default: return "Unknown";
            }
        }
        #endregion
    }
}
