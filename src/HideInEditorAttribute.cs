using System;

namespace FlaxEngine;

/// <summary>
/// Marks a type that the editor does not show. Nothing in this library reads it.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public sealed class HideInEditorAttribute : Attribute
{
}
