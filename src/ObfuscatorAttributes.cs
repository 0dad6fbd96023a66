using System;

// Markers read by the obfuscation step of the build: the marked types keep their names.

[AttributeUsage(AttributeTargets.Class)]
public class ObfuscatorSkipMonoBehaviourAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public class ObfuscatorSkipMonoWarningAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Struct)]
public class ObfuscatorSkipTypeAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public class ObfuscatorSkipXmlTypeAttribute : Attribute
{
}
