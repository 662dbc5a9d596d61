/*
 * Three shared static tables map strings to integers; each stays null until assigned.
 */
using System.Collections.Generic;

internal class CodeLookups
{
    internal static Dictionary<string, int> PrimaryCodes;
    internal static Dictionary<string, int> SecondaryCodes;
    internal static Dictionary<string, int> TertiaryCodes;
}
