/*
 * Builds the image calculator's formula text and keeps the view model in step with it. Every text
 * change goes to UpdateBuffer and every caret move goes to InsertIndex, so the view model always
 * holds the latest formula and insertion point. The Functions button opens a popup holding an
 * ImageCalculatorOperandsControl. The popup is built on first use. Picking a function there closes
 * the popup, inserts "Name()" at the remembered position and puts the caret inside the brackets.
 * Closing the popup by any route hands focus back to the formula box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing.ViewModels;


namespace Zenlelio.Micro.Processing.Controls
{
	public partial class ImageCalculatorControl
	{
		#region // Private Member
		#region :::: Control-Referenzen::::
		/// <summary>
		/// Created on the first Functions click and reused after that. It is null until then, which
		/// every popup handler checks.
		/// </summary>
		private ElementPopup operandSelectPopup = null;
		#endregion

		#region  :::: Andere Objekt-Referenzen ::::
		/// <summary>
		/// Set only when the DataContext is exactly an ImageCalculatorViewModel. While it is null,
		/// text and caret changes are not forwarded and the popup gets no function list.
		/// </summary>
		private ImageCalculatorViewModel imageCalculatorViewModel = null;
		#endregion 
		#endregion

		#region // Constructor
		public ImageCalculatorControl()
		{
			InitializeComponent();
		}
		#endregion


		#region // Event Handler:
		#region  :::: Selber feuernd :::
		#endregion

		#region :::: KeyEvents ::::
		#endregion
		
		#region -=( Eigene Controls )=-
		#region :::: Gemeinsame Events ::::
		private void ImageCalculatorControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The types must match exactly, so a context of a type derived from the view model is
			// not taken.
			if (DataContext != null && DataContext.GetType() == typeof(ImageCalculatorViewModel))
			{
				imageCalculatorViewModel = DataContext as ImageCalculatorViewModel;
			}
		}

		private void FormulaTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (imageCalculatorViewModel != null)
			{
				// This also runs when the text is set from code, as the function insert does, so
				// the view model sees those edits too.
				string formula = (sender as TextBox).Text;
				imageCalculatorViewModel.UpdateBuffer(formula);
			}
		}

		private void btnFunctions_Click(object sender, RoutedEventArgs e)
		{
			var senderControl = sender as FrameworkElement;
			if (senderControl == null)
			{
				return;
			}

			// Handlers are attached only inside this block, once, so repeated clicks do not stack
			// subscriptions.
			if(operandSelectPopup == null)
			{
				operandSelectPopup = new ElementPopup();
				operandSelectPopup.Closed += OnOperandSelectPopupClosed;
				operandSelectPopup.Name = "OperandSelectionPopup";
				operandSelectPopup.Uid = "OperandSelection_PopupUid";
				operandSelectPopup.IsFloatable = false;
				operandSelectPopup.StaysOpen = false;
				operandSelectPopup.AdvancedModeVisibility = Visibility.Collapsed;
				operandSelectPopup.LostFocus += popup_LostFocus;
				operandSelectPopup.KeyUp += popup_KeyUp;

				// The button shares the popup's dismiss handlers, so pressing Escape or leaving
				// the button also closes the popup.
				this.btnFunctions.LostFocus += popup_LostFocus;
				this.btnFunctions.KeyUp += popup_KeyUp;

				if (imageCalculatorViewModel != null)
				{
					ImageCalculatorOperandsControl operandControl = new ImageCalculatorOperandsControl();
					operandControl.Uid = "ImageCalculator_OperandsUid";
					operandControl.DataContext = imageCalculatorViewModel;
					operandControl.SelectedOperandChanged += operandControl_SelectedOperandChanged;
					operandSelectPopup.Content = operandControl;
				}
			}

			// A second click while the popup is open leaves it as it is.
			if (operandSelectPopup.IsOpen)
			{
				return;
			}
			operandSelectPopup.Tag = senderControl.Tag;
			operandSelectPopup.PlacementTarget = sender as UIElement;
			operandSelectPopup.IsOpen = true;
		}

		void operandControl_SelectedOperandChanged(object sender, EventArgs e)
		{
			if (operandSelectPopup == null)
			{
				return;
			}

			operandSelectPopup.IsOpen = false;
			var operandControl = operandSelectPopup.Content as ImageCalculatorOperandsControl;
			if (operandControl == null)
			{
				return;
			}

			// Brackets are appended to the picked name, so "Sqrt" becomes "Sqrt()".
			var selectedOp = operandControl.SelectedOperand + "()";

			string formulaTxt = FormulaTextBox.Text;

			int insertIdx = 0;
			if(imageCalculatorViewModel != null)
			{
				insertIdx = Math.Min(imageCalculatorViewModel.InsertIndex, formulaTxt.Length);
			}
			int selLenght = FormulaTextBox.SelectionLength;
			// A caret at 0 with no selection counts as no chosen place, so the call is appended at
			// the end: "a+b" becomes "a+bSqrt()". When text is selected, the call replaces the
			// selection instead.
			if (insertIdx == 0 && selLenght == 0 && formulaTxt.Length > 0)
			{
				FormulaTextBox.Text = formulaTxt.Insert(formulaTxt.Length, selectedOp);
				insertIdx = formulaTxt.Length;
			}
			else if(insertIdx == 0 && selLenght == 0 && formulaTxt.Length == 0)
			{
				FormulaTextBox.Text = formulaTxt.Insert(0, selectedOp);
			}
			else if (insertIdx != 0 && selLenght == 0)
			{
				FormulaTextBox.Text = formulaTxt.Insert(insertIdx, selectedOp);
			}
			else if (selLenght > 0)
			{
				int selStart = FormulaTextBox.SelectionStart;
				FormulaTextBox.Text = formulaTxt.Remove(selStart, selLenght).Insert(selStart, selectedOp);
			}

			FormulaTextBox.Text += " ";

			// Puts the caret just before the closing bracket. For "a+bSqrt() " appended at 3,
			// IndexOf finds 3, and 3 plus 6 minus 1 gives 8, so arguments can be typed straight
			// in.
			FormulaTextBox.SelectionStart = FormulaTextBox.Text.IndexOf(selectedOp, insertIdx) + selectedOp.Length - 1;
		}

		private void popup_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (operandSelectPopup == null)
			{
				return;
			}

			if (e.Key == System.Windows.Input.Key.Escape && operandSelectPopup.IsOpen)
			{
				operandSelectPopup.IsOpen = false;
			}
		}

		private void popup_LostFocus(object sender, RoutedEventArgs e)
		{
			if (operandSelectPopup == null || operandSelectPopup.Content == null)
			{
				return;
			}

			// The popup stays open while focus or the mouse is still inside the list, so moving
			// from the button into the popup does not close it.
			if (!operandSelectPopup.Content.IsKeyboardFocusWithin && !operandSelectPopup.Content.IsMouseOver)
			{
				operandSelectPopup.IsOpen = false;
			}
		}
		#endregion
		#endregion
		
		private void OnOperandSelectPopupClosed(object sender, System.EventArgs e)
		{
			if (operandSelectPopup == null || operandSelectPopup.Content == null)
			{
				return;
			}
			// Focus returns here so typing continues at the caret placed by the insert.
			FormulaTextBox.Focus();
		}

		private void FormulaTextBox_SelectionChanged(object sender, RoutedEventArgs e)
		{
			if(imageCalculatorViewModel != null)
			{
				// Records the caret position so a later function pick inserts there.
				imageCalculatorViewModel.InsertIndex = FormulaTextBox.SelectionStart;
			}
		}
		#endregion
	}
}
