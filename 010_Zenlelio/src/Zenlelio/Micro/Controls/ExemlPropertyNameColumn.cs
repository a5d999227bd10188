/*
 * Keeps property names unique while a name cell is edited. On commit, the typed text is checked
 * against the names already in the owning grid, and a duplicate cancels the edit instead of
 * committing it. When the grid is bound directly to a PropertyCollection, that collection's own
 * Contains decides. Otherwise each ExemlProperty row is compared after NormalizeSpace, ignoring
 * case.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Purl.Net.Exeml;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Represents a column of a <see cref="ExemlPropertiesControl"/> that displays and edits property names.
    /// </summary>
    public class ExemlPropertyNameColumn : ExtendedDataGridTextColumn
    {
        /// <summary>
        /// Commits the value in the cell that is currently in edit mode.
        /// </summary>
        /// <param name="editingElement">The <see cref="System.Windows.FrameworkElement"/> object that contains the value in the cell that is currently being edited.</param>
        /// <returns>
        /// true if there was no validation error, or false if there was a validation error.
        /// </returns>
        protected override bool CommitCellEdit(FrameworkElement editingElement)
        {
            TextBox textBox = editingElement as TextBox;
            if (textBox != null)
            {
                // A duplicate is never committed. The edit is cancelled through the binding's data
                // item, and true is still returned, so the grid reports no validation error.
                if (Contains(textBox.Text))
                {
                    BindingExpression binding = BindingOperations.GetBindingExpression(editingElement, TextBox.TextProperty);
                    if (binding != null)
                    {
                        CancelCellEdit(editingElement, binding.DataItem);
                    }
                }
                else
                {
                    return base.CommitCellEdit(editingElement);
                }
            }
            // Editors that are not TextBoxes also end here, so they are reported as successful
            // without being committed.
            return true;
        }

        private bool Contains(string name)
        {
            PropertyCollection properties = DataGridOwner.ItemsSource as PropertyCollection;
            if (properties != null)
            {
                return properties.Contains(name);
            }
            else
            {
                // Both sides go through NormalizeSpace and are then compared ordinally ignoring
                // case, so names that differ only in letter case count as duplicates. Rows that
                // are not ExemlProperty, or that have a null Name, are skipped. The row being
                // edited is among Items too, so committing its unchanged name matches itself and
                // just cancels the edit.
                string normalized = Purl.Net.Exeml.Xml.NormalizeSpace(name);
                foreach (object item in DataGridOwner.Items)
                {
                    ExemlProperty property = item as ExemlProperty;
                    if (property != null && property.Name != null && normalized.Equals(Purl.Net.Exeml.Xml.NormalizeSpace(property.Name), StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                return false;
            }
        }
    }
}
