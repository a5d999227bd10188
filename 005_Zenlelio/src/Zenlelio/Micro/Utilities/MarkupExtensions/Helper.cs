/*
 * Checks that the target of a markup extension being applied can take it. When the target is a
 * dependency property, it returns the target object and that property. A dependency-property
 * target passes at once. A CLR property or setter method must be typed to accept this extension.
 * Otherwise only a binding placed in a Collection<BindingBase> passes. Rejected cases throw
 * XamlParseException, with a message built from SR and an SRID.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Reflection;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Utilities.MarkupExtensions
{
    internal static class Helper
    {
        internal static void CheckCanReceiveMarkupExtension(MarkupExtension markupExtension, IProvideValueTarget provideValueTarget, out DependencyObject targetDependencyObject, out DependencyProperty targetDependencyProperty)
        {
            // Both outputs stay null unless the target is a dependency property; this includes a
            // missing provider or target object, which pass without further checks.
            targetDependencyObject = null;
            targetDependencyProperty = null;
            if (provideValueTarget != null)
            {
                object targetObject = provideValueTarget.TargetObject;
                if (targetObject != null)
                {
                    Type type = targetObject.GetType();
                    object targetProperty = provideValueTarget.TargetProperty;
                    if (targetProperty != null)
                    {
                        targetDependencyProperty = (targetProperty as DependencyProperty);
                        if (targetDependencyProperty != null)
                        {
                            // Null when the target object is not a DependencyObject.
                            targetDependencyObject = (targetObject as DependencyObject);
                            return;
                        }
                        MemberInfo memberInfo = targetProperty as MemberInfo;
                        if (memberInfo == null)
                        {
                            // The target property is neither a dependency property nor a member,
                            // so only a binding going into a collection of bindings is allowed.
                            if (!typeof(BindingBase).IsAssignableFrom(markupExtension.GetType()) || !typeof(Collection<BindingBase>).IsAssignableFrom(targetProperty.GetType()))
                            {
                                throw new XamlParseException(SR.Get(SRID.MarkupExtensionDynamicOrBindingInCollection, new object[]
                                {
                                    markupExtension.GetType().Name,
                                    targetProperty.GetType().Name
                                }));
                            }
                        }
                        else
                        {
                            Type type2;
                            PropertyInfo propertyInfo = memberInfo as PropertyInfo;
                            if (propertyInfo != null)
                            {
                                type2 = propertyInfo.PropertyType;
                            }
                            else
                            {
                                MethodInfo methodInfo = (MethodInfo)memberInfo;
                                // A non-property member is treated as a setter method whose second
                                // parameter is the value, as with a static attached-property
                                // setter that takes the target and the value.
                                type2 = methodInfo.GetParameters()[1].ParameterType;
                            }
                            // The member type must itself be a markup extension type to which this
                            // extension's type can be assigned.
                            if (!typeof(MarkupExtension).IsAssignableFrom(type2) || !type2.IsAssignableFrom(markupExtension.GetType()))
                            {
                                throw new XamlParseException(SR.Get(SRID.MarkupExtensionDynamicOrBindingOnClrProp, new object[]
                                {
                                    markupExtension.GetType().Name,
                                    memberInfo.Name,
                                    type.Name
                                }));
                            }
                        }
                    }
                    else if (!typeof(BindingBase).IsAssignableFrom(markupExtension.GetType()) || !typeof(Collection<BindingBase>).IsAssignableFrom(type))
                    {
                        // With no target property, the target object itself must be a collection
                        // of bindings, and the extension must be a binding.
                        throw new XamlParseException(SR.Get(SRID.MarkupExtensionDynamicOrBindingInCollection, new object[]
                        {
                            markupExtension.GetType().Name,
                            type.Name
                        }));
                    }
                }
            }
        }
    }
}
