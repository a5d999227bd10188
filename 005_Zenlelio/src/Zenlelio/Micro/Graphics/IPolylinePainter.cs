/*
 * Internal disposable drawing contract built on System.Drawing colors, points and fonts. Beside
 * immediate line and polygon calls that take a color, it hands out paths, pens, brushes and fonts
 * as untyped objects through out parameters, and each kind has a matching Destroy method taking
 * the object by ref. The path Fill and Draw calls have overloads taking either such an object or a
 * plain color.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace Zenlelio.Micro.Graphics
{
    internal interface IPolylinePainter : IDisposable
    {
        void DrawLines(Color color, Point[] points, int pointsCount);

        void FillPolygon(Color color, Point[] points, int pointsCount);

        // Structured Rendering

        void CreatePath(out object path);
        void AddPolygon(object path, Point[] points, int pointsCount);
        void FillPath(object path, object brush);
        void FillPath(object path, Color color);
        void DrawPath(object path, object pen);
        void DrawPath(object path, Color color);
        /// <summary>
        /// Passed by ref, so the implementation can clear the caller's variable once the path is
        /// released.
        /// </summary>
        void DestroyPath(ref object path);

        void CreatePen(Color color, float width, out object pen);
        void DestroyPen(ref object pen);

        void CreateSolidBrush(Color color, out object brush);
        void DestroyBrush(ref object brush);

        void DrawLine(Point p1, Point p2, object pen);

        void FillEllipse(object brush, int x, int y, int width, int height);
        void DrawEllipse(object pen, int x, int y, int width, int height);

        void DrawRectangle(object pen, int x, int y, int width, int height);
        void FillRectangle(object brush, int x, int y, int width, int height);

        void DrawPolygon(object pen, Point[] points, int pointsCount);
        void FillPolygon(object brush, Point[] points, int pointsCount);

        void CreateFont(string familyName, float emSize, GraphicsUnit unit, out object font);
        void DestroyFont(ref object font);

        void DrawString(string s, object font, object brush, PointF p);

        void Clear(Color color);
        void Flush();
    }
}
