/*
 * A button opens a popup list of dimensions. Picking one item writes its text onto the button,
 * closes the popup and passes the list's selection event on to SelectionChanged subscribers. The
 * list takes its items from ItemsSource only when the control loads, through a binding to the
 * collection present at that moment. Moving focus off the button also closes the popup.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Processing.Controls
{
	/// <summary>
	/// Interaktionslogik für AutomaticDimensionPopup.xaml
	/// </summary>
	public partial class AutomaticDimensionPopup : ExtendedUserControl, INotifyPropertyChanged
	{
		#region Fields (4)

		/// <summary>
		/// Registered with no default value, so ItemsSource stays null until it is set.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
			"ItemsSource",
			typeof(IEnumerable),
			typeof(AutomaticDimensionPopup),
			new FrameworkPropertyMetadata());

		#endregion Fields

		#region Properties (2)

		public IEnumerable ItemsSource
		{
			get
			{
				return (IEnumerable)GetValue( AutomaticDimensionPopup.ItemsSourceProperty );
			}
			set
			{
				// The property-changed notification fires only through this CLR wrapper; values
				// set by a binding or by calling SetValue directly skip it.
				SetValue( AutomaticDimensionPopup.ItemsSourceProperty, value );
				OnPropertyChanged( "ItemsSource" );
			}

		}

		#endregion Properties

		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="AutomaticDimensionPopup"/> class.
		/// </summary>
		public AutomaticDimensionPopup()
		{
			InitializeComponent();
		}

		#endregion Constructors

		#region EventHandling (5)

		/// <summary>
		/// Handles the SelectionChanged event of the dimensionList control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void dimensionList_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// Acts only when exactly one item is added. A cleared selection (no added items) or a
			// change that adds several items leaves the button text and popup untouched and raises
			// nothing. For example, clicking a single entry adds one item, so its ToString text
			// appears on the button.
			if ( e.AddedItems.Count == 1 )
			{
				dimensionButton.Content = e.AddedItems[0].ToString();
				dimensionPopup.IsOpen = false;
				// The list's own event args are passed on, so subscribers see its AddedItems and
				// RemovedItems with this control as sender.
				OnSelectionChanged( e );
			}
		}

		/// <summary>
		/// Handles the Click event of the dimensionButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void dimensionButton_Click( object sender, RoutedEventArgs e )
		{
			// This only opens the popup; it closes after a single pick in the list or when the
			// button loses focus.
			this.dimensionPopup.IsOpen = true;
		}

		/// <summary>
		/// Private backing delegate behind the public add and remove accessors; OnSelectionChanged
		/// invokes it directly.
		/// </summary>
		private event EventHandler<SelectionChangedEventArgs> selectionChanged;
		public event EventHandler<SelectionChangedEventArgs> SelectionChanged
		{
			add { selectionChanged += value; }
			remove { selectionChanged -= value; }
		}

		private event PropertyChangedEventHandler propertyChanged;
		/// <summary>
		/// Raised only by OnPropertyChanged, which only the ItemsSource wrapper setter calls.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add { propertyChanged += value; }
			remove { propertyChanged -= value; }
		}

		/// <summary>
		/// Called when [selection changed].
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void OnSelectionChanged( SelectionChangedEventArgs e )
		{
			if ( selectionChanged != null )
			{
				selectionChanged( this, e );
			}
		}

		private void ExtendedUserControl_Loaded( object sender, RoutedEventArgs e )
		{
			Binding itembind = new Binding();
			// The Source is the ItemsSource value read at load time. Assigning a new collection
			// later does not rebind the list, though changes inside a collection that reports them
			// still show. A null value leaves the list empty.
			itembind.Source = this.ItemsSource;

			this.dimensionList.SetBinding( ListBox.ItemsSourceProperty, itembind );
		}

		/// <summary>
		/// Called when [property changed].
		/// </summary>
		/// <param name="property">The property.</param>
		private void OnPropertyChanged( string property )
		{
			if ( propertyChanged != null )
			{
				propertyChanged( this, new PropertyChangedEventArgs( property ) );
			}
		}

		private void dimensionButton_LostFocus( object sender, RoutedEventArgs e )
		{
			this.dimensionPopup.IsOpen = false;
		}

		#endregion EventHandling
	}
}
