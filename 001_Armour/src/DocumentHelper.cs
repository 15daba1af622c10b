using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Armour
{
    public static class DocumentHelper
    {
        /// <summary>
        /// Each match runs from a prefix up to the next whitespace, so punctuation directly after a
        /// link becomes part of it.
        /// </summary>
        private static readonly Regex parser = new Regex("(?:https?://|www\\.|armour://|mailto:)\\S+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static void ParseHyperlinks(TextBlock target, string sourceData)
        {
            // A null target or empty text adds nothing.
            if (target == null || string.IsNullOrEmpty(sourceData))
            {
                return;
            }

            var hyperlinks = parser.Matches(sourceData);

            if (hyperlinks.Count > 0)
            {
                var fragments = new List<KeyValuePair<string, bool>>(hyperlinks.Count);

                var index = 0;

                foreach (var link in hyperlinks)
                {
                    if (link is Match match)
                    {
                        if (match.Index > index)
                        {
                            fragments.Add(new KeyValuePair<string, bool>(sourceData.Substring(index, match.Index - index), false));
                        }

                        fragments.Add(new KeyValuePair<string, bool>(match.Value, true));

                        index = match.Index + match.Length;
                    }
                }

                if (index < sourceData.Length)
                {
                    fragments.Add(new KeyValuePair<string, bool>(sourceData.Substring(index), false));
                }

                foreach (var fragment in fragments)
                {
                    if (fragment.Value)
                    {
                        string url = null;

                        if (!Uri.IsWellFormedUriString(fragment.Key, UriKind.Absolute))
                        {
                            url = $"https://{fragment.Key}";
                        }
                        else
                        {
                            url = fragment.Key;
                        }

                        // If even the resulting string cannot be parsed, the token is added as
                        // plain text.
                        if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var uri))
                        {
#pragma warning disable IDE0017

                            var hyperlink = new Hyperlink(new Run(fragment.Key))
                            {
                                NavigateUri = uri,
                                ToolTip = url
                            };

                            target.Inlines.Add(hyperlink);

#pragma warning restore IDE0017
                        }
                        else
                        {
                            target.Inlines.Add(fragment.Key);
                        }
                    }
                    else
                    {
                        target.Inlines.Add(fragment.Key);
                    }
                }
            }
            else
            {
                // With no match, the whole text becomes one plain inline.
                target.Inlines.Add(sourceData);
            }
        }
    }
}
