/*
 * Turns a text box into an overlay annotation whose position can be stored as fractions of a
 * subset region instead of as absolute coordinates. Whenever subset bounds are known, SetRectangle
 * converts incoming absolute positions into fractions, and GetGeometryCore maps them back when
 * drawing, so the box keeps its place within the subset. The isRelativePositionSet flag records
 * which form Left and Top hold: loading from XML clears it, and the next ActualSubsetBounds
 * assignment does the conversion and sets it again. The icon is picked from DataSource, and the
 * display name becomes the localized tag for DataSource while it still equals the category name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Graphics
{
    #region FrequentAnnotationsGraphics

    [GraphicElement ("FrequentAnnotationsGraphics", "Overlay", @"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayText")]
    public class FrequentAnnotationsGraphics : TextBoxGraphics
    {
        #region Private fields

        /// <summary>
        /// Region that the relative Left and Top are measured against; while it is null,
        /// SetRectangle and GetGeometryCore both use Left and Top as absolute coordinates.
        /// </summary>
        private SubsetBounds actualSubsetBounds;
        /// <summary>
        /// True when Left and Top already hold fractions of the subset; false after an XML load,
        /// when they hold absolute values that still wait for a subset to convert against.
        /// </summary>
        private bool isRelativePositionSet = true;

        #endregion

        #region Constructors

        public FrequentAnnotationsGraphics()
            : base ("FrequentAnnotationsGraphics")
        {
        }

        public SubsetBounds ActualSubsetBounds
        {
            get { return actualSubsetBounds; }
            set 
            { 
                // The new bounds must be stored before SetRectangle runs, because the conversion
                // divides by them; the flag is then set so that later assignments do not convert
                // the fractions a second time.
                actualSubsetBounds = value;
                if (!isRelativePositionSet)
                {
                    SetRectangle(Left, Top, Width, Height);
                    isRelativePositionSet = true;
                }
            }
        }

        public bool IsRelativePositionSet
        {
            get { return isRelativePositionSet; }
            set { isRelativePositionSet = value; }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Converts absolute coordinates to fractions of the subset: StartX 100, SizeX 200 and left
        /// 150 give 0.25. A left exactly at StartX gives 0.
        /// </summary>
        public override void SetRectangle(double left, double top, double width, double height)
        {
            // With bounds set, every call treats the incoming position as absolute, whatever the
            // flag says; width and height pass through unscaled, so only the position is relative.
            if(actualSubsetBounds != null)
            {
                double tempLeftVal = left - actualSubsetBounds.StartX;
                if(tempLeftVal != 0)
                {
                    left = tempLeftVal / actualSubsetBounds.SizeX;
                }
                else
                {
                    left = 0;
                }

                double tempTopVal = top - actualSubsetBounds.StartY ;
                if(tempTopVal != 0)
                {
                    top = tempTopVal / actualSubsetBounds.SizeY;
                }
                else
                {
                    top = 0;
                }
            }

            base.SetRectangle(left, top, width, height);
        }
        #endregion

        #region Protected overrides
        protected override string GetIconNameCore()
        {
            // Exact data-source names are checked first; a null DataSource matches no case and
            // falls through to the default icon.
            switch (DataSource)
            {
                case "AcquisitionTime":
                    return "ToolBarAcquisitionTime";
                case "FocusPosition":
                    return "ToolBarAbsoluteFocus";
                case "ExposureTime":
                    return "ToolBarExposureTime";
                case "MultiChannelName":
                    return "ToolBarChannelName";
                default:
                    break;
            }

            // The prefix tests catch any data source whose name begins with one of these base
            // names.
            if (DataSource != null)
            {
                if (DataSource.StartsWith("ImageRelativeTime"))
                {
                    return "ToolBarRelativeTime";
                }
                else if (DataSource.StartsWith("ImageRelFocusPosition"))
                {
                    return "ToolBarRelativeFocus";
                }
            }

            return "OverlayText";
        }

        protected override Brush GetIconStokeCore()
        {
            return this.Foreground;
        }

        protected override bool IsNameModified()
        {
            // The name counts as unmodified only while it equals the text that the Tags group
            // gives for the current DataSource.
            string localizedDataSourceName = Localizer.Instance.GetGroupedString("Tags", DataSource, DataSource);
            if (Name == localizedDataSourceName)
            {
                return false;
            }

            return true;
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName == "DataSource")
            {
                // A name that still equals the category is taken as never edited, so it follows
                // the new data source; any other name is left alone.
                if (this.Name == LocalizedCategory)
                {
                    this.Name = Localizer.Instance.GetGroupedString("Tags", DataSource, DataSource);
                }
            }
            else if(e.PropertyName == "Foreground")
            {
                // The icon stroke is the Foreground brush, so a change to it is reported as well.
                OnPropertyChanged("IconStroke");
            }
        }

        protected override Geometry GetGeometryCore()
        {
            double left = Left;
            double top = Top;
            double width = Width;
            double height = Height;
            double minWidth = 10;            

            // Converts the stored fractions back to absolute values: StartX 100, SizeX 200 and
            // left 0.25 give 150. This is skipped while the flag is false, because Left and Top
            // are then already absolute.
            if(actualSubsetBounds != null && isRelativePositionSet)
            {
                left = actualSubsetBounds.StartX + (actualSubsetBounds.SizeX * left);
                top = actualSubsetBounds.StartY + (actualSubsetBounds.SizeY * top);
            }
            double offset = 1;
            if (LineDrawStyle != LineDrawStyle.None)
            {
                // Border padding is 1 with no line, else twice the stroke with a floor of 2:
                // thickness 0.5 gives 2, and thickness 3 gives 6.
                offset = (2 > StrokeThickness * 2) ? 2 : StrokeThickness * 2;
            }

            GraphicElementText textElement = TextCollection.GetTextElement("Custom");
            if (textElement != null)
            {
                // Relative text sizes the box to the text plus padding on both sides, at least 10
                // each way; otherwise only the height grows when the text would not fit, and the
                // width stays as set.
                if (textElement.PositionType == GraphicElementText.TextPositionType.RelativePosition)
                {
                    width = Math.Max(textElement.RenderedSize.Width + 2 * offset, minWidth);
                    height = Math.Max(textElement.RenderedSize.Height + 2 * offset, minWidth);
                }
                else
                {
                    double textHeight = Math.Max(textElement.RenderedSize.Height + 2 * offset, minWidth);
                    if (height < textHeight)
                    {
                        height = textHeight;
                    }
                }
            }

            return new RectangleGeometry(new Rect(left, top, width, height));
        }

        protected override void CloneCore(GraphicElement sourceElement)
        {
            base.CloneCore(sourceElement);
            FrequentAnnotationsGraphics sourceFrequentAnnotationsGraphics = sourceElement as FrequentAnnotationsGraphics;
            // The copy shares the same subset bounds object and the same relative or absolute
            // state, so its Left and Top are read the same way.
            actualSubsetBounds = sourceFrequentAnnotationsGraphics.actualSubsetBounds;
            isRelativePositionSet = sourceFrequentAnnotationsGraphics.isRelativePositionSet;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            IXStorage geomerySt = st.GetElement("Geometry");

            if (geomerySt != null)
            {
                Left = geomerySt.GetElementValue("Left", Left);
                Top = geomerySt.GetElementValue("Top", Top);
                // The Left and Top just read are absolute, so the flag is cleared; the next
                // ActualSubsetBounds assignment turns them into fractions.
                isRelativePositionSet = false;
                Width = geomerySt.GetElementValue("Width", Width);
                Height = geomerySt.GetElementValue("Height", Height);
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            IXStorage geomerySt = st.OpenElement("Geometry");

            if (geomerySt != null)
            {
                // Bounds is written instead of the stored Left and Top, which may hold fractions;
                // the loader treats what it reads as absolute.
                geomerySt.AddElementValue("Left", Bounds.Left);
                geomerySt.AddElementValue("Top", Bounds.Top);
                geomerySt.AddElementValue("Width", Bounds.Width);
                geomerySt.AddElementValue("Height", Bounds.Height);
            }
        }
        #endregion
    }
    #endregion
}
