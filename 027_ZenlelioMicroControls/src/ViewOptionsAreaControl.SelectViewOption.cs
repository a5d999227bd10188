/*
 * The view options area listens to the container whose options it shows (its DataContextHook, the
 * selected DocumentContainer of a document pane): when that container asks to show one of its view
 * options (DocumentContainer.TrySelectViewOption, e.g. the tiles definition's "Carrier"), the item
 * of that key is checked, so that it is shown, and the group of an advanced item is put into
 * advanced mode, without which such an item stays hidden.
 */
using System.Windows;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.UI.Configuration;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

namespace Zenlelio.Micro.CoreControls
{
	public partial class ViewOptionsAreaControl
	{
		/// <summary>
		/// The container whose requests are followed: the current DataContextHook when it is one.
		/// </summary>
		private DocumentContainer selectRequestSource;

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (e.Property == DataContextHookProperty)
			{
				if (this.selectRequestSource != null)
					this.selectRequestSource.SelectViewOptionRequested -= OnSelectViewOptionRequested;

				this.selectRequestSource = e.NewValue as DocumentContainer;
				if (this.selectRequestSource != null)
					this.selectRequestSource.SelectViewOptionRequested += OnSelectViewOptionRequested;
			}
		}

		private void OnSelectViewOptionRequested(object sender, SelectViewOptionRequestedEventArgs e)
		{
			if (string.IsNullOrEmpty(e.ViewOptionId))
				return;

			foreach (object groupItem in this.Items)
			{
				ViewOptionsGroupControl groupControl = groupItem as ViewOptionsGroupControl;
				if (groupControl == null)
					continue;

				foreach (object item in groupControl.Items)
				{
					ViewOptionsItemControl itemControl = item as ViewOptionsItemControl;
					if (itemControl == null)
						continue;

					// Keys are compared as ApplySatusString compares them: the data item's Key,
					// else the header, without regard to case.
					UIViewOptionsItem itemSource = itemControl.DataContext as UIViewOptionsItem;
					string key = itemSource != null ? itemSource.Key : itemControl.Header as string;
					if (string.Compare(key, e.ViewOptionId, true) != 0)
						continue;

					if (itemSource != null && itemSource.IsAdvancedContent)
						groupControl.SetValue(AdvancedContainer.ShowAdvancedModeProperty, true);

					itemControl.IsChecked = true;
					return;
				}
			}
		}
	}
}
