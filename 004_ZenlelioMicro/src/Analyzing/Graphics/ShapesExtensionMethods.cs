/*
 * Moves shapes by a fixed amount and computes bounding boxes by passing a per-shape callback to
 * ApplyAction on a shape data set or shapes collection. A small action object captures the
 * parameters (the shift, or whether to force recalculation), so its method can serve as the
 * Action<ShapeBase>. Translation picks the geometry to move from the shape's runtime type. It then
 * shifts the cached bounding box only if that box is valid, so moving a shape never computes a
 * box.
 */
using Zenlelio.Micro.Graphics;
using System;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>
    /// Extension methods for the shape objects.
    /// </summary>
    static class ShapesExtensionMethods
    {
        private class TranslateAction
        {
            private readonly double dx;
            private readonly double dy;

            public TranslateAction(double dx, double dy)
            {
                this.dx = dx;
                this.dy = dy;
            }

            /// <summary>
            /// Each branch moves the defining points of that shape kind and then its cached box,
            /// and shapes of any other type are left unchanged. Polygons and crack regions move
            /// every vertex through ApplyAllPoints; the other kinds move their anchor or end
            /// points.
            /// </summary>
            public void Translate(ShapeBase shapeBase)             
            {
                if (shapeBase is CircleShape)
                {
                    var circle = shapeBase as CircleShape;
                    circle.Center = TranslatePoint(circle.Center);
                    TranslateBoundingBox(shapeBase);
                }
                else
                    if (shapeBase is LineShape)
                    {
                        var line = shapeBase as LineShape;
                        line.StartPoint = TranslatePoint(line.StartPoint);
                        line.EndPoint = TranslatePoint(line.EndPoint);
                        TranslateBoundingBox(shapeBase);
                    }
                    else
                        if (shapeBase is RectangleShape)
                        {
                            var rect = shapeBase as RectangleShape;
                            rect.TopLeft = TranslatePoint(rect.TopLeft);
                            TranslateBoundingBox(shapeBase);
                        }
                        else
                            if (shapeBase is PointShape)
                            {
                                var point = shapeBase as PointShape;
                                point.Point = TranslatePoint(point.Point);
                                TranslateBoundingBox(shapeBase);
                            }
                            else
                                if (shapeBase is PolygonShape)
                                {
                                    var point = shapeBase as PolygonShape;
                                    point.ApplyAllPoints(TranslatePoint);
                                    TranslateBoundingBox(shapeBase);
                                }
                                else
                                    if (shapeBase is CrackRegionShape)
                                    {
                                        var point = shapeBase as CrackRegionShape;
                                        point.ApplyAllPoints(TranslatePoint);
                                        TranslateBoundingBox(shapeBase);
                                    }
                                    else
                                        if (shapeBase is TextShape)
                                        {
                                            var point = shapeBase as TextShape;
                                            point.Position = TranslatePoint(point.Position);
                                            TranslateBoundingBox(shapeBase);
                                        }
            }

            /// <summary>
            /// An invalid box stays invalid and is not recomputed here. A valid box keeps its size
            /// and only its top-left corner moves. Example: dx = 3 and dy = -2 turn (10,10,5,5)
            /// into (13,8,5,5).
            /// </summary>
            private void TranslateBoundingBox(ShapeBase shapeBase)
            {
                if (shapeBase.BoundingBoxValid)
                {
                    var bb = shapeBase.BoundingBox;
                    shapeBase.BoundingBox = new Rect(TranslatePoint(bb.TopLeft),
                                                     new Size(bb.Width, bb.Height));
                }
            }

            /// <summary>
            /// This is a plain shift with no rounding, so fractional offsets are kept.
            /// </summary>
            private Point TranslatePoint(Point p)
            {
                return new Point(p.X + dx, p.Y + dy);
            }
        }

        /// <summary>
        /// Translates all shapes by dx, dy.
        /// Translates the bounding box, if valid.
        /// </summary>
        /// <param name="shapesData">ShapesData to be translated.</param>
        /// <param name="dx">Translation in x-direction.</param>
        /// <param name="dy">Translation in y-direction.</param>
        public static void Translate(this ShapesData shapesData, double dx, double dy)
        {
            // One action object serves every shape, so all shapes are shifted by the same dx and
            // dy.
            var action = new TranslateAction(dx, dy);
            
            var translationAction = new Action<ShapeBase>(action.Translate);

            shapesData.ApplyAction(translationAction);  
        }


        /// <summary>
        /// Translates all contained shapes by p.X, p.Y.
        /// Translates the bounding box, if valid.
        /// </summary>
        /// <param name="shapes">Shapes class to be translated.</param>
        /// <param name="p">Translation point.</param>
        public static void Translate(this ShapesBase shapes, Point p)
        {
            // The point's coordinates are used as the shift amounts, not as a destination.
            Translate(shapes, p.X, p.Y);
        }

        /// <summary>
        /// Translates all shapes by dx, dy.
        /// Translates the bounding box, if valid.
        /// </summary>
        /// <param name="shapes">Shapes class to be translated.</param>
        /// <param name="dx">Translation in x-direction.</param>
        /// <param name="dy">Translation in y-direction.</param>
        public static void Translate(this ShapesBase shapes, double dx, double dy)
        {
            var action = new TranslateAction(dx, dy);

            var translationAction = new Action<ShapeBase>(action.Translate);

            shapes.ApplyAction(translationAction);
        }



        private class CalcBoundingBoxAction
        {
            private readonly bool forceRecalc;

            public CalcBoundingBoxAction(bool forceRecalc)
            {
                this.forceRecalc = forceRecalc;
            }

            public void CalcBoundingBox(ShapeBase shapeBase)
            {
                // With forceRecalc false, only shapes without a valid box are computed. Existing
                // boxes are kept, including those shifted by Translate.
                if (forceRecalc || !shapeBase.BoundingBoxValid)
                {
                    shapeBase.CalcBoundingBox();
                }
            }
        }


        /// <summary>
        /// Calculates the bounding box 
        /// </summary>
        /// <param name="shapes"></param>
        /// <param name="forceRecalc">Force recalculation of bounding box</param>
        public static void CalcBoundingBoxes(this ShapesBase shapes, bool forceRecalc = true)
        {
            // forceRecalc defaults to true, so a plain call recomputes every box.
            var action = new CalcBoundingBoxAction(forceRecalc);
            var calcBBAction = new Action<ShapeBase>(action.CalcBoundingBox);

            shapes.ApplyAction(calcBBAction);
        }
    }
}
