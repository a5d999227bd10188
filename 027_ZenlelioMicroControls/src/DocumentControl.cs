using Zenlelio.Micro.App;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.UI.Configuration;
using Zenlelio.Micro.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using Zenlelio.Micro.Controls;
using System.Diagnostics;
using System.Windows.Automation.Peers;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// Interaction logic for DocumentControl.xaml
	/// </summary>
	public partial class DocumentControl : ContentControl, IDisposable
	{
		#region private members

		/// <summary>
		/// One PaneInfo shared by every pane's connector; its ViewOptionsArea is the template-wide
		/// options area, added to each tab.
		/// </summary>
		PaneInfo documentOptionsPaneInfo = new PaneInfo();
		Dictionary<string, TabItem> optionTabItems = new Dictionary<string, TabItem>();
		/// <summary>
		/// Parent of every per-pane connector; setting its Document to null on dispose releases the
		/// document at the top.
		/// </summary>
		private DocumentViewConnector masterDvc = new DocumentViewConnector();

		#endregion private members

		#region dependency properties

		public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register(
			"Document", 
			typeof(Object),
			typeof(DocumentControl), 
			new UIPropertyMetadata(null, Document_Changed));

		/// <summary>
		/// Registered with DocumentContainerControl as owner type, not DocumentControl.
		/// </summary>
		public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register(
			"IsLocked", 
			typeof(bool),
			typeof(DocumentContainerControl), 
			new UIPropertyMetadata(false));
			
		#endregion dependency properties
			
		public DocumentControl()
		{
			this.InitializeComponent();
		}

		~DocumentControl()
		{
			ZisTracer.WriteLine("DocumentControl finalized\n");
		}

		/// <summary>
		/// Casts without a null check, so this callback assumes the property lives only on
		/// DocumentControl.
		/// </summary>
		private static void Document_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DocumentControl control = d as DocumentControl;
			control.DocumentChanged();
		}

		public bool IsLocked
		{
			get { return (bool)GetValue(IsLockedProperty); }
			set { SetValue(IsLockedProperty, value); }
		}

		/// <summary>
		/// DocumentViewConnector of the currently selected pane
		/// </summary>
		public DocumentViewConnector CurrentDocumentOptions
		{
			get
			{
				DocumentViewConnector options = null;
				TabItem selectedItem = DocumentPanesTabControl.SelectedItem as TabItem;
				if (selectedItem != null)
				{
					options = selectedItem.DataContext as DocumentViewConnector;
				}
				return options;
			}
		}

		#region IDialogHandlerControl Members

		/// <summary>
		/// Document property, holding all information to be displayed in the dialog
		/// </summary>
		public Object Document
		{
			get { return GetValue(DocumentProperty); }
			set { SetValue(DocumentProperty, value); }
		}

		/// <summary>
		/// Rebuilds all tabs from the "Image" document window template each time Document changes;
		/// does nothing once disposed.
		/// </summary>
		private void DocumentChanged()
		{
			if (isDisposed)
				return;

			MeasTime meas = new MeasTime();

			UIConfiguration uiConfig = ZisApplication.Current.UIConfiguration;
			// Throws if the configuration has no "Image" template.
			UIDocumentWindowTemplate template = uiConfig.DocumentWindowTemplates["Image"];


			if (template.ViewOptionsArea != null)
			{
				documentOptionsPaneInfo.ViewOptionsArea = template.ViewOptionsArea;
			}
			

			// Old tabs get the same per-tab release that Dispose performs before they are dropped.
			ReleaseTabs();
			int tabCount = 0;

			masterDvc.Document = Document;

			// create panes in dialog to show image in
			foreach (UIDocumentPane pane in template.Panes)
			{
				DocumentViewConnector dvc = new DocumentViewConnector(masterDvc);
				dvc.Document = Document;
				ExtendedTabItem tabItem = new ExtendedTabItem();
				tabItem.DataContext = dvc;
				dvc.Source = pane.Source;

				// set viewer - this is to access the viewing functionality of each of the views
				IDocumentView docView = tabItem.Content as IDocumentView;
				if (docView != null)
				{
					dvc.Viewer = docView.Viewer;
				}
				tabItem.SetValue(DockPanel.DockProperty, Dock.Top);

				
				// set additional attributes to tab in order to determine visibility or selected behaviour
				if (pane.VisibilityBinding != null)
				{
					Binding visibilityBinding = new Binding();
					// The configured binding text is appended directly, so it must begin with a
					// separator such as "." to form a valid path.
					string visibilityPath = "Document.DataContext.Data" + pane.VisibilityBinding;
					visibilityBinding.Path = new PropertyPath(visibilityPath);

					BindingOperations.SetBinding(tabItem, UIElement.VisibilityProperty, visibilityBinding);
				}
				
				if (pane.SelectedBinding != null)
				{
					Binding selectedBinding = new Binding();
					string selectedPath = "Document.DataContext.Data" + pane.SelectedBinding;
					selectedBinding.Path = new PropertyPath(selectedPath);

					BindingOperations.SetBinding(tabItem, TabItem.IsSelectedProperty, selectedBinding);
				}

				// The template-wide options come before the pane's own options in each connector's
				// list.
				if (template.ViewOptionsArea != null)
				{
					dvc.OptionsPaneInfos.Add(documentOptionsPaneInfo);
				}

				// add options and header of document sources
				if (pane != null && pane.ViewOptionsArea != null)
				{
					UIViewOptionsArea optionsArea = pane.ViewOptionsArea;
					if (optionsArea != null)
					{
						PaneInfo info = new PaneInfo();
						info.ViewOptionsArea = optionsArea;
						dvc.OptionsPaneInfos.Add(info);
					}
				}


				// finally add the tab to the document control
				DocumentPanesTabControl.Items.Add(tabItem);
				tabItem.Header = pane.Header;

				// add image for the tab - this is your icon
				if (!string.IsNullOrEmpty(pane.IconSource))
				{
					DelayLoadControl imageContent = new DelayLoadControl(pane.IconSource);
					
					if (imageContent!= null)
					{
						imageContent.Height = 20;

						tabItem.Icon = imageContent;
					}
				}
				
				tabCount++;

			} // end for each pane in pane collection

			Trace.WriteLine(meas.StopMessage(1, "DocumentChanged"));

		} // end method DocumentChanged


		/// <summary>
		/// Pane content is created lazily from the connector's Source on first selection, then
		/// kept.
		/// </summary>
		private void PaneSelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			TabItem selectedItem = DocumentPanesTabControl.SelectedItem as TabItem;
			if (selectedItem != null)
			{
				if (selectedItem.Content == null)
				{
					DocumentViewConnector dvc = selectedItem.DataContext as DocumentViewConnector;
					if (dvc != null)
					{
						selectedItem.Content = Helpers.UIElementFromSource(dvc.Source);

						IDocumentView docView = selectedItem.Content as IDocumentView;
						if (docView != null)
						{
							dvc.Viewer = docView.Viewer;
						}
					}
				}
			}
			// Runs even when no tab is selected, so the collection then receives null options.
			UpdateDocumentOptions();
		} // end method PaneSelectionChanged


		/// <summary>
		/// pass the options of the selected pane to the document collection holding this control,
		/// or none if this control is hidden
		/// </summary>
		internal void UpdateDocumentOptions()
		{
			foreach (DocumentContainerCollection collection in ZisApplication.Current.DocumentManager.DocumentDisplay)
			{
				foreach (DocumentContainer container in collection)
				{
					if (container.DocumentControl != null && container.DocumentControl.Equals(this))
					{
						collection.DocumentOptions =
							this.Visibility == Visibility.Hidden ? null:
							this.CurrentDocumentOptions;
						return;
					}
				}
			}
		}

		bool isDisposed = false;

		/// <summary>
		/// Idempotent; the flag is set first so DocumentChanged triggered by clearing Document
		/// below returns early.
		/// </summary>
		public void Dispose()
		{
			if (!isDisposed)
			{
				isDisposed = true;
				//
				// first release all resources
				//
				if (optionTabItems != null)
				{
					optionTabItems.Clear();
				}

				// release document at the top
				if (masterDvc != null)
				{
					masterDvc.Document = null;
				}

				// release events
				DocumentPanesTabControl.SelectionChanged -= new SelectionChangedEventHandler(PaneSelectionChanged);

				ReleaseTabs();

				//
				// now release children attributes
				//
				Document = null;
			}
		}


		/// <summary>
		/// Releases each tab's content and connector, then removes the tabs.
		/// </summary>
		private void ReleaseTabs()
		{
			// Count is taken before the loop; items are only read here and cleared afterwards.
			int count = DocumentPanesTabControl.Items.Count;
			for (int i = 0; i < count; i++)
			{
				// for each tab item
				TabItem item = DocumentPanesTabControl.Items[i] as TabItem;
				if (item != null)
				{
					DocumentViewConnector dvc = item.DataContext as DocumentViewConnector;
					// Content is disposed before the connector is detached so children can
					// still reach it while disposing.
					DisposeChildren(item.Content as DependencyObject);
					item.DataContext = null;

					if (dvc != null)
					{
						dvc.Document = null;
						dvc.Viewer = null;
					}
				}
			}

			DocumentPanesTabControl.Items.Clear();
		}

		/// <summary>
		/// Walks the logical tree depth first, disposing every IDisposable child and then its
		/// descendants; a null root is ignored.
		/// </summary>
		public static void DisposeChildren(DependencyObject ctl)
		{
			if (ctl == null)
				return;
			
			foreach (object child in LogicalTreeHelper.GetChildren(ctl))
			{
				//
				// dispose resource
				//
				if (child is IDisposable)
				{
					(child as IDisposable).Dispose();
				}

				DependencyObject depObject = child as DependencyObject;
				if (depObject != null)
					DisposeChildren(depObject);
			}
		}


		#endregion
	} // end class DocumentControl
} // end namespace Zenlelio.Micro.Controls
