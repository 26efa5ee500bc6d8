/*
 * Returns the string with each "(Clone)" removed and outer whitespace trimmed.
 */
using UnityEngine;
public static class StringExtentions
{
    public static string GetCleanName(this string name)
    {
        return name.Replace("(Clone)", string.Empty).Trim();
    }
}
