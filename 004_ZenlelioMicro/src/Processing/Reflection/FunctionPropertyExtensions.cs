/*
 * Classifies function properties by testing their Category bit flags against fixed masks, and
 * moves property values between a property and XML storage. Each predicate ANDs the category with
 * a mask and reports any overlap, so a property whose category carries several flags can pass more
 * than one test. LoadFromXmlChild and SaveToXmlChild share one naming rule, the XML-encoded
 * property name. They also share one split: types implementing IXPersistable read or write their
 * own element data, and every other type goes through its TypeDescriptor converter as an
 * invariant-culture string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.ComponentModel;

namespace Zenlelio.Micro.Processing.Reflection {
	public static class FunctionPropertyExtensions {

		/// <summary>
		/// A mask passes when any one of its flags is set, not all of them; for example, a category
		/// of PrimaryIn alone passes IsInput, IsPrimaryInput and IsInputOrOutputDocument, but fails
		/// IsInputImage.
		/// </summary>
		private const global::Zenlelio.Micro.Reflection.FunctionPropertyCategories InputFlags = global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.ImageIn | global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.PrimaryIn | global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.TableIn;
		private const global::Zenlelio.Micro.Reflection.FunctionPropertyCategories InputImageFlags = global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.ImageIn;
		private const global::Zenlelio.Micro.Reflection.FunctionPropertyCategories InputTableFlags = global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.TableIn;
		private const global::Zenlelio.Micro.Reflection.FunctionPropertyCategories OutputFlags = global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.ImageOut | global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.PrimaryOut | global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.TableOut;
		private const global::Zenlelio.Micro.Reflection.FunctionPropertyCategories OutputImageFlags = global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.ImageOut;
		private const global::Zenlelio.Micro.Reflection.FunctionPropertyCategories OutputTableFlags = global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.TableOut;
		private const global::Zenlelio.Micro.Reflection.FunctionPropertyCategories PrimaryInputFlags = global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.PrimaryIn;
		private const global::Zenlelio.Micro.Reflection.FunctionPropertyCategories PrimaryOutputFlags = global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.PrimaryOut;
		private const global::Zenlelio.Micro.Reflection.FunctionPropertyCategories ImageFlags = global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.ImageIn | global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.ImageOut;
		private const global::Zenlelio.Micro.Reflection.FunctionPropertyCategories TableFlags = global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.TableIn | global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.TableOut;
		/// <summary>
		/// Covers every in and out flag for image, table and primary, but neither Parameter nor
		/// MultichannelParameter, so a plain setting never counts as a document.
		/// </summary>
		private const global::Zenlelio.Micro.Reflection.FunctionPropertyCategories DocumentFlags = global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.ImageIn | global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.ImageOut | global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.TableIn | global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.TableOut | global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.PrimaryIn | global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.PrimaryOut;

		public static bool IsInput(this IFunctionProperty prop) {
			return (prop.Category & InputFlags) != 0;
		}

		public static bool IsInputImage(this IFunctionProperty prop) {
			return (prop.Category & InputImageFlags) != 0;
		}

		public static bool IsInputTable(this IFunctionProperty prop) {
			return (prop.Category & InputTableFlags) != 0;
		}

		public static bool IsOutput(this IFunctionProperty prop) {
			return (prop.Category & OutputFlags) != 0;
		}

		public static bool IsOutputImage(this IFunctionProperty prop) {
			return (prop.Category & OutputImageFlags) != 0;
		}

		public static bool IsOutputTable(this IFunctionProperty prop) {
			return (prop.Category & OutputTableFlags) != 0;
		}

		public static bool IsPrimaryInput(this IFunctionProperty prop) {
			return (prop.Category & PrimaryInputFlags) != 0;
		}

		public static bool IsPrimaryOutput(this IFunctionProperty prop) {
			return (prop.Category & PrimaryOutputFlags) != 0;
		}

		public static bool IsTable(this IFunctionProperty prop) {
			return (prop.Category & TableFlags) != 0;
		}

		public static bool IsImage(this IFunctionProperty prop) {
			return (prop.Category & ImageFlags) != 0;
		}

		public static bool IsInputOrOutputDocument(this IFunctionProperty prop) {
			return (prop.Category & DocumentFlags) != 0;
		}

		public static bool IsParameter(this IFunctionProperty prop) {
			return (prop.Category & global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.Parameter) != 0;
		}

		public static bool IsMultichannelParameter(this IFunctionProperty prop) {
			return (prop.Category & global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.MultichannelParameter) != 0;
		}

		/// <summary>
		/// True only when Parameter is set and MultichannelParameter is clear; a category carrying
		/// MultichannelParameter without Parameter fails this test yet still passes
		/// IsMultichannelParameter.
		/// </summary>
		public static bool IsNonMultichannelParameter(this IFunctionProperty prop) {
			return (prop.Category & global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.Parameter) != 0 && ((prop.Category & global::Zenlelio.Micro.Reflection.FunctionPropertyCategories.MultichannelParameter) == 0);
		}

		/// <summary>
		/// Both conditions must hold: a property marked Visible still counts as hidden while its
		/// ShowAll mode is NewlyCreated.
		/// </summary>
		public static bool IsVisible(this IFunctionProperty prop) {
			return prop.Metadata.Visibility == global::System.Windows.Visibility.Visible && prop.Metadata.ShowAll != global::Zenlelio.Micro.ShowAllMode.NewlyCreated;
		}

		public static void LoadFromXmlChild(this IFunctionProperty item, global::Zenlelio.Micro.IXStorage storage) {
			// Encoding turns the property name into a legal XML element name; SaveToXmlChild
			// applies the same encoding, so the two methods look up the same element.
			var name = System.Xml.XmlConvert.EncodeName(item.Name);
			if (typeof(global::Zenlelio.Micro.IXPersistable).IsAssignableFrom(item.PropertyType)) {
				// A writable property has its current object loaded and then assigned back, so the
				// property setter runs afterwards; a read-only property only has its existing
				// object filled in.
				if (item.CanWrite) {
					var t = item.Value;
					storage.LoadElementData(name, (global::Zenlelio.Micro.IXPersistable)t);
					item.Value = t;
				} else {
					storage.LoadElementData(name, (global::Zenlelio.Micro.IXPersistable)item.Value);
				}
			} else {
				// The null default means an absent element leaves the property's current value
				// untouched.
				var serializedValue = storage.GetElementValue(name, null);
				if (serializedValue != null) {
					var converter = System.ComponentModel.TypeDescriptor.GetConverter(item.PropertyType);
					// Text the converter rejects is logged as a warning instead of thrown, and the
					// property keeps its previous value, so one bad element does not stop the rest
					// of a load.
					if (converter.IsValid(serializedValue)) {
						item.Value = converter.ConvertFromInvariantString(serializedValue);
					} else {
						var msg = string.Format(CultureInfo.InvariantCulture, "Failed to load {0} from {1} ({2})", item, serializedValue, storage);
						global::Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(FunctionPropertyExtensions)).Warn(msg);
					}
				}
			}
		}

		public static void SaveToXmlChild(this IFunctionProperty item, global::Zenlelio.Micro.IXStorage storage) {
			// A null value writes no element at all, so a later load finds nothing and leaves that
			// property as it was.
			if (item.Value == null) {
				return;
			}
			var name = System.Xml.XmlConvert.EncodeName(item.Name);
			if (typeof(global::Zenlelio.Micro.IXPersistable).IsAssignableFrom(item.PropertyType)) {
				storage.SaveElementData(name, (global::Zenlelio.Micro.IXPersistable)item.Value);
			} else {
				var converter = TypeDescriptor.GetConverter(item.PropertyType);
				// Invariant conversion of a bool gives "True" or "False"; lowercasing stores
				// "true" or "false" instead.
				if (converter is BooleanConverter) {
					storage.SetElementValue(name, converter.ConvertToInvariantString(item.Value).ToLowerInvariant());
				} else {
					storage.SetElementValue(name, converter.ConvertToInvariantString(item.Value));
				}
			}
		}
	}
}
