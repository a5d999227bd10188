/*
 * Implements one toolbox section: a label with a splitter on its lower edge, above a list box,
 * with the label text and list items bound from dependency properties in the markup. Splitter
 * clicks are raised as MouseButtonStateChanged, with the splitter as sender. List selection
 * changes are forwarded as SelectionChanged. A right-button click raises the event only after a
 * right press on the splitter, while a double-click raises it straight away. Both events keep
 * their handlers in private delegate fields that are updated without locks.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlelio.Micro.Controls
{
    public partial class ToolBoxControl : ItemsControl
    {
        #region Private Fields
        /// <summary>
        /// Invocation list behind MouseButtonStateChanged. It is null while no handler is attached,
        /// so every raise checks it first.
        /// </summary>
        private MouseButtonEventHandler mouseButtonStateChangedEvent;
        private SelectionChangedEventHandler selectionChangedEvent;
        /// <summary>
        /// Set by a right press on the splitter and cleared by the next right release handled
        /// there. It stays set if that release never reaches the splitter.
        /// </summary>
        private bool rightButtonDown = false;
        #endregion Private Fields

        #region Private Methods
        /// <summary>
        /// Passes the list box's sender and arguments on unchanged.
        /// </summary>
        private void ListItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selectionChangedEvent != null)
            {
                selectionChangedEvent(sender, e);
            }
        }

        private void ToolboxSplitter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
                rightButtonDown = true;
        }

        private void ToolboxSplitter_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release counts only after a matching press, and the splitter goes out as sender so
            // the parent can read its grid row.
            if (e.RightButton == MouseButtonState.Released && rightButtonDown)
            {
                rightButtonDown = false;

                if (mouseButtonStateChangedEvent != null)
                    mouseButtonStateChangedEvent(sender, e);
            }
        }

        private void ToolboxSplitter_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Fires for a double-click with any button, without the right-button check.
            if (mouseButtonStateChangedEvent != null)
            {
                mouseButtonStateChangedEvent(sender, e);
            }
        }

        private void ToolBoxListView_MouseWheel(object sender, MouseEventArgs e)
        {
        }
        #endregion Private Methods

        #region Public Events
        public event MouseButtonEventHandler MouseButtonStateChanged
        {
            add
            {
                MouseButtonEventHandler mouseEvent;
                MouseButtonEventHandler expectedEvent = mouseButtonStateChangedEvent;

                // CompareExchange stores the combined delegate only if the field still holds
                // mouseEvent, and otherwise returns what it found. The loop retries until no other
                // thread changed the field between the read and the swap.
                do
                {
                    mouseEvent = expectedEvent;
                    expectedEvent = System.Threading.Interlocked.CompareExchange<MouseButtonEventHandler>(
                        ref mouseButtonStateChangedEvent, (MouseButtonEventHandler)Delegate.Combine(mouseEvent, value), mouseEvent);
                } while (expectedEvent != mouseEvent);
            }
            remove
            {
                MouseButtonEventHandler mouseEvent;
                MouseButtonEventHandler expectedEvent = mouseButtonStateChangedEvent;

                // Same retry loop, storing Delegate.Remove's result. Removing a handler that is
                // not attached leaves the list unchanged.
                do
                {
                    mouseEvent = expectedEvent;
                    expectedEvent = System.Threading.Interlocked.CompareExchange<MouseButtonEventHandler>(
                        ref mouseButtonStateChangedEvent, (MouseButtonEventHandler)Delegate.Remove(mouseEvent, value), mouseEvent);
                } while (expectedEvent != mouseEvent);
            }
        }

        /// <summary>
        /// Same lock-free add and remove as MouseButtonStateChanged, applied to
        /// selectionChangedEvent.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged
        {
            add
            {
                SelectionChangedEventHandler mouseEvent;
                SelectionChangedEventHandler expectedEvent = selectionChangedEvent;

                do
                {
                    mouseEvent = expectedEvent;
                    expectedEvent = System.Threading.Interlocked.CompareExchange<SelectionChangedEventHandler>(
                        ref selectionChangedEvent, (SelectionChangedEventHandler)Delegate.Combine(mouseEvent, value), mouseEvent);
                } while (expectedEvent != mouseEvent);
            }
            remove
            {
                SelectionChangedEventHandler mouseEvent;
                SelectionChangedEventHandler expectedEvent = selectionChangedEvent;

                do
                {
                    mouseEvent = expectedEvent;
                    expectedEvent = System.Threading.Interlocked.CompareExchange<SelectionChangedEventHandler>(
                        ref selectionChangedEvent, (SelectionChangedEventHandler)Delegate.Remove(mouseEvent, value), mouseEvent);
                } while (expectedEvent != mouseEvent);
            }
        }
        #endregion Public Events

        #region Public Properties
        /// <summary>
        /// Shown in the label through an ElementName binding in the markup.
        /// </summary>
        public string ToolBoxLabel
        {
            get { return (string)GetValue(ToolBoxLabelProperty); }
            set { SetValue(ToolBoxLabelProperty, value); }
        }

        /// <summary>
        /// Bound to the list box's ItemsSource in the markup.
        /// </summary>
        public IEnumerable ToolBoxListViewItemsSource
        {
            get { return (IEnumerable)GetValue(ToolBoxListViewItemsSourceProperty); }
            set { SetValue(ToolBoxListViewItemsSourceProperty, value); }
        }

        public ViewBase ToolBoxView
        {
            get { return (ViewBase)GetValue(ToolBoxViewProperty); }
            set { SetValue(ToolBoxViewProperty, value); }
        }
        #endregion Public Properties

        #region Public Methods
        public ToolBoxControl()
        {
            InitializeComponent();
        }
        #endregion Public Methods

        #region Dependency properties
        public static readonly DependencyProperty ToolBoxLabelProperty =
              DependencyProperty.Register("ToolBoxLabel", typeof(string), typeof(ToolBoxControl));

        public static readonly DependencyProperty ToolBoxListViewItemsSourceProperty =
              DependencyProperty.Register("ToolBoxListViewItemsSource", typeof(IEnumerable), typeof(ToolBoxControl));

        public static readonly DependencyProperty ToolBoxViewProperty =
              DependencyProperty.Register("ToolBoxView", typeof(ViewBase), typeof(ToolBoxControl));
        #endregion Dependency properties
    }
}
