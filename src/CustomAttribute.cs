/*
 * Empty marker attributes for serialized fields; ReadOnly tags the store asset version.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute {}
public class EnumFlagsAttribute : PropertyAttribute {}
