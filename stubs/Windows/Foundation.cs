// Stand-in for the members of Windows.Foundation that the toast code uses (WwwFormUrlDecoder and
// the TypedEventHandler of the toast events) and for Windows.Foundation.Collections (StringMap,
// the string map behind NotificationData.Values), which have no net48 package here. The
// framework's WebUtility decodes the query values.
using System.Collections;
using System.Collections.Generic;
using System.Net;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IWwwFormUrlDecoderEntry
    {
        string Name { get; }
        string Value { get; }
    }

    /// <summary>
    /// The name/value pairs of a query string such as "type=text&amp;data=a%40b", in their order.
    /// </summary>
    public sealed class WwwFormUrlDecoder : IReadOnlyList<IWwwFormUrlDecoderEntry>
    {
        private readonly List<IWwwFormUrlDecoderEntry> entries = new List<IWwwFormUrlDecoderEntry>();

        /// <summary>
        /// Pairs are split on '&amp;' and each at its first '='; names and values are URL-decoded
        /// ("%40" gives "@", "+" gives a space). Empty pairs are skipped, a pair without '=' has an
        /// empty value and a repeated name gives one entry per pair.
        /// </summary>
        public WwwFormUrlDecoder(string query)
        {
            foreach (var pair in query.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }

                int separator = pair.IndexOf('=');
                if (separator < 0)
                {
                    entries.Add(new Entry(WebUtility.UrlDecode(pair), string.Empty));
                }
                else
                {
                    entries.Add(new Entry(WebUtility.UrlDecode(pair.Substring(0, separator)), WebUtility.UrlDecode(pair.Substring(separator + 1))));
                }
            }
        }

        public int Count => entries.Count;

        public IWwwFormUrlDecoderEntry this[int index] => entries[index];

        public IEnumerator<IWwwFormUrlDecoderEntry> GetEnumerator() => entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private sealed class Entry : IWwwFormUrlDecoderEntry
        {
            public Entry(string name, string value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; }
            public string Value { get; }
        }
    }
}

namespace Windows.Foundation.Collections
{
    /// <summary>
    /// A map of string keys to string values.
    /// </summary>
    public sealed class StringMap : Dictionary<string, string>
    {
    }
}
