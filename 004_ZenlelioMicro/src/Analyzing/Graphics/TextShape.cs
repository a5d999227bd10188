/*
 * Holds one text label and the point it is placed at, with constructors that set the text, the
 * position, both or neither.
 */
using System;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>TextShape</summary>
    [Serializable]
    internal class TextShape : ShapeBase
    {
        #region Fields
        /// <summary>text</summary>
        private string text;
        /// <summary>position</summary>
        private Point position;
        #endregion
        #region Constructors
        /// <summary>Initializes a new instance of the <see cref="TextShape" /> class</summary>
        /// <param name="shapeID">int</param>
        public TextShape(int shapeID) : base(shapeID) { }
        /// <summary>Initializes a new instance of the <see cref="TextShape" /> class</summary>
        public TextShape() : this(GenerateShapeID()) { }
        /// <summary>Initializes a new instance of the <see cref="TextShape" /> class</summary>
        /// <param name="shapeID">int</param>
        /// <param name="text">string</param>
        public TextShape(int shapeID, string text) : base(shapeID)
        {
            // Only the text is set here, so the position stays at (0,0).
            Text = text;
        }
        /// <summary>Initializes a new instance of the <see cref="TextShape" /> class</summary>
        /// <param name="text">string</param>
        public TextShape(string text) : this(GenerateShapeID(), text) { }
        /// <summary>Initializes a new instance of the <see cref="TextShape" /> class</summary>
        /// <param name="text">string</param>
        /// <param name="position">Point</param>
        public TextShape(string text, Point position) : this(GenerateShapeID(), text, position) { }
        /// <summary>Initializes a new instance of the <see cref="TextShape" /> class</summary>
        /// <param name="shapeID">int</param>
        /// <param name="text">string</param>
        /// <param name="position">Point</param>
        public TextShape(int shapeID, string text, Point position) : base(shapeID)
        {
            // Both values go through the property setters, which store them without checks.
            Text = text;
            Position = position;
        }
        #endregion
        #region Properties
        /// <summary>Gets or sets Text</summary>
        public string Text
        {
            // A stored null reads back as an empty string, so readers never get null, although the
            // field itself still holds null, for example after new TextShape(null).
            get { return text ?? string.Empty; }
            set { text = value; }
        }
        /// <summary>Gets or sets Position</summary>
        public Point Position
        {
            get { return position; }
            set { position = value; }
        }
        #endregion
    }
}
