/*
 * Builds a camera's extra-parameter form in code inside PropertiesGrid, and rebuilds it whenever
 * the bound camera view model, its Device, or the device's ExtraParameterNames change. The
 * DataContext handler and the two PropertyChanged handlers keep one subscription each on the
 * current view model and device, and all of them call BuildPropertyGrid, which merges repeated
 * requests into one dispatcher callback. DoBuildPropertyGrid splits keys by ParameterMode into
 * sections, then by the label's "group|" prefix into titled sub grids from CreateSubGroup. It
 * orders each group and hands every key to BuildRowForParameter, which picks a control from the
 * GUI hint, binds its value through accessor objects and binds its enabled state to a
 * ParameterViewModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Zenlelio.Micro;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Reflection;
using ViewModels = Zenlelio.Micro.Devices.Cameras.ViewModels;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
    /// <summary>
    /// Interaction logic for CameraExtraControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class CameraExtraControl : ExtendedUserControl
    {
        /// <summary>
        /// The view model taken from DataContext. It is kept so that its PropertyChanged handler
        /// can be detached when DataContext changes again.
        /// </summary>
        private ViewModels.CameraViewModel cameraViewModel;
        /// <summary>
        /// The camera whose extra parameters are shown. Every rebuild and row creation reads names,
        /// modes, labels and hints from it, and it is swapped only after its handler has been
        /// removed.
        /// </summary>
        private Camera device;
        /// <summary>
        /// Set while a rebuild is queued on the dispatcher, so that several change notifications
        /// arriving before the queued callback runs produce only one rebuild.
        /// </summary>
        private Boolean isBuildPropertyGridScheduled;
        /// <summary>
        /// The dispatcher of the thread that created the control. Grid rebuilds are posted to it so
        /// that WPF elements are built on their owning thread.
        /// </summary>
        private Dispatcher creatingDispatcher;

        public CameraExtraControl()
        {
            // Captured before anything else so that the first DataContext change can already post
            // work to this dispatcher.
            this.creatingDispatcher = Dispatcher.CurrentDispatcher;

            InitializeComponent();

            this.DataContextChanged += CameraExtraControl_DataContextChanged;
        }

        void CameraExtraControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler is detached from the old view model before the field is overwritten
            // below. Otherwise the old view model would keep triggering rebuilds for a camera no
            // longer shown.
            if (this.cameraViewModel != null)
            {
                this.cameraViewModel.PropertyChanged -= cameraViewModel_PropertyChanged;
            }

            // A DataContext that is not a CameraViewModel yields null, which clears the device and
            // leaves an empty grid.
            this.cameraViewModel = this.DataContext as ViewModels.CameraViewModel;

            // The old device is unsubscribed here, while this.device still refers to it, because
            // the assignment below replaces the reference.
            if (this.device != null)
            {
                this.device.PropertyChanged -= camera_PropertyChanged;
            }

            if (this.cameraViewModel != null)
            {
                this.device = cameraViewModel.Device;
                this.cameraViewModel.PropertyChanged += cameraViewModel_PropertyChanged;
            }
            else
            {
                this.device = null;
            }

            if (this.device != null)
            {
                this.device.PropertyChanged += camera_PropertyChanged;
            }

            // The rebuild runs even when the new context is null, so that controls bound to the
            // previous camera are removed.
            this.BuildPropertyGrid();
        }

        void camera_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the parameter name list changes which rows exist. Value changes
            // reach the controls through their own bindings and need no rebuild.
            if (e.PropertyName == "ExtraParameterNames")
            {
                if (this.device != null)
                {
                    this.BuildPropertyGrid();
                }
            }
        }

        void cameraViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The view model can swap its camera without DataContext changing, so the device
            // subscription is moved here as well. The order is the same as in the DataContext
            // handler: detach old, replace, rebuild, attach new.
            if (e.PropertyName == "Device")
            {
                if (this.device != null)
                {
                    this.device.PropertyChanged -= camera_PropertyChanged;
                }

                this.device = this.cameraViewModel.Device;
                this.BuildPropertyGrid();

                if (this.device != null)
                {
                    this.device.PropertyChanged += camera_PropertyChanged;
                }
            }
        }

        private void BuildPropertyGrid()
        {
            // For example, three notifications in a row queue one callback: the first sets the
            // flag, and the next two see it set and return.
            if (!this.isBuildPropertyGridScheduled)
            {
                this.isBuildPropertyGridScheduled = true;
                
                // BeginInvoke runs the build asynchronously on the creating thread, even when a
                // camera event arrives on another thread. The name list is read when the callback
                // runs, not when it is queued, so it reflects the latest state.
                this.creatingDispatcher.BeginInvoke(new ThreadStart(()=>
                     {
                         List<String> cp = new List<String>();
                         // With no device the list stays empty, so DoBuildPropertyGrid only clears
                         // the grid and never touches the device.
                         if (this.device != null)
                         {
                             cp = this.device.ExtraParameterNames;
                         }
                         // The flag is cleared before building, so a notification raised during
                         // the build queues a fresh rebuild instead of being lost.
                         this.isBuildPropertyGridScheduled = false;
                         this.DoBuildPropertyGrid(cp);
                     }));
            }
        }

       /// <summary>
       /// Creates a titled sub grid in the current grid in order to section parameters
       /// </summary>
       /// <param name="parentGrid">the grid in which the sub grid should be inserted</param>
       /// <param name="title">the title of the sub grid</param>
        private Grid CreateSubGroup(Grid parentGrid, string title, bool expertSection)
        {
            // Each sub group takes two parent rows: this one for the title and a second one for
            // the nested grid.
            RowDefinition rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            parentGrid.RowDefinitions.Add(rd);

            Grid grp = new Grid();
            grp.Margin = (Thickness)this.PropertiesGrid.TryFindResource("DefaultExpanderPadding");
            // The nested grid copies the parent's column widths, so labels and controls in groups
            // line up with the top-level label/gap/control layout.
            foreach (ColumnDefinition colDef in parentGrid.ColumnDefinitions)
            {
                ColumnDefinition newColDef = new ColumnDefinition();
                newColDef.Width = colDef.Width;
                grp.ColumnDefinitions.Add(newColDef);
            }

            TextBlock label = new TextBlock();
            label.Margin = new Thickness(0, 5, 0, 0);
            label.Style = (Style)this.PropertiesGrid.TryFindResource("TextBlockStyle");
            label.TextTrimming = TextTrimming.CharacterEllipsis;
            label.Text = title;
            Grid.SetRow(label, parentGrid.RowDefinitions.Count - 1);
            Grid.SetColumn(label, 0);
            parentGrid.Children.Add(label);

            RowDefinition grpRowDef = new RowDefinition();
            grpRowDef.Height = GridLength.Auto;
            parentGrid.RowDefinitions.Add(grpRowDef);
            Grid.SetRow(grp, parentGrid.RowDefinitions.Count - 1);
            Grid.SetColumn(grp, 0);
            // The nested grid spans every parent column, so its own column 0 and column 2 sit
            // under the parent's label and control columns.
            Grid.SetColumnSpan(grp, parentGrid.ColumnDefinitions.Count);
            parentGrid.Children.Add(grp);

            // The binding has no Source, so it resolves IsExpertOptionsVisible against the
            // inherited DataContext. The same binding drives both the title and the group, so they
            // hide and show together.
            if (expertSection)
            {
                Binding b = new Binding();
                b.Path = new PropertyPath("IsExpertOptionsVisible");
                b.Mode = BindingMode.OneWay;
                grp.SetBinding(Border.VisibilityProperty, b);
                label.SetBinding(Border.VisibilityProperty, b);
            }

            return grp;
        }

        /// <summary>
        /// Comparison for List.Sort. A key whose display-order entry is absent from
        /// actualParameters counts as order 0. Equal orders fall back to string comparison of the
        /// keys.
        /// </summary>
        private int SortByOrder(String key1, String key2)
        {
            String displayOrderKey1 = CameraParameterCollection.GetDisplayOrderKey(key1);
            int order1 = this.device.actualParameters.Contains(displayOrderKey1) ? this.device.actualParameters[displayOrderKey1].ToInt32Value(0) : 0;

            String displayOrderKey2 = CameraParameterCollection.GetDisplayOrderKey(key2);
            int order2 = this.device.actualParameters.Contains(displayOrderKey2) ? this.device.actualParameters[displayOrderKey2].ToInt32Value(0) : 0;

            if (order1 == order2)
            {
                return key1.CompareTo(key2);
            }
            else
            {
                // Lower order sorts first. For example, order 1 versus order 3 returns -2, so the
                // first key goes before the second.
                return order1 - order2;
            }
        }

        /// <summary>
        /// Rebuilds the rows of the property grid for the given parameter names
        /// </summary>
        /// <param name="genericParameterNames"></param>
        private void DoBuildPropertyGrid(List<String> genericParameterNames)
        {
            // Removes all previously built rows before the new rows are added.
            this.PropertiesGrid.Children.Clear();
            this.PropertiesGrid.RowDefinitions.Clear();
            bool existsNonMandatory = false;
            // Section 0 holds keys that are neither mandatory nor advanced and goes straight into
            // PropertiesGrid. Section 1 holds mandatory keys under an "Expert" sub group. Section
            // 2 holds advanced keys under "Debug".
            for (int section = 0; section <= 2; section++)
            {
                if (section == 2 && !existsNonMandatory)
                {
                    continue;
                }

                List<String> normalSectionKeys = new List<String>();

                foreach (string key in genericParameterNames)
                {
                    // Mode flags are tested bitwise, so a key with both Mand and Advanced set
                    // qualifies for section 1 and for section 2.
                    ParameterMode mode = this.device.GetExtraParameterMode(key);
                    Boolean isMandatory = ((mode & ParameterMode.Mand) != 0);
                    Boolean isAdv = ((mode & ParameterMode.Advanced) != 0);
                    if (isAdv)
                    {
                        existsNonMandatory = true;
                    }
                    switch (section)
                    {
                        case 0:
                            if (!isMandatory && !isAdv)
                            {
                                normalSectionKeys.Add(key);
                            }
                            break;
                        case 1:
                            if (isMandatory)
                            {
                                normalSectionKeys.Add(key);
                            }
                            break;
                        case 2:
                            if (isAdv)
                            {
                                normalSectionKeys.Add(key);
                            }
                            break;
                    }
                }
                // An empty section gets neither a title nor a sub group.
                if (normalSectionKeys.Count == 0)
                {
                    continue;
                }

                Grid normalSectionGrid = this.PropertiesGrid;
                if (section > 0)
                {
                    String title;
                    if (section == 1)
                    {
                        title = "Expert";
                    }
                    else
                    {
                        title = "Debug";
                    }

                    // Only section 1 passes true, so only the Expert section is tied to
                    // IsExpertOptionsVisible.
                    normalSectionGrid = CreateSubGroup(this.PropertiesGrid, title, section == 1);
                }

                // Collects distinct group names from labels shaped as "group|text". For example,
                // "Timing|Exposure" gives the group "Timing". A label like "|Gain" has an empty
                // prefix and stays ungrouped.
                List<String> groupNames = new List<String>();
                foreach (String key in normalSectionKeys)
                {
                    String label = this.device.GetExtraParameterLabel(key);
                    if (label.Contains("|"))
                    {
                        String groupName = label.Split('|')[0];
                        if (groupName != String.Empty)
                        {
                            if (!groupNames.Contains(groupName))
                                groupNames.Add(groupName);
                        }
                    }
                }

                groupNames.Sort();
                // The empty name is put first, so ungrouped keys are placed directly in the
                // section grid, above the alphabetically sorted titled groups.
                groupNames.Insert(0, String.Empty);
                foreach (String groupName in groupNames)
                {
                    Grid groupGrid = normalSectionGrid;
                    if (groupName != String.Empty)
                    {
                        groupGrid = this.CreateSubGroup(normalSectionGrid, groupName, false);
                    }

                    List<String> keysInGroup = new List<String>();

                    foreach (String key in normalSectionKeys)
                    {
                        // Keys without "|" keep an empty group name and therefore match only the
                        // leading empty entry. This means each key lands in exactly one group of
                        // this section.
                        String isGroup = String.Empty;
                        String label = this.device.GetExtraParameterLabel(key);
                        if (label.Contains("|"))
                        {
                            isGroup = label.Split('|')[0];
                        }
                        if (isGroup == groupName)
                        {
                            keysInGroup.Add(key);
                        }
                    }

                    // If even one key in the group has a display-order entry, the whole group is
                    // ordered by SortByOrder, and keys without an entry count as 0. For example,
                    // A=2, B (none), C=1 sorts as B, C, A. Otherwise the keys sort by name.
                    if (keysInGroup.Count > 1)
                    {
                        bool orderExist = false;
                        foreach (string key in keysInGroup)
                        {
                            if (this.device.actualParameters.Contains(CameraParameterCollection.GetDisplayOrderKey(key)))
                            {
                                orderExist = true;
                                break;
                            }
                        }
                        if (orderExist)
                        {
                            keysInGroup.Sort(new Comparison<String>(this.SortByOrder));
                        }
                        else
                        {
                            keysInGroup.Sort();
                        }
                    }

                    foreach (String key in keysInGroup)
                    {
                        this.BuildRowForParameter(groupGrid, key);
                    }
                }
            }
        }


        /// <summary>
        /// Appends one row to the given grid, with the label in column 0 and the editor in column
        /// 2. Column 1 is the 5-pixel gap. Each editor reads and writes the camera through its own
        /// accessor object.
        /// </summary>
        private void BuildRowForParameter(Grid grid, String key)
        {
            FrameworkElement label = null;
            FrameworkElement control = null;
            FrameworkElement control2 = null;
            Thickness thick = new Thickness(0, 2, 2, 3);

            RowDefinition def = new RowDefinition();
            def.Height = GridLength.Auto;
            grid.RowDefinitions.Add(def);

            int rowIndex = grid.RowDefinitions.Count - 1;

            GuiHintType guiHintType = device.GetExtraParameterGuiHint(key);
            // With no hint from the model, a non-empty item list selects a combo box and a Bool
            // type selects a check box. Anything else keeps NotDefinedInModel and falls through to
            // the plain text box at the end.
            if (guiHintType == GuiHintType.NotDefinedInModel)
            {
                if (device.GetExtraParameterListItems(key).Count > 0)
                {
                    guiHintType = GuiHintType.ComboBox;
                }
                else
                {
                    if (device.GetExtraParameterType(key) == ParameterType.Boolean)
                    {
                        guiHintType = GuiHintType.OnOffButton;
                    }
                }
            }

            // Created once per row and shared by the label and editor bindings at the end, so all
            // of them follow the same enabled state.
            ParameterViewModel vm = new ParameterViewModel(this.device, key);

            String labelText = device.GetExtraParameterLabel(key);
            if (labelText.Contains("|"))
            {
                // Only the text after the first "|" is shown. The group part is already shown as
                // the sub group title.
                labelText = labelText.Split('|')[1];
            }

            //label
            Label lableControl = new Label();
            lableControl.Padding = new Thickness(0, 2, 10, 3);
            label = lableControl;
            lableControl.Content = labelText;
            Grid.SetRow(lableControl, rowIndex);
            Grid.SetColumn(lableControl, 0);
            grid.Children.Add(lableControl);

            if (guiHintType == GuiHintType.ComboBox)
            {
                Binding b = new Binding();
                b.Path = new PropertyPath("SelectedItem");
                // The selected item goes two-way through SelectedIndexParameterAccessor. The items
                // accessor receives the combo box and this selection binding along with the device
                // and key.
                b.Source = new SelectedIndexParameterAccessor(this.device, key);
                b.Mode = BindingMode.TwoWay;

                ComboBox cb = new ComboBox();
                Binding b2 = new Binding();
                b2.Source = new ParameterListItemsAccessor(this.device, key, cb, b);
                b2.Path = new PropertyPath("ListItems");
                b2.Mode = BindingMode.OneWay;

                cb.IsSynchronizedWithCurrentItem = true;
                cb.SetBinding(ComboBox.SelectedItemProperty, b);
                cb.SetBinding(ComboBox.ItemsSourceProperty, b2);

                Grid.SetRow(cb, rowIndex);
                Grid.SetColumn(cb, 2);
                cb.Margin = thick;
                cb.Uid = "CamExtra_" + labelText + "_ComboUID";
                grid.Children.Add(cb);

                control = cb;
            }
            else if (guiHintType == GuiHintType.OnOffButton)
            {
                Binding b = new Binding();
                b.Source = new ParameterAccessor(this.device, key);
                b.Path = new PropertyPath("Value");
                b.Mode = BindingMode.TwoWay;
                // The string value is converted to and from bool for IsChecked, so toggling the
                // box writes the converted value back through ParameterAccessor.
                b.Converter = new ParameterToBoolConverter();

                CheckBox ck = new CheckBox();

                ck.SetBinding(CheckBox.IsCheckedProperty, b);
                ck.Content = "On";

                Grid.SetRow(ck, rowIndex);
                Grid.SetColumn(ck, 2);
                ck.Margin = thick;
                ck.Uid = "CamExtra_" + labelText + "_CheckUID";
                grid.Children.Add(ck);

                control = ck;
            }
            else if (guiHintType == GuiHintType.Slider || guiHintType == GuiHintType.SliderLogarithmic)
            {
                // A nested grid puts the slider in a star column (at least 60 wide) and a 50-wide
                // spin box in an Auto column, both inside the row's control cell.
                Grid grid2 = new Grid();
                grid2.HorizontalAlignment = HorizontalAlignment.Stretch;
                RowDefinition def2 = new RowDefinition();
                def2.Height = GridLength.Auto;
                grid2.RowDefinitions.Add(def2);
                ColumnDefinition colDef2 = new ColumnDefinition();
                colDef2.MinWidth = 60;
                grid2.ColumnDefinitions.Add(colDef2);
                ColumnDefinition colDef22 = new ColumnDefinition();
                colDef22.Width = GridLength.Auto;
                grid2.ColumnDefinitions.Add(colDef22);
                grid.Children.Add(grid2);
                Grid.SetRow(grid2, rowIndex);
                Grid.SetColumn(grid2, 2);

                Slider slider = new Slider();
                slider.Margin = thick;
                grid2.Children.Add(slider);
                Grid.SetRow(slider, 0);
                Grid.SetColumn(slider, 0);

                Binding valueBinding = new Binding();
                valueBinding.Source = new ParameterAccessor(this.device, key);
                valueBinding.Path = new PropertyPath("Value");
                valueBinding.Mode = BindingMode.TwoWay;

                // A logarithmic slider moves on a log scale: its value converter and min/max paths
                // are the log variants. The spin box below still uses the plain double value and
                // plain limits.
                if (guiHintType == GuiHintType.SliderLogarithmic)
                {
                    valueBinding.Converter = new ParameterToLogDoubleConverter();
                }
                else
                {
                    valueBinding.Converter = new ParameterToDoubleConverter();
                }

                Binding minOutBinding = new Binding();
                minOutBinding.Source = new ParameterMinValueAccessor(this.device, key);
                minOutBinding.Path = (guiHintType == GuiHintType.SliderLogarithmic)? new PropertyPath("MinValueDoubleLog") : new PropertyPath("MinValueDouble");
                minOutBinding.Mode = BindingMode.OneWay;

                // The spin box limits ("in" bindings) are plain doubles. Only for the linear
                // slider can they share the slider's limit bindings, because there both scales are
                // the same.
                Binding minInBinding;
                if(guiHintType == GuiHintType.SliderLogarithmic)
                {
                    minInBinding = new Binding();
                    minInBinding.Source = new ParameterMinValueAccessor(this.device, key);
                    minInBinding.Path = new PropertyPath("MinValueDouble");
                    minInBinding.Mode = BindingMode.OneWay;
                }
                else
                {
                    minInBinding = minOutBinding;
                }

                Binding maxOutBinding = new Binding();
                maxOutBinding.Source = new ParameterMaxValueAccessor(this.device, key);
                maxOutBinding.Path = (guiHintType == GuiHintType.SliderLogarithmic) ? new PropertyPath("MaxValueDoubleLog") : new PropertyPath("MaxValueDouble");
                maxOutBinding.Mode = BindingMode.OneWay;

                Binding maxInBinding;
                if (guiHintType == GuiHintType.SliderLogarithmic)
                {
                    maxInBinding = new Binding();
                    maxInBinding.Source = new ParameterMaxValueAccessor(this.device, key);
                    maxInBinding.Path = new PropertyPath("MaxValueDouble");
                    maxInBinding.Mode = BindingMode.OneWay;
                }
                else
                {
                    maxInBinding = maxOutBinding;
                }

                Binding intervalBinding = new Binding("IntervalDouble");
                intervalBinding.Source = new ParameterIntervalAccessor(this.device, key);
                intervalBinding.Mode = BindingMode.OneWay;

                slider.SetBinding(Slider.ValueProperty, valueBinding);
                slider.SetBinding(Slider.MaximumProperty, maxOutBinding);
                slider.SetBinding(Slider.MinimumProperty, minOutBinding);
                slider.Uid = "CamExtra_" + labelText + "_SliderUID";

                // The interval binding is in plain units, so only the linear slider snaps to it as
                // a tick step. The logarithmic slider moves freely.
                if (guiHintType != GuiHintType.SliderLogarithmic)
                {
                    slider.IsSnapToTickEnabled = true;
                    slider.SetBinding(Slider.SmallChangeProperty, intervalBinding);
                    slider.SetBinding(Slider.TickFrequencyProperty, intervalBinding);
                }
                else
                {
                    slider.IsSnapToTickEnabled = false;
                }

                Binding b2 = new Binding();
                b2.Source = new ParameterAccessor(this.device, key);
                b2.Path = new PropertyPath("Value");
                b2.Mode = BindingMode.TwoWay;
                b2.Converter = new ParameterToDoubleConverter();

                // The spin box binds to the same parameter value through a separate accessor, so
                // editing either control updates the other through the parameter's change
                // notification.
                SpinTextBox textBox = new SpinTextBox();
                textBox.Margin = thick;
                textBox.Width = 50;
                textBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                grid2.Children.Add(textBox);
                Grid.SetRow(textBox, 0);
                Grid.SetColumn(textBox, 1);
                textBox.SetBinding(SpinTextBox.ValueProperty, b2);
                textBox.SetBinding(SpinTextBox.MaximumProperty, maxInBinding);
                textBox.SetBinding(SpinTextBox.MinimumProperty, minInBinding);
                textBox.SetBinding(SpinTextBox.SmallChangeProperty, intervalBinding);
                textBox.Uid = "CamExtra_" + labelText + "_SpinUID";

                control = slider;
                control2 = textBox;
            }
            else
            {
                Binding b = new Binding();
                b.Source = new ParameterAccessor(this.device, key);
                b.Path = new PropertyPath("Value");
                b.Mode = BindingMode.TwoWay;

                TextBox tb = new TextBox();
                tb.Margin = thick;
                tb.SetBinding(TextBox.TextProperty, b);
                tb.Uid = "CamExtra_" + labelText + "_TextUID";
                Grid.SetRow(tb, rowIndex);
                Grid.SetColumn(tb, 2);
                grid.Children.Add(tb);

                control = tb;
            }

            // For sliders, both the slider and the spin box follow IsControlEnabled. The label
            // follows IsLabelEnabled separately.
            if (control != null)
            {
                Binding controlBinding = new Binding();
                controlBinding.Source = vm;
                controlBinding.Path = new PropertyPath("IsControlEnabled");
                controlBinding.Mode = BindingMode.OneWay;

                control.SetBinding(FrameworkElement.IsEnabledProperty, controlBinding);
            }

            if (control2 != null)
            {
                Binding labelBinding = new Binding();
                labelBinding.Source = vm;
                labelBinding.Path = new PropertyPath("IsControlEnabled");
                labelBinding.Mode = BindingMode.OneWay;

                control2.SetBinding(FrameworkElement.IsEnabledProperty, labelBinding);
            }

            if (label != null)
            {
                Binding controlBinding = new Binding();
                controlBinding.Source = vm;
                controlBinding.Path = new PropertyPath("IsLabelEnabled");
                controlBinding.Mode = BindingMode.OneWay;

                label.SetBinding(FrameworkElement.IsEnabledProperty, controlBinding);
            }
        }

        void defaultButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                foreach (String key in this.device.ExtraParameterNames)
                {
                    Parameter currentDataBindingParameter = this.device.FindParameter(this.device.ComponentId, key, false);
                    if (currentDataBindingParameter != null)
                    {
                        if (this.device.HasExtraParameterDefaultValue(key))
                        {
                            if (!this.device.IsExtraParameterReadOnly(key))
                            {
                                currentDataBindingParameter.SetValue(this.device.GetExtraParameterDefaultValue(key));
                                if (this.device.IsConnected)
                                {
                                    this.device.Apply();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
