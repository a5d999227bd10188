/*
 * Adds vertices to polygon, polyline and Bezier graphics, either one at a time or from a flat list
 * of coordinates.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Graphics;
using System.Windows;

namespace Zenlelio.Micro.Scripting
{
    public class ZenPolygonGraphic : ZenGraphic
    {
        internal ZenPolygonGraphic(ZenGraphicCategory category)
            : base(category)
        {
        }

        public bool AddPoint(double x, double y)
        {
            // Returns false and adds nothing when the wrapped element is not a PolygonGraphics.
            if (Core is PolygonGraphics)
            {
                PolygonGraphics pg = Core as Zenlelio.Micro.Graphics.PolygonGraphics;
                pg.Points.Add(new Point(x, y));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads list as alternating x and y values and appends points without clearing the
        /// existing ones. For 1, 2, 3, 4, 5 it adds (1,2) and (3,4), drops the unpaired 5 and
        /// returns 2. A null or non-enumerable list, or a non-polygon element, returns 0.
        /// </summary>
        public int SetPoints(Object list)
        {
            int count = 0;
            if (Core is PolygonGraphics)
            {
                var polygon = Core as Zenlelio.Micro.Graphics.PolygonGraphics;
                var en = list as System.Collections.IEnumerable;

                if (en != null)
                {
                    System.Collections.IEnumerator ie = en.GetEnumerator();
                    if (ie != null)
                    {
                        while (ie.MoveNext())
                        {
                            double x = Convert.ToDouble(ie.Current);

                            if (ie.MoveNext())
                            {
                                double y = Convert.ToDouble(ie.Current);
                                polygon.Points.Add(new Point(x, y));
                                count++;
                            }
                        }
                    }
                }
            }

            return count;

        }
    }
}
