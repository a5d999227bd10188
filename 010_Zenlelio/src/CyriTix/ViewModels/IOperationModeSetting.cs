/*
 * A view model that hosts several image views (split views, dual live views) and hands a chosen
 * operation mode (zoom, pan, draw...) on to the views it holds.
 */
using CyriTix.View;

namespace CyriTix.ViewModels
{
    public interface IOperationModeSetting
    {
        /// <summary>
        /// Applies the operation mode to the hosted views.
        /// </summary>
        void SetOperationMode(ViewOperationModes operationMode);
    }
}
