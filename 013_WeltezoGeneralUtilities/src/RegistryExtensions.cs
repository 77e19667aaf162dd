/*
 * Provides extension methods that read, write, test and delete registry keys and values, starting
 * from either an open RegistryKey or a RegistryHive plus a subkey path. The hive-based helpers
 * open a base key for the requested view, do their work and dispose it before returning, so only
 * keys handed back to the caller stay open. The hive of an open key is recovered by splitting its
 * Name into a root name and a path, then matching the root against the predefined base keys.
 * Deletions can optionally walk back up the path and remove ancestors left empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Weltezo.General.Utilities;

public static class RegistryExtensions
{
    /// <summary>
    /// Predefined roots whose Name is matched against the first segment of a key's Name to find its
    /// hive.
    /// </summary>
    private static readonly RegistryKey[] BaseKeys = new[]
    {
        Registry.LocalMachine,
        Registry.CurrentUser,
        Registry.Users,
        Registry.ClassesRoot,
        Registry.CurrentConfig,
        Registry.PerformanceData
    };

    [DllImport("advapi32.dll", EntryPoint = "RegEnumValue", CharSet = CharSet.Unicode, BestFitMapping = false)]
    private static extern int RegEnumValue(SafeRegistryHandle hKey, int dwIndex, StringBuilder lpValueName, ref int lpcbValueName, nint lpReserved_MustBeZero, out RegistryValueKind lpType, byte[] lpData, ref int lpcbData);

    /// <summary>
    /// Values are produced lazily, and ValueCount is re-read on every step of the loop. One name
    /// buffer and one value buffer are reused for all indices, so each name is turned into a string
    /// before it is yielded.
    /// </summary>
    public static IEnumerable<KeyValuePair<string, object>> EnumerateValues(this RegistryKey key)
    {
        var valueNameBuffer = new StringBuilder(16384);
        var valueBuffer = new byte[2048];

        for (int i = 0; i < key.ValueCount; i++)
        {
            // Both lengths are in/out parameters that the call overwrites, so they are reset to
            // the full buffer sizes before every index.
            int requiredValueNameLength = valueNameBuffer.Capacity;
            int requiredValueLength = valueBuffer.Length;
            var result = RegEnumValue(key.Handle, i, valueNameBuffer, ref requiredValueNameLength, IntPtr.Zero, out var valueKind, valueBuffer, ref requiredValueLength);
            // Any nonzero status skips that index without yielding anything, for example a value
            // whose data does not fit in 2048 bytes.
            if (result != 0) continue;

            switch (valueKind)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                case RegistryValueKind.MultiString:
                    // The data is UTF-16 and its trailing terminators are trimmed, so the
                    // multi-string bytes for "a\0b\0\0" become "a\0b" and then split into
                    // ["a","b"].
                    var strValue = Encoding.Unicode.GetString(valueBuffer, 0, requiredValueLength).TrimEnd('\0');
                    yield return new KeyValuePair<string, object>(valueNameBuffer.ToString(), valueKind == RegistryValueKind.MultiString ? strValue.Split('\0') : strValue);
                    break;
                case RegistryValueKind.DWord:
                    // Only the first 4 bytes of the buffer are read here, and only the first 8
                    // bytes in the QWord case below.
                    yield return new KeyValuePair<string, object>(valueNameBuffer.ToString(), BitConverter.ToInt32(valueBuffer, 0));
                    break;
                case RegistryValueKind.QWord:
                    yield return new KeyValuePair<string, object>(valueNameBuffer.ToString(), BitConverter.ToInt64(valueBuffer, 0));
                    break;
                default:
                    yield return new KeyValuePair<string, object>(valueNameBuffer.ToString(), valueBuffer.Copy(requiredValueLength));
                    break;
            } // switch
        } // for 
    }

    public static RegistryKey OpenSubKey(this RegistryHive hive, string name, RegistryView view = RegistryView.Default) => OpenSubKey(hive, name, writable: false, view);

    /// <summary>
    /// The base key is disposed right after the subkey is opened. The returned key stays
    /// independent of it and must be disposed by the caller.
    /// </summary>
    public static RegistryKey OpenSubKey(this RegistryHive hive, string name, bool writable, RegistryView view = RegistryView.Default)
    {
        using var baseKey = OpenBaseKey(hive, view);
        return baseKey?.OpenSubKey(name, writable);
    }

    public static T GetValue<T>(this RegistryHive hive, string keyName, string valueName, RegistryView view = RegistryView.Default) => GetValue<T>(hive, keyName, valueName, defaultValue: default, view);

    /// <summary>
    /// The caller's default is returned when the key or the value is missing, and also when the
    /// stored type differs from T. For example, a DWord is stored as a boxed int, so asking for it
    /// as a long yields defaultValue.
    /// </summary>
    public static T GetValue<T>(this RegistryHive hive, string keyName, string valueName, T defaultValue, RegistryView view)
    {
        using var key = OpenSubKey(hive, keyName, view);
        var value = key?.GetValue(valueName, null);
        return value is T tValue ? tValue : defaultValue;
    }

    /// <summary>
    /// Strings are parsed case-insensitively. Numbers are converted with Enum.ToObject without
    /// checking that they are defined, so a stored 7 becomes (TEnum)7 even when no member has that
    /// value.
    /// </summary>
    public static TEnum? GetEnumValue<TEnum>(this RegistryHive hive, string keyName, string valueName, RegistryView view = RegistryView.Default)
        where TEnum : struct, Enum
    {
        var value = hive.GetValue<object>(keyName, valueName, view);

        switch (value)
        {
            case string str when Enum.TryParse<TEnum>(str, ignoreCase: true, out var enumValue):
                return enumValue;
            case int i32:
                return (TEnum)Enum.ToObject(typeof(TEnum), i32);
            case long i64:
                return (TEnum)Enum.ToObject(typeof(TEnum), i64);
            default:
                return null;
        }
    }

    /// <summary>
    /// "True" and "false" parse as booleans, and numeric strings follow the integer rule, so "0"
    /// gives false and "12" gives true. A string such as "yes" falls through to null.
    /// </summary>
    public static bool? GetBoolValue(this RegistryHive hive, string keyName, string valueName, RegistryView view = RegistryView.Default)
    {
        var value = hive.GetValue<object>(keyName, valueName, view);

        switch (value)
        {
            case string str:
                if (bool.TryParse(str, out var boolValue)) return boolValue;
                // Try to parse as num
                if (long.TryParse(str, out var num)) return num != 0;
                break;
            case int i32:
                return i32 != 0;
            case long i64:
                return i64 != 0;
        }

        return null;
    }

    /// <summary>
    /// The key is not created, so the write is silently dropped when keyName cannot be opened.
    /// RegistryKey.SetValue picks the value kind from the runtime type of value.
    /// </summary>
    public static void SetValue<T>(this RegistryHive hive, string keyName, string valueName, T value, RegistryView view = RegistryView.Default)
    {
        using var key = OpenSubKey(hive, keyName, writable: true, view);
        if (key is null) return;
        key.SetValue(valueName, value);
    }

    public static bool IsEmpty(this RegistryKey key) => key.SubKeyCount == 0 && key.ValueCount == 0;

    /// <summary>
    /// Returns null when the subkey cannot be opened, which lets SubKeyExists tell a missing key
    /// apart from an empty one.
    /// </summary>
    public static bool? IsEmpty(this RegistryKey key, string subkey)
    {
        using var childKey = key.OpenSubKey(subkey);
        return childKey is not null ? childKey.IsEmpty() : null;
    }

    public static bool SubKeyExists(this RegistryKey key, string subkey)
    {
        try
        {
            // Any exception, such as denied access, is reported as the key not existing.
            return key.IsEmpty(subkey).HasValue;
        }
        catch 
        { 
            return false;
        }
    }

    /// <summary>
    /// Recursion happens through DeleteSubKey with removeEmptyParents set to true. For "A\B\C", it
    /// checks "A\B" and deletes it if empty, then checks "A" the same way, and it stops once only
    /// one segment is left.
    /// </summary>
    private static void RemoveEmptyParents(RegistryKey key, string subkey, bool throwOnMissingSubKey)
    {
        var path = subkey.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
        if (path.Length <= 1) return;

        // Remove last entry
        var basePath = string.Join(@"\", path, 0, path.Length - 1);
        // A parent that cannot be opened yields null, which counts as not empty, so the walk stops
        // there.
        if (!IsEmpty(key, basePath).GetValueOrDefault()) return;

        // Delete empty base path
        DeleteSubKey(key, basePath, throwOnMissingSubKey, removeEmptyParents: true);
    }

    public static void DeleteSubKey(this RegistryKey key, string subkey, bool throwOnMissingSubKey = true, bool removeEmptyParents = false) 
    {
        key.DeleteSubKey(subkey, throwOnMissingSubKey);

        if (removeEmptyParents)
        {
            RemoveEmptyParents(key, subkey, throwOnMissingSubKey);
        }
    }

    public static void DeleteSubKey(this RegistryHive hive, string subkey, bool throwOnMissingSubKey = true, bool removeEmptyParents = false, RegistryView view = RegistryView.Default) 
    {
        using var key = OpenBaseKey(hive, view);
        DeleteSubKey(key, subkey, throwOnMissingSubKey, removeEmptyParents);
    }

    public static void DeleteSubKeyTree(this RegistryKey key, string subkey, bool throwOnMissingSubKey = true, bool removeEmptyParents = false)
    {
        key.DeleteSubKeyTree(subkey, throwOnMissingSubKey);

        if (removeEmptyParents)
        {
            RemoveEmptyParents(key, subkey, throwOnMissingSubKey);
        }
    }

    public static void DeleteSubKeyTree(this RegistryHive hive, string subkey, bool throwOnMissingSubKey = true, bool removeEmptyParents = false, RegistryView view = RegistryView.Default)
    {
        using var key = OpenBaseKey(hive, view);
        DeleteSubKeyTree(key, subkey, throwOnMissingSubKey, removeEmptyParents);
    }

    private static void SplitPath(this RegistryKey key, out string rootKey, out string path)
    {
        // A key named "HKEY_CURRENT_USER\Software\X" splits into the root "HKEY_CURRENT_USER" and
        // the path "Software\X". A bare root gets an empty path.
        var index = key.Name.IndexOf('\\');

        if (index >= 0)
        {
            rootKey = key.Name.Substring(0, index);
            path = key.Name.Substring(index + 1);
        }
        else
        {
            rootKey = key.Name;
            path = string.Empty;
        }
    }

    public static string GetPath(this RegistryKey key)
    {
        key.SplitPath(out _, out var path);
        return path;
    }

    public static RegistryKey OpenBaseKey(this RegistryHive hive, RegistryView view = RegistryView.Default)
    {
        return RegistryKey.OpenBaseKey(hive, view);
    }

    public static RegistryKey OpenBaseKey(this RegistryKey key) => key.OpenBaseKey(out _);

    private static RegistryKey OpenBaseKey(this RegistryKey key, out string originalPath)
    {
        var hive = key.GetRegistryHive(out originalPath);
        // The base key is reopened in the same view as the original key. The result is null when
        // the hive cannot be determined.
        return hive.HasValue ? hive.Value.OpenBaseKey(key.View) : null;
    }

    public static RegistryHive? GetRegistryHive(this RegistryKey key) => key.GetRegistryHive(out _);

    private static RegistryHive? GetRegistryHive(this RegistryKey key, out string originalPath)
    {
        key.SplitPath(out var rootName, out originalPath);

        // We don't have a subkey? We can determine the base key directly if the key is not from a remote hive
        if (string.IsNullOrEmpty(originalPath) && key.GetBaseKeyHive() is {} hive)
        {
            return hive;
        }

        var baseKey = BaseKeys.FirstOrDefault(k => k.Name == rootName);
        return baseKey?.GetBaseKeyHive();
    }

    private static RegistryHive? GetBaseKeyHive(this RegistryKey baseKey)
    {
        // The handles of the predefined roots carry the same numeric values as the RegistryHive
        // members, while the handles of ordinary subkeys match no member and give null.
        var keyHandle = (int)baseKey.Handle.DangerousGetHandle();
        return Enum.IsDefined(typeof(RegistryHive), keyHandle) ? (RegistryHive)keyHandle : null;
    }

    public static RegistryKey OpenParentKey(this RegistryKey key, bool writable = false)
    {
        using var readOnlyParent = key.OpenBaseKey(out var currentPath);
        if (readOnlyParent is null) return null;

        var idx = currentPath.LastIndexOf('\\');
        // A single-segment path (no backslash) or a path ending in a backslash gives null, so the
        // root itself is never returned as a parent. For "Software\Vendor\App", the key opened is
        // "Software\Vendor".
        if (idx <= 0 || idx >= currentPath.Length - 1) return null;
        currentPath = currentPath.Substring(0, idx);

        return readOnlyParent.OpenSubKey(currentPath, writable);
    }
}
