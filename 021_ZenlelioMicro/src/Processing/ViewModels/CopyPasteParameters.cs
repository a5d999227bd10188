/*
 * Copies a function view model's stored parameters to the clipboard as text and pastes them back
 * only when the clipboard XML matches the current function. CanPaste and Paste both go through
 * CanPasteImpl, which tests for a match and also locates the matching node. Because of this, Paste
 * restores parameters only when the same check that enables pasting succeeds.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
	using System.Linq;
	using System.Windows;
	using System.Xml;

	using Zenlelio.Micro.Diagnostics;
	using Zenlelio.Micro.Utilities;

	using Clipboard = System.Windows.Clipboard;

	internal class CopyPasteParameters : ICopyPaste
	{
		#region Fields

		private readonly FunctionViewModel functionViewModel;

		#endregion

		#region Constructors and Destructors

		public CopyPasteParameters(FunctionViewModel functionViewModel)
		{
			this.functionViewModel = functionViewModel;
		}

		#endregion

		#region Public Properties

		public bool CanCopy
		{
			get
			{
				return this.FunctionViewModel != null && this.FunctionViewModel.Function != null;
			}
		}

		public bool CanPaste
		{
			get
			{
				IXStorage storage;
				// Only the yes/no result is used here; Paste runs the lookup again itself.
				return this.CanPasteImpl(out storage);
			}
		}

		#endregion

		#region Properties

		private FunctionViewModel FunctionViewModel
		{
			get
			{
				return this.functionViewModel;
			}
		}

		#endregion

		#region Public Methods and Operators

		public void Copy()
		{
			IXStorage storage = this.FunctionViewModel.StoreFunctionParameters();

			// ReSharper disable once AccessToStaticMemberViaDerivedType
			Clipboard.SetText(storage.ToString());
		}

		public void Paste()
		{
			// ReSharper disable once UseImplicitlyTypedVariableInBuiltInTypes
			IXStorage storage;
			if (this.CanPasteImpl(out storage))
			{
				// The matched node is either a wrapper with a FunctionParameters child or the
				// parameter node itself, so the node itself is used when no such child exists.
				IXStorage functionParameters = storage.GetElement("FunctionParameters") ?? storage;

				this.FunctionViewModel.RestoreFunctionProperties(null, null, functionParameters);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Accepts clipboard XML in three forms, tried in order. First, a root whose Function
		/// attribute equals the key. Second, a root whose element name is the encoded key. Third,
		/// child elements with that name. Returns false when there is no function or no readable
		/// XML.
		/// </summary>
		private bool CanPasteImpl(out IXStorage storage)
		{
			FunctionBase function = this.FunctionViewModel == null ? null : this.FunctionViewModel.Function;
			if (function == null)
			{
				storage = null;
				return false;
			}

			storage = ClipboardHelper.GetXml();
			if (storage == null)
			{
				return false;
			}

			if (storage.GetAttributeValue("Function", null) == function.Key)
			{
				return true;
			}

			// Spaces are removed before XML-name encoding, e.g. key "Cell Count" gives node name
			// "CellCount".
			string nodeName = XmlConvert.EncodeName(function.Key.Replace(" ", string.Empty));
			if (storage.Name == nodeName)
			{
				return true;
			}

			// Search children
			// ReSharper disable once PossibleMultipleEnumeration

			// ReSharper disable once PossibleMultipleEnumeration
			IXStorage[] elements = storage.GetElements(nodeName);
			if (elements.Length > 0)
			{
				// With several matching children the last one wins and replaces the root as the
				// result.
				storage = elements.Last();
				return true;
			}

			return false;
		}

		#endregion
	}
}
