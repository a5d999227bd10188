namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// An entry of an input form's tree: a field reference, a separator, a column or a group.
    /// </summary>
    public interface IInputFormItem
    {
    }
}
