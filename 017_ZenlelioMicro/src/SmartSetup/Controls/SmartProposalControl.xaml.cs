/*
 * Exposes a caption, a selection flag and a SmartProposal as dependency properties of a proposal
 * card whose markup stacks a radio button, two grids and signal, crosstalk and speed bar charts.
 * The three properties are registered in the static constructor and stored in the readonly fields
 * declared at the end of the class.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.SmartSetup.Controls
{
	/// <summary>
	/// Interaction logic for SmartProposalControl.xaml
	/// </summary>
	public partial class SmartProposalControl : ExtendedUserControl
	{
		#region CONSTRUCTION

		/// <summary>
		/// The readonly fields have no initializers, so this constructor is the only place they are
		/// assigned, before any instance reads them.
		/// </summary>
		static SmartProposalControl()
		{
			// When nothing sets Caption, it reads as the text "Caption".
			CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(SmartProposalControl),
			new FrameworkPropertyMetadata("Caption", new PropertyChangedCallback(OnCaptionChanged)));

			// BindsTwoWayByDefault makes a binding to IsSelected write changes back to its source
			// without an explicit Mode.
			IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(SmartProposalControl),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnIsSelectedChanged)));

			ProposalProperty = DependencyProperty.Register("Proposal", typeof(SmartProposal), typeof(SmartProposalControl),
			new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnProposalChanged)));
		}

		public SmartProposalControl()
		{
			InitializeComponent();
		}

		#endregion
		#region PROPERTIES

		public string Caption
		{
			get { return (string)GetValue(CaptionProperty); }
			set { SetValue(CaptionProperty, value); }
		}

		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		public SmartProposal Proposal
		{
			get { return (SmartProposal)GetValue(ProposalProperty); }
			set { SetValue(ProposalProperty, value); }
		}
		
		#endregion
		#region METHODS
		#endregion
		#region DEPENDENCY PROPERTIES

		public static readonly DependencyProperty CaptionProperty;
		public static readonly DependencyProperty IsSelectedProperty;
		public static readonly DependencyProperty ProposalProperty;

		private static void OnCaptionChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SmartProposalControl concreteObject = o as SmartProposalControl;
			if (concreteObject == null)
				return;

			String value = (String)e.NewValue;
		}

		private static void OnIsSelectedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SmartProposalControl concreteObject = o as SmartProposalControl;
			if (concreteObject == null)
				return;

			Boolean value = (Boolean)e.NewValue;
		}

		private static void OnProposalChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SmartProposalControl concreteObject = o as SmartProposalControl;
			if (concreteObject == null)
				return;

			SmartProposal value = (SmartProposal)e.NewValue;
		}

		#endregion
	}
}
