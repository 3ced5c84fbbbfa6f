/*
 * Store identifier and shown version; the update check compares only the dotted part before the
 * parenthesis.
 */
using UnityEngine;


public class CurrentBundleVersion{
    public static readonly string bundleIdentifier = "com.brirenix.lazylinkr";
    public static string version = "1.1.2(39)";
}
