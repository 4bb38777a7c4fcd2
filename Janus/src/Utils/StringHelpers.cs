/*
 * Turns a text of comma-separated numbers and inclusive ranges into a list of ints; for example,
 * "1,3-5" gives [1,3,4,5]. Null or empty text gives an empty list. A range with a missing end,
 * more than one dash, or a start greater than its end is skipped, and non-numeric parts throw from
 * int.Parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Janus.Utils
{
    public class StringHelpers
    {
        public static List<int> RangeToList(string text)
        {

            var list = new List<int>();
            if (!string.IsNullOrEmpty(text))
            {
                // A list or a lone range such as "2-5" is read part by part; otherwise only a
                // single plain number is read.
                if (text.Contains(",") || text.Contains("-"))
                {
                    // Each comma part is handled on its own; empty parts, as in "1,,2", are
                    // skipped.
                    var commaseries = text.Split(new[] { ',' });

                    if (commaseries != null)
                    {
                        foreach (var range in commaseries)
                        {
                            if (!string.IsNullOrEmpty(range))
                            {
                                if (range.Contains("-"))
                                {
                                    var rangeparts = range.Split(new[] { '-' });
                                    // "-3" splits into "" and "3" and is skipped, so negative
                                    // numbers are never produced.
                                    if (rangeparts.Length == 2 && !string.IsNullOrEmpty(rangeparts[0]) &&
                                        !string.IsNullOrEmpty(rangeparts[1]))
                                    {
                                        var rangestart = int.Parse(rangeparts[0]);
                                        var rangeend = int.Parse(rangeparts[1]);
                                        // A reversed range such as "5-3" adds nothing and raises
                                        // no error.
                                        if (rangestart <= rangeend)
                                        {
                                            // For example, "3-5" gives 5 - 3 + 1 = 3 values,
                                            // namely 3, 4 and 5.
                                            var rangecount = rangeend - rangestart + 1;

                                            list.AddRange(Enumerable.Range(rangestart, rangecount));
                                        }
                                    }
                                }
                                else
                                {
                                    list.Add(int.Parse(range));
                                }
                            }
                        }
                    }
                }
                else if (!text.Contains("-"))
                {
                    // A lone number is parsed; surrounding spaces are accepted, but any other text
                    // throws FormatException.
                    list.Add(int.Parse(text));
                }

            }

            // Duplicates are removed, so "4,4" gives one item.
            if (list.Count > 1)
            {
                // Distinct keeps the first occurrence and its order, so "5,1-5" gives [5,1,2,3,4].
                list = list.Distinct().ToList();
            }

            return list;
        }
    }
}
