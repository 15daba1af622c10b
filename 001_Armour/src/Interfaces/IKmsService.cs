/*
 * Declares community queries and the key-management calls, each of which takes a kmsUser and
 * returns a KmsResult.
 */
using Armour.Data;
using System.Collections.Generic;

namespace Armour.Interfaces
{
    public interface IKmsService
    {
        IEnumerable<string> GetAvailableCommunities();

        CommunityDetails GetCommunityDetails(string community);

        KmsResult KmsCertCache(string kmsUser);

        KmsResult KmsInit(string kmsUser);

        KmsResult KmsKeyProv(string kmsUser, long requestTimeInSeconds);
    }
}
