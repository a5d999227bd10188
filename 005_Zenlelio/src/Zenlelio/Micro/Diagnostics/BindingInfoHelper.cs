/*
 * Collects diagnostic records of the WPF data bindings set on an element tree.
 * GetBindingInfosRecursive descends through Panel children, ContentControl content or ItemsControl
 * item containers, adding 1 to the level until maxLevel is passed. At each visited object it
 * appends the output of GetBindingInfos, which scans the object's local values for
 * BindingExpressions and records the control type and name, property, binding path, and current
 * value read through reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Zenlelio.Micro.Diagnostics
{
	[DebuggerDisplay("{Level}  {ControlType.Name}: {ControlName}, {PropertyName}, {BindingPath.Path}, {BindingDataType.Name} {SampleContent}")]
	public class BindingInfo
	{
		/// <summary>
		/// Depth at which the binding was found, counted from the level the caller starts with.
		/// </summary>
		public int Level { get; set; }

		public Type ControlType { get; set; }

		public string ControlName { get; set; }

		public string PropertyName { get; set; }

		public PropertyPath BindingPath { get; set; }

		/// <summary>
		/// Runtime type of the current property value, or typeof(string) when that value is null.
		/// </summary>
		public Type BindingDataType { get; set; }

		public string SampleContent { get; set; }
	}

	public static class BindingInfoHelper
	{
		public static List<BindingInfo> GetBindingInfos(DependencyObject element, int level)
		{
			List<BindingInfo> list = new List<BindingInfo>();

			if (element != null)
			{
				LocalValueEnumerator localValueEnumerator = element.GetLocalValueEnumerator();

				while (localValueEnumerator.MoveNext())
				{
					LocalValueEntry entry = localValueEnumerator.Current;

					if (BindingOperations.IsDataBound(element, entry.Property))
					{
						Binding binding = null;

						// MultiBinding and PriorityBinding expressions are not BindingExpression
						// instances, so the cast yields null and those bindings are skipped.
						BindingExpression be = (entry.Value as BindingExpression);

						if (be != null)
						{
							binding = be.ParentBinding;
						}

						if (binding != null)
						{
							var contentControl = element as Control;

							// Only Control instances supply a Name; other elements are recorded
							// with an empty name.
							string contentControlName = string.Empty;

							if (contentControl != null)
							{
								contentControlName = contentControl.Name;
							}

							// The value is read through the CLR property whose name matches the
							// dependency property, so properties without such a wrapper (for
							// example attached properties) are skipped.
							var pi = element.GetType().GetProperty(entry.Property.Name);

							if (pi != null)
							{
								var value = pi.GetValue(element,null);

								list.Add(new BindingInfo
								{
									BindingPath = binding.Path,
									PropertyName = entry.Property.Name,
									ControlType = element.GetType(),
									Level = level,
									ControlName = contentControlName,
									BindingDataType = value!=null?value.GetType():typeof(string),
									SampleContent = value!=null?value.ToString():string.Empty
								});
							}
						}
					}
				}
			}

			return list;
		}

		public static List<BindingInfo> GetBindingInfosRecursive(object control, int level, int maxLevel)
		{
			// With level 0 and maxLevel 2, objects at depths 0 to 2 are scanned, and calls for
			// their children at depth 3 return empty lists.
			if (level > maxLevel)
			{
				return new List<BindingInfo>();
			}

			List<BindingInfo> list = new List<BindingInfo>();

			if (control is Panel)
			{
				Panel panel = control as Panel;

				foreach (UIElement element in panel.Children)
				{
					list.AddRange(GetBindingInfosRecursive(element, level + 1, maxLevel));
				}
			}
			else if (control is ContentControl)
			{
				ContentControl contentControl = control as ContentControl;
				// Content that is not a DependencyObject becomes null, and a null control matches
				// no branch and returns an empty list.
				list.AddRange(GetBindingInfosRecursive(contentControl.Content as DependencyObject, level + 1, maxLevel));
			}
			else if (control is ItemsControl)
			{
				ItemsControl itemsControl = control as ItemsControl;
				foreach (object o in itemsControl.Items)
				{
					// Items without a generated container, such as virtualized ones, give null
					// here and contribute nothing.
					var container = itemsControl.ItemContainerGenerator.ContainerFromItem(o);

					list.AddRange(GetBindingInfosRecursive(container, level + 1, maxLevel));
				}
			}

			// The object's own bindings are appended after those of its descendants, tagged with
			// the current level.
			DependencyObject control2 = control as DependencyObject;

			if (control2 != null)
			{
				list.AddRange(GetBindingInfos(control2, level));
			}

			return list;
		}

		public static void ShowDebugInfo(List<BindingInfo> infos)
		{
			foreach (BindingInfo info in infos)
			{}
		}


	
	}
}
