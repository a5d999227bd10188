/*
 * A request to show one view option of the container's document (e.g. the "Carrier" tab of the tiles
 * definition): the control that shows the view options listens to SelectViewOptionRequested and
 * selects the option of that ID.
 */
using System;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Application
{
    public partial class DocumentContainer
    {
        public event EventHandler<SelectViewOptionRequestedEventArgs> SelectViewOptionRequested;

        /// <summary>
        /// Asks the view options of this container to show the option <paramref name="viewOptionId"/>.
        /// Returns false when nothing shows this container's view options.
        /// </summary>
        public bool TrySelectViewOption(string viewOptionId)
        {
            EventHandler<SelectViewOptionRequestedEventArgs> handler = SelectViewOptionRequested;
            if (handler == null)
                return false;

            handler(this, new SelectViewOptionRequestedEventArgs(viewOptionId));
            return true;
        }
    }
}
