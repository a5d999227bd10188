using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     Indicates the condition parameter of the assertion method.
    ///     The method itself should be marked by <see cref="AssertionMethodAttribute" /> attribute.
    ///     The mandatory argument of the attribute is the assertion type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class AssertionConditionAttribute : Attribute
    {
        /// <summary>
        /// The condition type is fixed at construction, and ConditionType only reads it back.
        /// </summary>
        public AssertionConditionAttribute(AssertionConditionType conditionType)
        {
            myConditionType = conditionType;
        }

        public AssertionConditionType ConditionType => myConditionType;

        private readonly AssertionConditionType myConditionType;
    }
}
