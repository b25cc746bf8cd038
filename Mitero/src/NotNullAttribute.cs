using System;

namespace Mitero;

/// <summary>
/// Attribute to mark a property as not null.
/// </summary>
internal class NotNullAttribute : Attribute
{
    /// <summary>
    /// Carries no data; it only marks targets.
    /// </summary>
    public NotNullAttribute()
    {
    }
}
