namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Whether a template dialog creates a new template or edits an existing one.
    /// </summary>
    public enum ModifyMode
    {
        New,
        Edit
    }
}
