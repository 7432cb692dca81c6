/*
 * Fills a TextBlock with plain runs and hyperlinks, built from tag pairs named by the dictionary
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Obvabex.Application.Helpers;

public static class TextBlockLinks
{
    public static void SetFormattedText(this TextBlock textBlock,
        string input,
        Dictionary<string, string> links)
    {
        textBlock.Inlines.Clear();
        int plainTextStart = 0;
        // For key "terms" and input "Read <termsLink>terms</termsLink> now", the tag is at 5, so
        // "Read " becomes a run and the hyperlink text is "terms". plainTextStart then moves to
        // 33, leaving " now" for the final run. A key whose tags are missing is skipped, and its
        // tags stay in the text.
        foreach (var link in links)
        {
            var linkTag = "<" + link.Key + "Link>";
            var linkEndTag = "</" + link.Key + "Link>";
            // Only the first occurrence of each tag is used, and plain text is taken from
            // plainTextStart, so the tag pairs must appear in the text in the dictionary's order.
            int linkStart = input.IndexOf(linkTag);
            int linkEnd = input.IndexOf(linkEndTag);
            if (linkStart != -1 && linkEnd != -1)
            {
                if (linkStart > plainTextStart)
                {
                    textBlock.Inlines.Add(new Run(input.Substring(plainTextStart, linkStart - plainTextStart)));
                }

                var hyperlink = new Hyperlink(new Run(input.Substring(linkStart + linkTag.Length,
                    linkEnd - linkStart - linkTag.Length)));
                // new Uri throws on a value that is not a valid absolute URI.
                ButtonProperties.SetNavigateUri(hyperlink, new Uri(link.Value));
                textBlock.Inlines.Add(hyperlink);

                plainTextStart = linkEnd + linkEndTag.Length;
            }
        }

        if (plainTextStart < input.Length)
        {
            textBlock.Inlines.Add(new Run(input.Substring(plainTextStart)));
        }
    }
}
