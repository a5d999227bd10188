/*
 * Fills a camera item list with the five label image orientation choices. Each item carries the
 * invariant string of its LabelImageOrientation value and a localized display name, which falls
 * back to English text.
 */
using System;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    public class LabelOrientationCollection : CameraItemCollection
    {
        public LabelOrientationCollection()
        {
			String name = Localizer.Instance.GetString("CameraControl_OrientationOriginal", "Original");
            this.Add(new CameraItem(0, PropertyConverter.GetInvariantStringFromEnum<LabelImageOrientation>(LabelImageOrientation.Original), name));

            name = Localizer.Instance.GetString("CameraControl_OrientationRotate90CW", "Rotate 90 CW");
            // The leading numbers run 0, 2, 4, 3, 1 in the order the items are added, so they do
            // not follow list position.
            this.Add(new CameraItem(2, PropertyConverter.GetInvariantStringFromEnum<LabelImageOrientation>(LabelImageOrientation.Rotate90CW), name));

            name = Localizer.Instance.GetString("CameraControl_OrientationRotate90CCW", "Rotate 90 CCW");
            this.Add(new CameraItem(4, PropertyConverter.GetInvariantStringFromEnum<LabelImageOrientation>(LabelImageOrientation.Rotate90CCW), name));

            name = Localizer.Instance.GetString("CameraControl_OrientationRotate180", "Rotate 180");
            this.Add(new CameraItem(3, PropertyConverter.GetInvariantStringFromEnum<LabelImageOrientation>(LabelImageOrientation.Rotate180), name));

			name = Localizer.Instance.GetString("LabelOrientationCollection_UseBarcodeOrientation", "Use Barcode Orientation");
            this.Add(new CameraItem(1, PropertyConverter.GetInvariantStringFromEnum<LabelImageOrientation>(LabelImageOrientation.UseBarcodeOrientation), name));
		}
    }
}
