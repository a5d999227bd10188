/*
 * A scan profile wizard that shows a navigation image of the sample: a click on the image moves
 * the stage there, and while the image is visible the wizard keeps the marker of the stage
 * position on it up to date.
 */
using System.Windows;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public interface IScanProfileWizardNavigation
    {
        /// <summary>
        /// Moves the stage to the sample position under a point of the navigation image (measured
        /// from its top-left corner) shown at the given size.
        /// </summary>
        void MoveStageToPosition(Point pointWithinNavigationImage, Size navigationImageSize);

        void SetNavigationImageSize(Size navigationImageSize);

        void EnableNavigationImagePositionUpdates();

        void DisableNavigationImagePositionUpdates();

        void UpdateNavigationImagePosition();
    }
}
