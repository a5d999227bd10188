/*
 * Stores white balance calibrations as two parallel lists, where a description and a
 * CameraWhiteBalanceValues at the same position belong together. It converts them to and from a
 * CameraItemCollection whose identifier holds the values' text and whose display text holds the
 * description.
 */
using System.Collections.Generic;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Devices
{
    public class CameraWhiteBalanceCalibrations
    {
        private List<string> descriptions = new List<string>();
        private List<CameraWhiteBalanceValues> values = new List<CameraWhiteBalanceValues>();

        public CameraWhiteBalanceCalibrations()
        {
        }
        public CameraWhiteBalanceCalibrations(CameraItemCollection items)
        {
            foreach (var item in items)
            {
                this.descriptions.Add(item.DisplayText);
                this.values.Add(CameraWhiteBalanceValues.Parse(item.Identifier));
            }
        }
        public CameraItemCollection Items
        {
            get
            {
                var items = new CameraItemCollection();
                for (int i = 0; i < this.values.Count; i++)
                {
                    // Indexes are the list positions 0..n-1. Add here is List.Add, because the
                    // collection's checking Add is protected.
                    items.Add(new CameraItem(i, this.values[i].ToString(), this.descriptions[i]));
                }
                return items;
            }
        }
            
        public List<string> Descriptions
        {
            get
            {
                return this.descriptions;
            }
        }

        public List<CameraWhiteBalanceValues> Values
        {
            get
            {
                return this.values;
            }
        }
        public void Add(string description, CameraWhiteBalanceValues value)
        {
            this.descriptions.Add(description);
            this.values.Add(value);
        }
    }
}
