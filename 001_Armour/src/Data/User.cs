namespace Armour.Data
{
    /// <summary>
    /// A user address: the number (URI) within a community.
    /// </summary>
    public class User
    {
        public string Uri { get; set; }

        public string Community { get; set; }

        public User(string uri, string community)
        {
            Uri = uri;
            Community = community;
        }
    }
}
