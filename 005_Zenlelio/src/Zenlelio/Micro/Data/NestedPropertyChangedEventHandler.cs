namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Handles the change of a nested property.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">Information about the changed property.</param>
    public delegate void NestedPropertyChangedEventHandler(object sender, NestedPropertyChangedEventArgs e);
}
