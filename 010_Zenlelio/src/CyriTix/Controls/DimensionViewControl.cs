/*
 * Wraps a dimension navigator as a user control whose buttons run routed commands through
 * ApplicationCommandManager. The host can show or hide the play and get-view buttons through two
 * boolean dependency properties. When a bound value is written back to its source, the control
 * reports this as its own CurrentChanged routed event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Application;


namespace CyriTix.Controls
{
	public partial class DimensionViewControl : UserControl
	{
		/// <summary>
		/// Direct routing means only handlers attached to this control itself receive
		/// CurrentChanged; it does not bubble to ancestors.
		/// </summary>
		public static readonly RoutedEvent CurrentChangedEvent = EventManager.RegisterRoutedEvent( "CurrentChanged", RoutingStrategy.Direct, typeof( RoutedEventHandler ), typeof( DimensionViewControl ) );
		/// <summary>
		/// By default the play button is offered and the get-view button is not.
		/// </summary>
		public static readonly DependencyProperty IsPlayButtonAvailableProperty = DependencyProperty.Register( "IsPlayButtonAvailable", typeof( bool ), typeof( DimensionViewControl ), new FrameworkPropertyMetadata( true ) );
		public static readonly DependencyProperty IsGetViewButtonAvailableProperty = DependencyProperty.Register( "IsGetViewButtonAvailable", typeof(bool), typeof(DimensionViewControl), new FrameworkPropertyMetadata( false ) );

		public DimensionViewControl()
		{
			this.InitializeComponent();
		}

		public event RoutedEventHandler CurrentChanged
		{
			add { this.AddHandler( DimensionViewControl.CurrentChangedEvent, value ); }
			remove { this.RemoveHandler( DimensionViewControl.CurrentChangedEvent, value ); }
		}

		public bool IsPlayButtonAvailable
		{
			get { return (bool)this.GetValue( DimensionViewControl.IsPlayButtonAvailableProperty ); }
			set { this.SetValue( DimensionViewControl.IsPlayButtonAvailableProperty, value ); }
		}

		public bool IsGetViewButtonAvailable
		{
			get { return (bool)this.GetValue( DimensionViewControl.IsGetViewButtonAvailableProperty ); }
			set { this.SetValue( DimensionViewControl.IsGetViewButtonAvailableProperty, value ); }
		}

		/// <summary>
		/// Both command handlers pass the sender and arguments straight to
		/// ApplicationCommandManager, so routing and availability are decided there.
		/// </summary>
		protected void RoutedCommandExecuted( object sender, ExecutedRoutedEventArgs e )
		{
			ApplicationCommandManager.InvokeRoutedCommand( sender, e );
		}

		protected void RoutedCommandCanExecute( object sender, CanExecuteRoutedEventArgs e )
		{
			ApplicationCommandManager.CanInvokeRoutedCommand( sender, e );
		}

		/// <summary>
		/// WPF raises SourceUpdated only for bindings that set NotifyOnSourceUpdated. It fires
		/// after a target-to-source write, so CurrentChanged follows edits made through the control
		/// rather than source-side changes.
		/// </summary>
		private void Current_SourceUpdated( object sender, DataTransferEventArgs e )
		{
			this.RaiseEvent( new RoutedEventArgs( DimensionViewControl.CurrentChangedEvent, this ) );
		}
	}
}
