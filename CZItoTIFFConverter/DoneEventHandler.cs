using System;

namespace CZItoTIFFConverter
{
    /// <summary>
    /// Handler of the event raised when a conversion has ended.
    /// </summary>
    public delegate void DoneEventHandler(object sender, EventArgs e);
}
