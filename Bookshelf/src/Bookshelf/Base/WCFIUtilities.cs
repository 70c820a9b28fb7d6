using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Bookshelf.Base
{
    /// <summary>EPUB canonical fragment identifiers (epubcfi(/6/4!/4/2:5)).</summary>
    public static class WCFIUtilities
    {
        /// <summary>Orders two CFIs by their steps and character offset; an empty CFI comes first.</summary>
        public static int CompareCFIStrings(string inLeft, string inRight)
        {
            List<int> left = Steps(inLeft);
            List<int> right = Steps(inRight);
            for (int i = 0; i < Math.Min(left.Count, right.Count); i++)
            {
                if (left[i] != right[i])
                {
                    return left[i] < right[i] ? -1 : 1;
                }
            }
            return left.Count.CompareTo(right.Count);
        }

        private static List<int> Steps(string inCFI)
        {
            List<int> steps = new List<int>();
            if (!string.IsNullOrEmpty(inCFI))
            {
                string withoutAssertions = Regex.Replace(inCFI, @"\[[^\]]*\]", string.Empty);
                foreach (Match match in Regex.Matches(withoutAssertions, @"[/:](\d+)"))
                {
                    steps.Add(int.Parse(match.Groups[1].Value));
                }
            }
            return steps;
        }
    }
}
