/*
 * Detects any loaded assembly whose lowercased full name contains the marker, matching
 * case-insensitively.
 */
using System;
using System.Linq;

namespace PPK;

public class AdpDataUtility
{
    public static bool VersionCheck()
    {
        return AppDomain.CurrentDomain.GetAssemblies().
            Select(a => a.FullName.ToLower()).
            Any(name => name.Contains("aeccadpmgd"));
    }
}
