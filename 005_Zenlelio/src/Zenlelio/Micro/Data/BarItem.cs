/*
 * Bundles one bar's layout rectangle with the X and Y values it shows, an optional percentage, a
 * string key and a settings number, all readable and replaceable through properties.
 */
using System.Windows;

namespace Zenlelio.Micro.Data {
    public class BarItem {
        private Rect rect;
        private object valueY;
        private object valueX;
        private object percent;
        private string key;
        private int settingsID;
        /// <summary>
        /// Builds an item without a percentage, leaving ItemPercent null until it is set.
        /// </summary>
        public BarItem (Rect rect, object valueX, object valueY, string key, int settingsID) {
            this.rect = rect;
            this.valueX = valueX;
            this.valueY = valueY;
            this.key = key;
            this.settingsID = settingsID;
            this.percent = null;

        }

        /// <summary>
        /// Same as the other constructor but also stores a percentage; all values are kept as
        /// object, so readers must cast back to whatever boxed type the caller put in.
        /// </summary>
        public BarItem (Rect rect, object valueX, object valueY, object percent ,string key, int settingsID) {
            this.rect = rect;
            this.valueX = valueX;
            this.valueY = valueY;
            this.key = key;
            this.settingsID = settingsID;
            this.percent= percent;
        }


        public Rect ItemRect {
            get { return rect; }
            set { rect = value; }
        }

        public object ItemValueY {
            get { return valueY; }
            set { valueY = value; }
        }

        public object ItemValueX {
            get { return valueX; }
            set { valueX=value; }
        }

        public object ItemPercent
        {
            get { return percent; }
            set { percent = value; }
        }

        public string ItemKey {
            get { return key; }
            set { key = value; }
        }

        public int ItemSettingsID {
            get { return settingsID; }
            set { settingsID = value; }       }

    }
}
