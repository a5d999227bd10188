namespace Zenlelio.Micro.Utilities.MarkupExtensions
{
    /// <summary>
    /// Values must follow earlier enum value for a higher priority  
    /// 值必须遵循较早的枚举才能获得较高的优先级
    /// </summary>
    internal enum BaseValueSourceInternal : short
    {
        /// <summary>
        /// The numeric order is the priority order: a higher value wins over a lower one, so
        /// inserting or renumbering members changes which value source takes precedence.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 依赖对象的属性值，该值是某个属性的状态元数据属性（属性元数据属性）的结果
        /// </summary>
        Default = 1,
        Inherited = 2,
        ThemeStyle = 3,
        ThemeStyleTrigger = 4,
        Style = 5,
        TemplateTrigger = 6,
        StyleTrigger = 7,
        ImplicitReference = 8,
        /// <summary>
        /// 该值来自模板用法的指定属性，从中提供值
        /// </summary>
        ParentTemplate = 9,
        /// <summary>
        /// 该值来自模板使用的触发属性，从中提供值
        /// </summary>
        ParentTemplateTrigger = 10,
        /// <summary>
        /// Local is the highest value, so a locally set value outranks every style, theme and
        /// template source listed above.
        /// </summary>
        Local = 11
    }
}
