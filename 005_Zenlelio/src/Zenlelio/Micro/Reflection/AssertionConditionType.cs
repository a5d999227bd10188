namespace Zenlelio.Micro.Reflection;

/// <inheritdoc />
/// <summary>
///     Expresses the type of assertion for the <see cref="T:Zenlelio.Micro.Reflection.AssertionConditionAttribute" />.
/// </summary>
public enum AssertionConditionType
{
    /// <summary>
    ///     Indicates that the marked parameter should be evaluated to true.
    /// </summary>
    IS_TRUE = 0,

    /// <summary>
    ///     Indicates that the marked parameter should be evaluated to false.
    /// </summary>
    IS_FALSE = 1,

    /// <summary>
    ///     Indicates that the marked parameter should be evaluated to null value.
    /// </summary>
    IS_NULL = 2,

    /// <summary>
    ///     Indicates that the marked parameter should be evaluated to not null value.
    /// </summary>
    IS_NOT_NULL = 3
}
