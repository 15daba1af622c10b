/*
 * Forwards community and key-management calls straight to Meta.Core and returns its results
 * unchanged. Community names come from Meta.Core.AvailableCommunities. Each Kms method passes
 * kmsUser to the matching Meta.Core.KMS call, and KmsKeyProv also passes a request time in
 * seconds.
 */
using Armour.Data;
using Armour.Interfaces;
using System.Collections.Generic;

namespace Armour.CliServices
{
    public class CliKmsService : IKmsService
    {
        public IEnumerable<string> GetAvailableCommunities()
        {
            return Meta.Core.AvailableCommunities;
        }

        public CommunityDetails GetCommunityDetails(string community)
        {
            return Meta.Core.KMS.getCommunityDetails(community);
        }

        public KmsResult KmsCertCache(string kmsUser)
        {
            return Meta.Core.KMS.kmsCertCache(kmsUser);
        }

        public KmsResult KmsInit(string kmsUser)
        {
            return Meta.Core.KMS.kmsInit(kmsUser);
        }

        public KmsResult KmsKeyProv(string kmsUser, long requestTimeInSeconds)
        {
            return Meta.Core.KMS.kmsKeyProv(kmsUser, requestTimeInSeconds);
        }
    }
}
