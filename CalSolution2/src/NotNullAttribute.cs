namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// .NET Framework 4.8 lacks this attribute (it came with .NET Core 3.0); the compiler's nullable
    /// analysis finds it by its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, Inherited = false)]
    internal sealed class NotNullAttribute : Attribute
    {
    }
}
