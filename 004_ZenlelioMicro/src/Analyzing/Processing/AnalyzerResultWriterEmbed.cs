/*
 * Keeps analysis results in memory. Write post-measures the region tree and makes one table
 * document and one shape feature-vector list per region class. It then walks the tree from the
 * root and appends each instance's feature row and shape vector to its class. Tables, access views
 * and shape lists sit in 256-slot arrays indexed by region class ID, and the collections are also
 * exposed through the properties. GetShapesData reads ShapesCollection, so it returns null until
 * Write has run; it turns the stored vectors into drawable shape groups colored by parent class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Document;
using CyriTix;

using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Analyzing.Graphics;
using System.Windows;
using System.Windows.Media;



namespace Zenlelio.Micro.Analyzing.Processing
{
    class AnalyzerResultWriterEmbed : AnalyzerResultWriterBase
    {
        #region fields
        /// <summary>
        /// Indexed directly by region class ID, so IDs must lie in 0..255; a slot stays null for a
        /// class that Write did not set up.
        /// </summary>
        TableDocument[] tables = new TableDocument[256];
        DataTableAccessView[] tableAccessViews = new DataTableAccessView[256];
        FeatureVectors[] shapesList = new FeatureVectors[256];
        /// <summary>
        /// The region collections are only stored by Write and handed out through the properties;
        /// this class does not otherwise read them.
        /// </summary>
        Regions2dCollection regscollaccu = null;
        Region2dInstanceCollection ricaccu = null;
        TableDocumentCollection tablecollaccu = null;
        FeatureVectorsCollection shapesCollection = null;
        #endregion

        #region constructors
        public AnalyzerResultWriterEmbed()
        {
        }
        #endregion

        #region properties
        public Regions2dCollection RegionsCollection { get => regscollaccu; set => regscollaccu = value; }
        public Region2dInstanceCollection RegionInstanceCollection { get => ricaccu; set => ricaccu = value; }
        public TableDocumentCollection TableDocumentCollection { get => tablecollaccu; set => tablecollaccu = value; }
        public FeatureVectorsCollection ShapesCollection { get => shapesCollection; set => shapesCollection = value; }


        /// <summary>
        /// Reverses CodeShapesID: the low byte is the region class ID and the next byte is the
        /// shape type, so 773 decodes to class 5 and type value 3.
        /// </summary>
        public static void DecodeShapesID(int shapesID, out int regionClassID, out DrawShapesType shapesType)
        {
            regionClassID = shapesID & 0xff;
            shapesType = (DrawShapesType)((shapesID >> 8) & 0xff);
        }

        /// <summary>
        /// Packs the shape type into bits 8-15 and the region class ID into bits 0-7; for class 5
        /// and type value 3 the result is (3 &lt;&lt; 8) | 5 = 773. Bits above the low byte of
        /// either input are dropped, so class 261 encodes like class 5.
        /// </summary>
        internal static int CodeShapesID(int regionClassID, DrawShapesType shapesType)
        {
            int a = ((int)shapesType & 0xff);
            int b = (regionClassID & 0xff);
            return (a << 8) | b;
        }

        /// <summary>
        /// Maps a draw-feature name to its shape type; DrawBoundingRectangle and any name not
        /// listed both give BoundingPolygon, and DrawDiameter is drawn as a Circle.
        /// </summary>
        internal static DrawShapesType FeatureName2DrawShapesType(string featureName)
        {
            DrawShapesType dst = DrawShapesType.BoundingPolygon;
            switch (featureName)
            {
                case "DrawPolygon":
                    dst = DrawShapesType.Polygon;
                    break;
                case "DrawBoundingRectangle":
                    dst = DrawShapesType.BoundingPolygon;
                    break;
                case "DrawOuterBoundingPolygon":
                    dst = DrawShapesType.OuterBoundingPolygon;
                    break;
                case "DrawOrientedRectangle":
                    dst = DrawShapesType.OrientedRectangle;
                    break;
                case "DrawOctangle":
                    dst = DrawShapesType.Octangle;
                    break;
                case "DrawFourierPolygon":
                    dst = DrawShapesType.FourierPolygon;
                    break;
                case "DrawDiameter":
                    dst = DrawShapesType.Circle;
                    break;
                case "DrawCenter":
                    dst = DrawShapesType.Center;
                    break;
                case "DrawFeretMin":
                    dst = DrawShapesType.FeretMin;
                    break;
                case "DrawFeretMax":
                    dst = DrawShapesType.FeretMax;
                    break;
                case "DrawText":
                    dst = DrawShapesType.Text;
                    break;
            }
            return dst;
        }



        /// <summary>
        /// Builds drawable shape groups from ShapesCollection in two passes per region class. The
        /// first instance's values decide which group each column gets, and then every instance's
        /// values are added to those groups. Classes whose first instance is missing, or whose
        /// parent class cannot be found, are skipped. Each group is added to the result and also
        /// kept in a per-class list, so the second pass can find it by column.
        /// </summary>
        public ShapesData GetShapesData(ImageAnalysisSetting ias)
        {
            if(shapesCollection == null)
                return null;
            ShapesData ret = new ShapesData();
            List<ShapesBase>[] l = new List<ShapesBase>[256];
            foreach(FeatureVectors fv in shapesCollection)
            {
                if(fv.Count >= 1 && fv[0] != null)
                {
                    int rcid = fv.ID;
                    // Shapes take the parent class's color rather than the class's own; a class
                    // without a parent draws nothing.
                    RegionClass rcparent = ias.GetRegionClassParent(rcid);
                    if(rcparent != null)
                    {
                        // isRoot is true when the parent's ID is 0, and it switches text labels to
                        // "Name = value" lines.
                        bool isRoot = rcparent.ID == 0;
                        int indexFT = 0;
                        bool useRed = false;
                        Color sc = useRed ? Color.FromRgb(255, 0, 0) : rcparent.Color;
                        // lsb holds the groups in the order their columns appear in the first
                        // instance. The second pass looks up a column's group by its index j and
                        // adds to it only when the group's type matches the value's type.
                        List<ShapesBase> lsb = new List<ShapesBase>();
                        l[rcid] = lsb;
                        object[] shapesData = fv[0].Features;
                        FeatureDescriptorCollection fdc = fv.FeatureDescriptors;
                        // All non-shape, non-point columns of a class share one text group,
                        // created at the first such column; if the class has none, tss stays null
                        // and no text is produced.
                        TextShapes tss = null;
                        for(int i = 0; i < shapesData.Length; i++)
                        {
                            object o = shapesData[i];
                            DrawShapesType dst = DrawShapesType.Polygon;
                            // A column beyond the descriptor list keeps Polygon as its type.
                            if(i < fdc.Count)
                            {
                                FeatureDescriptor fd = fdc[i];
                                dst = FeatureName2DrawShapesType(fd.Name);
                            }
                            if (o is RectangleShape)
                            {
                                RectangleShapes rs = new RectangleShapes(CodeShapesID(rcid, dst), sc);
                                ret.AddShapes(rs);
                                lsb.Add(rs);
                            }
                            else if (o is CircleShape)
                            {
                                CircleShapes cs = new CircleShapes(CodeShapesID(rcid, dst), sc);
                                ret.AddShapes(cs);
                                lsb.Add(cs);
                            }
                            else if (o is PointShape)
                            {
                                PointShapes ps = new PointShapes(CodeShapesID(rcid, dst), sc);
                                ret.AddShapes(ps);
                                lsb.Add(ps);
                            }
                            else if (o is PolygonShape)
                            {
                                PolygonShapes ps = new PolygonShapes(CodeShapesID(rcid, dst), sc);
                                ret.AddShapes(ps);
                                lsb.Add(ps);
                            }
                            else if (o is LineShape)
                            {
                                LineShapes ls = new LineShapes(CodeShapesID(rcid, dst), sc);
                                ret.AddShapes(ls);
                                lsb.Add(ls);
                            }
                            else if (!(o is Point) && tss == null)
                            {
                                // Text groups always use the Text type, whatever the column's
                                // descriptor says.
                                TextShapes ts = new TextShapes(CodeShapesID(rcid, DrawShapesType.Text), sc);
                                ret.AddShapes(ts);
                                lsb.Add(ts);

                                tss = ts;
                            }
                            else
                            {
                                lsb.Add(null);
                            }
                        }
                        // pt holds the last Point value seen and is where the next text label is
                        // placed; it starts at the origin and carries over from one instance to
                        // the next.
                        Point pt = new Point();
                        for (int i = 0; i < fv.Count; i++)
                        {
                            FeatureVector foi = fv[i];
                            if (foi != null)
                            {
                                object[] shapesInstance = foi.Features;
                                StringBuilder sb = new StringBuilder();
                                indexFT = 0;
                                for (int j = 0; j < shapesInstance.Length; j++)
                                {
                                    object o = shapesInstance[j];
                                    // Each shape value goes into the group at the same column
                                    // index, and only when that group has the matching type;
                                    // otherwise the value is dropped.
                                    if(o is RectangleShape rs)
                                    {
                                        if(lsb[j] is RectangleShapes rs_)
                                        {
                                            rs_.Add(rs);
                                        }
                                    }
                                    else if(o is CircleShape cs)
                                    {
                                        if (lsb[j] is CircleShapes cs_)
                                        {
                                            cs_.Add(cs);
                                        }
                                    }
                                    else if (o is PointShape ps)
                                    {
                                        if (lsb[j] is PointShapes ps_)
                                        {
                                            ps_.Add(ps);
                                        }
                                    }
                                    else if (o is PolygonShape pgs)
                                    {
                                        if (lsb[j] is PolygonShapes pgs_)
                                        {
                                            pgs_.Add(pgs);
                                        }
                                    }
                                    else if (o is LineShape ls)
                                    {
                                        if (lsb[j] is LineShapes ls_)
                                        {
                                            ls_.Add(ls);
                                        }
                                    }
                                    else if (o is Point pt_)
                                    {
                                        // A Point value is not drawn; it only sets the anchor for
                                        // the text label.
                                        pt = pt_;
                                    }
                                    else if(tss != null)
                                    {
                                        string stext;
                                        if (o is double d)
                                        {
                                            // Doubles are rounded to three decimals with midpoints
                                            // away from zero, so 1.23456 shows as 1.235;
                                            // string.Format then uses the current culture's
                                            // decimal separator.
                                            d = Math.Round(d, 3, MidpointRounding.AwayFromZero);
                                            stext = string.Format("{0}", d);
                                        }
                                        else if(o is bool b)
                                        {
                                            // Written in lower case, whereas bool.ToString would
                                            // give True or False.
                                            if (b)
                                                stext = "true";
                                            else
                                                stext = "false";
                                        }
                                        else if (o != null)
                                        {
                                            stext = o.ToString();
                                        }
                                        else
                                        {
                                            stext = string.Empty;
                                        }
                                        // Empty texts, including those from null values, add no
                                        // line; every other value goes on its own line.
                                        if(!string.IsNullOrEmpty(stext))
                                        {
                                            if (sb.Length != 0)
                                                sb.AppendLine();
                                            if(isRoot)
                                            {
                                                FeatureDescriptorCollection dfdc = fv.DisplayFeatureDescriptors;
                                                // Only while indexFT is still 0 is the class name
                                                // written as a heading line ending in a colon.
                                                if (indexFT == 0)
                                                {
                                                    RegionClass rc = ias.GetRegionClass(rcid);
                                                    if (rc != null)
                                                    {
                                                        sb.AppendFormat("{0}:", rc.Name);
                                                        sb.AppendLine();
                                                    }
                                                }
                                                // Labels come from DisplayFeatureDescriptors in
                                                // order, one per written value; once they run out,
                                                // the label is "?".
                                                string nameft = "?";
                                                if (indexFT < dfdc.Count)
                                                {
                                                    nameft = dfdc[indexFT++].NameLocalized;
                                                }
                                                sb.AppendFormat("{0} = {1}", nameft, stext);
                                            }
                                            else
                                            {
                                                sb.Append(stext);
                                            }
                                        }
                                        // When the instance's last column is reached in this
                                        // branch, the finished label is added as one TextShape at
                                        // pt, tagged with the raw class ID.
                                        if(j == (shapesInstance.Length - 1))
                                        {
                                            TextShape ts = new TextShape(rcid, sb.ToString(), pt);
                                            tss.Add(ts);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Replaces the tables and shape lists from any earlier call, and always writes the whole
        /// hierarchy because mode is not read here. ric and regscoll are stored before the null
        /// check, so they are set even when analyzerData is null.
        /// </summary>
        public override void Write(Analyzer2dData analyzerData, Region2dInstanceCollection ric, Regions2dCollection regscoll, int mode)
        {
            RegionInstanceCollection = ric;
            RegionsCollection = regscoll;
           
            // write regions data
            if (analyzerData == null)
                return;
            ImageAnalysisSetting ias = analyzerData.ImageAnalysisSetting;
            Measure2d measure = analyzerData.Measure;
            Scaling scaling = measure.Scaling;
            IntensityUnits iunit = measure.IntensityUnits;

            // postmeasure of all regions (including complex features)
            measure.PostMeasureHierarchy(ric);

            TableDocumentCollection = new TableDocumentCollection();
            ShapesCollection = new FeatureVectorsCollection();

            var regionClassList = ias.GetRegionClassList(true, false);
            foreach (var rc in regionClassList)
            {
                TableDocument td = new TableDocument();
                td.ID = rc.ID;
                td.Name = rc.Name;
                // InitializeHeader sets the table's columns from the class features, image scaling
                // and intensity units; AddDataRow later fills rows against these columns.
                Measure2d.InitializeHeader(td, rc.Features, scaling, iunit);
                tables[rc.ID] = td;
                tableAccessViews[rc.ID] = td.AccessDataView;
                TableDocumentCollection.Add(td);
                // Locked for the whole tree walk below and unlocked only after every row has been
                // added.
                td.TableConfigView.LockEventHandling(true);

                #region shapes
                FeatureVectors fv = new FeatureVectors();
                fv.ID = rc.ID;
                // The shape list's descriptors come from the class's draw features; GetShapesData
                // later maps their names to shape types.
                fv.InitializeDrawFeatureDescription(rc.DrawFeatures, rc.Features, scaling, iunit);
                shapesList[rc.ID] = fv;
                ShapesCollection.Add(fv);
                #endregion
            }

            {
                // MakeRootInstance builds the top of the tree from the setting's root class;
                // WriteHierarchy then visits each part before its parent.
                Region2dInstance ri = ric.MakeRootInstance(ias.Root);
                WriteHierarchy(ri);
                foreach (var td in TableDocumentCollection)
                {
                    td.TableConfigView.LockEventHandling(false);
                }
            }
        }
        #endregion

        /// <summary>
        /// Depth-first and post-order: all parts of an instance are written before the instance
        /// itself. An instance without a feature or shape vector is skipped for that output only,
        /// and its parts are still written.
        /// </summary>
        internal void WriteHierarchy(Region2dInstance ri)
        {
            if (ri == null)
                return;
            for (int i = 0, c = ri.Parts.Count; i < c; i++)
            {
                WriteHierarchy(ri.Parts[i]);
            }
            int id = ri.RegionClass.ID;
            if (ri.FeatureVector != null)
            {
                FeatureVector dr = ri.FeatureVector;
                // The row goes to the access view of the instance's own class, so that slot must
                // have been set up by Write.
                tableAccessViews[id].AddDataRow(dr.Features);
            }
            if (ri.ShapeVector != null)
            {
                FeatureVector fd = ri.ShapeVector;
                shapesList[id].Add(fd);
            }
        }



    }
}
