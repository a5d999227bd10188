/*
 * Exposes six dependency properties that a parent sets or binds for repeated focusing: an interval
 * object, the texts for the main and sub "run every" actions, the "start with" text, a loop
 * counter name and a flag for whether a sub interval is required. None of them has a change
 * callback, coercion or validation, so each value is stored exactly as given and the control
 * reacts only through whatever binds to it. The constructor only builds the markup.
 */
using System.Windows.Controls;
using System.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Acquisition.ViewModels;
using System.Windows.Markup;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for LoopFocusControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class LoopFocusControl : ExtendedUserControl
    {
        /// <summary>
        /// Registered with empty UIPropertyMetadata, so the default is null until a parent supplies
        /// an interval object.
        /// </summary>
        public static readonly DependencyProperty FocusIntervalInfoProperty = DependencyProperty.Register("FocusIntervalInfo",
                                                                                                          typeof(FocusIntervalInfo),
                                                                                                          typeof(LoopFocusControl),
                                                                                                          new UIPropertyMetadata());

        /// <summary>
        /// The registered name must equal the wrapper property's name, because XAML and bindings
        /// look the property up by that string; the default text is null.
        /// </summary>
        public static readonly DependencyProperty RunEveryTextForMainActionProperty = DependencyProperty.Register("RunEveryTextForMainAction",
                                                                                                                  typeof(string),
                                                                                                                  typeof(LoopFocusControl),
                                                                                                                  new UIPropertyMetadata());

        /// <summary>
        /// Same pattern as the main action text; the default is null, so a parent that sets neither
        /// leaves both texts empty.
        /// </summary>
        public static readonly DependencyProperty RunEveryTextForSubActionProperty = DependencyProperty.Register("RunEveryTextForSubAction",
                                                                                                                  typeof(string),
                                                                                                                  typeof(LoopFocusControl),
                                                                                                                  new UIPropertyMetadata());

        /// <summary>
        /// Holds the "start with" caption; like the other strings it defaults to null.
        /// </summary>
        public static readonly DependencyProperty StartWithTextProperty = DependencyProperty.Register("StartWithText",
                                                                                                      typeof(string),
                                                                                                      typeof(LoopFocusControl),
                                                                                                      new UIPropertyMetadata());

        /// <summary>
        /// A plain string property defaulting to null; no check ties it to any existing counter.
        /// </summary>
        public static readonly DependencyProperty LoopCounterNameProperty = DependencyProperty.Register("LoopCounterName",
                                                                                                      typeof(string),
                                                                                                      typeof(LoopFocusControl),
                                                                                                      new UIPropertyMetadata());

        /// <summary>
        /// The type default for bool applies, so a sub interval counts as not required unless a
        /// parent sets it.
        /// </summary>
        public static readonly DependencyProperty IsSubIntervalRequiredProperty = DependencyProperty.Register("IsSubIntervalRequired",
                                                                                                              typeof(bool),
                                                                                                              typeof(LoopFocusControl),
                                                                                                              new UIPropertyMetadata());

        /// <summary>
        /// Initializes a new instance of the <see cref="LoopFocusControl"/> class.
        /// </summary>
        public LoopFocusControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// These wrappers only call GetValue and SetValue; WPF bindings and styles set the value
        /// without calling the setter, so no logic may be added here.
        /// </summary>
        public FocusIntervalInfo FocusIntervalInfo
        {
            get { return (FocusIntervalInfo)GetValue(FocusIntervalInfoProperty); }
            set { SetValue(FocusIntervalInfoProperty, value); }
        }

        public string RunEveryTextForMainAction
        {
            get { return (string)GetValue(RunEveryTextForMainActionProperty); }
            set { SetValue(RunEveryTextForMainActionProperty, value); }
        }

        public string RunEveryTextForSubAction
        {
            get { return (string)GetValue(RunEveryTextForSubActionProperty); }
            set { SetValue(RunEveryTextForSubActionProperty, value); }
        }

        public string StartWithText
        {
            get { return (string)GetValue(StartWithTextProperty); }
            set { SetValue(StartWithTextProperty, value); }
        }

        public string LoopCounterName
        {
            get { return (string)GetValue(LoopCounterNameProperty); }
            set { SetValue(LoopCounterNameProperty, value); }
        }

        public bool IsSubIntervalRequired
        {
            get { return (bool)GetValue(IsSubIntervalRequiredProperty); }
            set { SetValue(IsSubIntervalRequiredProperty, value); }
        }
    }
}
