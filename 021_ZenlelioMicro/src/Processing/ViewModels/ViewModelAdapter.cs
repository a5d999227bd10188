/*
 * Presents an older parameter view model through IParametersViewModel, with copy and paste
 * forwarded to an optional helper. Create returns the IXPersistable subclass only when a
 * persistable object is given, so callers can check for that interface to find out whether the
 * parameters can be saved and loaded.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
	using Zenlelio.Micro.Reflection;
	using System;
	using System.ComponentModel;
	using Reflection;



	internal class ViewModelAdapter : IParametersViewModel, ICopyPaste, INotifyPropertyChanged
	{
		string activeFunctionControlSource;
		readonly object legacyViewModel;
		readonly ICopyPaste copyPasteHelper;

		private ViewModelAdapter(object legacyViewModel, ICopyPaste copyPasteHelper)
		{
			if (legacyViewModel == null)
			{
				throw new ArgumentNullException("legacyViewModel");
			}

			this.legacyViewModel = legacyViewModel;
			this.copyPasteHelper = copyPasteHelper;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string FunctionParametersControlSource {
			get {
				// Kept only for binding; a change event is raised only when the value actually
				// differs.
				return activeFunctionControlSource;
			}
			set {
				if (value != activeFunctionControlSource) {
					activeFunctionControlSource = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("FunctionParametersControlSource"));
					}
				}
			}
		}

		/// <summary>
		/// The view binds directly to the wrapped legacy object.
		/// </summary>
		public object FunctionParametersControlDataContext {
			get {
				return legacyViewModel;
			}
		}

		[NotNull]
		public static ViewModelAdapter Create(
			[NotNull] object legacyViewModel, [CanBeNull] ICopyPaste copyPasteHelper, [CanBeNull] IXPersistable persistable)
		{
			// Without a persistable object, the plain adapter is returned, and it does not
			// implement IXPersistable.
			if (persistable == null)
			{
				return new ViewModelAdapter(legacyViewModel, copyPasteHelper);
			}

			return new PersistableViewModelAdapter(legacyViewModel, copyPasteHelper, persistable);
		}

		public bool CanCopy {
			get {
				// Copying is unavailable when there is no helper.
				return copyPasteHelper != null && copyPasteHelper.CanCopy;
			}
		}

		public bool CanPaste {
			get {
				return copyPasteHelper != null && copyPasteHelper.CanPaste;
			}
		}

		public void Copy()
		{
			// Copy and Paste do nothing when they are not allowed, rather than throwing.
			if (CanCopy)
			{
				copyPasteHelper.Copy();
			}
		}

		public void Paste()
		{
			if (CanPaste)
			{
				copyPasteHelper.Paste();
			}
		}

		/// <summary>
		/// Saving and loading are passed straight to the persistable object given to Create.
		/// </summary>
		sealed class PersistableViewModelAdapter : ViewModelAdapter, IXPersistable
		{
			readonly IXPersistable persistable;

			public PersistableViewModelAdapter(
				object legacyViewModel, ICopyPaste copyPasteHelper, IXPersistable persistable)
				: base(legacyViewModel, copyPasteHelper)
			{
				if (persistable == null)
				{
					throw new ArgumentNullException("persistable");
				}

				this.persistable = persistable;
			}

			public void LoadFromXml(IXStorage st)
			{
				persistable.LoadFromXml(st);
			}

			public void SaveToXml(IXStorage st)
			{
				persistable.SaveToXml(st);
			}
		}
	}
}
