namespace CyriTix.Controls
{
    /// <summary>
    /// What a mouse drag over a superposed document currently does.
    /// </summary>
    public enum InteractionMode
    {
        None,
        Translating
    }
}
