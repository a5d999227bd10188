namespace Zenlelio.Micro.Processing;

using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ComponentModel;
using System.Xml.Serialization;

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(TypeName="ROI", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06")]
[XmlRoot(ElementName="ROI", Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class OMESchemaROI {
    
    private OMESchemaROIUnion itemField;
    
    private OMESchemaAnnotationRef[] annotationRefField;
    
    private string descriptionField;
    
    private string idField;
    
    private string nameField;
    
    private string namespaceField;
    
    [XmlElement("Union")]
    public OMESchemaROIUnion Item {
        get {
            return this.itemField;
        }
        set {
            this.itemField = value;
        }
    }
    
    [XmlElement("AnnotationRef", Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
    public OMESchemaAnnotationRef[] AnnotationRef {
        get {
            return this.annotationRefField;
        }
        set {
            this.annotationRefField = value;
        }
    }
    
    public string Description {
        get {
            return this.descriptionField;
        }
        set {
            this.descriptionField = value;
        }
    }
    
    [XmlAttribute()]
    public string ID {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
    
    [XmlAttribute()]
    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    [XmlAttribute(DataType="anyURI")]
    public string Namespace {
        get {
            return this.namespaceField;
        }
        set {
            this.namespaceField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(TypeName="ROIUnion", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06")]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class OMESchemaROIUnion {
    
    private OMESchemaShape[] shapeField;
    
    [XmlElement("Shape")]
    public OMESchemaShape[] Shape {
        get {
            return this.shapeField;
        }
        set {
            this.shapeField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(TypeName="Shape", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06")]
[XmlRoot(ElementName="Shape", Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class OMESchemaShape {

    private object itemField;

    private string descriptionField;

    private string nameField;

    private int fillField;

    private bool fillFieldSpecified;

    private ShapeFillRule fillRuleField;

    private bool fillRuleFieldSpecified;

    private int strokeField;

    private bool strokeFieldSpecified;

    private float strokeWidthField;

    private bool strokeWidthFieldSpecified;

    private string strokeDashArrayField;

    private ShapeLineCap lineCapField;

    private bool lineCapFieldSpecified;

    private Marker markerStartField;

    private bool markerStartFieldSpecified;

    private Marker markerEndField;

    private bool markerEndFieldSpecified;

    private string labelField;

    private ShapeFontFamily fontFamilyField;

    private bool fontFamilyFieldSpecified;

    private int fontSizeField;

    private bool fontSizeFieldSpecified;

    private ShapeFontStyle fontStyleField;

    private bool fontStyleFieldSpecified;

    private string idField;

    private int theZField;

    private bool theZFieldSpecified;

    private int theTField;

    private bool theTFieldSpecified;

    private int theCField;

    private bool theCFieldSpecified;

    private string transformField;

    [XmlElement("Text", typeof(OMESchemaText))]
    [XmlElement("Point", typeof(OMESchemaPoint))]
    [XmlElement("Line", typeof(OMESchemaLine))]
    [XmlElement("Ellipse", typeof(OMESchemaEllipse))]
    [XmlElement("Path", typeof(OMESchemaPath))]
    [XmlElement("Mask", typeof(OMESchemaMask))]
    [XmlElement("Polyline", typeof(OMESchemaPolyline))]
    [XmlElement("Rectangle", typeof(OMESchemaRectangle))]
    public object Item {
        get {
            return this.itemField;
        }
        set {
            this.itemField = value;
        }
    }

    public string Description {
        get {
            return this.descriptionField;
        }
        set {
            this.descriptionField = value;
        }
    }

    [XmlAttribute()]
    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }

    [XmlAttribute()]
    public int Fill {
        get {
            return this.fillField;
        }
        set {
            this.fillField = value;
        }
    }

    [XmlIgnore()]
    public bool FillSpecified {
        get {
            return this.fillFieldSpecified;
        }
        set {
            this.fillFieldSpecified = value;
        }
    }

    [XmlAttribute()]
    public ShapeFillRule FillRule {
        get {
            return this.fillRuleField;
        }
        set {
            this.fillRuleField = value;
        }
    }

    [XmlIgnore()]
    public bool FillRuleSpecified {
        get {
            return this.fillRuleFieldSpecified;
        }
        set {
            this.fillRuleFieldSpecified = value;
        }
    }

    [XmlAttribute()]
    public int Stroke {
        get {
            return this.strokeField;
        }
        set {
            this.strokeField = value;
        }
    }

    [XmlIgnore()]
    public bool StrokeSpecified {
        get {
            return this.strokeFieldSpecified;
        }
        set {
            this.strokeFieldSpecified = value;
        }
    }

    [XmlAttribute()]
    public float StrokeWidth {
        get {
            return this.strokeWidthField;
        }
        set {
            this.strokeWidthField = value;
        }
    }

    [XmlIgnore()]
    public bool StrokeWidthSpecified {
        get {
            return this.strokeWidthFieldSpecified;
        }
        set {
            this.strokeWidthFieldSpecified = value;
        }
    }

    [XmlAttribute()]
    public string StrokeDashArray {
        get {
            return this.strokeDashArrayField;
        }
        set {
            this.strokeDashArrayField = value;
        }
    }

    [XmlAttribute()]
    public ShapeLineCap LineCap {
        get {
            return this.lineCapField;
        }
        set {
            this.lineCapField = value;
        }
    }

    [XmlIgnore()]
    public bool LineCapSpecified {
        get {
            return this.lineCapFieldSpecified;
        }
        set {
            this.lineCapFieldSpecified = value;
        }
    }

    [XmlAttribute()]
    public Marker MarkerStart {
        get {
            return this.markerStartField;
        }
        set {
            this.markerStartField = value;
        }
    }

    [XmlIgnore()]
    public bool MarkerStartSpecified {
        get {
            return this.markerStartFieldSpecified;
        }
        set {
            this.markerStartFieldSpecified = value;
        }
    }

    [XmlAttribute()]
    public Marker MarkerEnd {
        get {
            return this.markerEndField;
        }
        set {
            this.markerEndField = value;
        }
    }

    [XmlIgnore()]
    public bool MarkerEndSpecified {
        get {
            return this.markerEndFieldSpecified;
        }
        set {
            this.markerEndFieldSpecified = value;
        }
    }

    [XmlAttribute()]
    public string Label {
        get {
            return this.labelField;
        }
        set {
            this.labelField = value;
        }
    }

    [XmlAttribute()]
    public ShapeFontFamily FontFamily {
        get {
            return this.fontFamilyField;
        }
        set {
            this.fontFamilyField = value;
        }
    }

    [XmlIgnore()]
    public bool FontFamilySpecified {
        get {
            return this.fontFamilyFieldSpecified;
        }
        set {
            this.fontFamilyFieldSpecified = value;
        }
    }

    [XmlAttribute()]
    public int FontSize {
        get {
            return this.fontSizeField;
        }
        set {
            this.fontSizeField = value;
        }
    }

    [XmlIgnore()]
    public bool FontSizeSpecified {
        get {
            return this.fontSizeFieldSpecified;
        }
        set {
            this.fontSizeFieldSpecified = value;
        }
    }

    [XmlAttribute()]
    public ShapeFontStyle FontStyle {
        get {
            return this.fontStyleField;
        }
        set {
            this.fontStyleField = value;
        }
    }

    [XmlIgnore()]
    public bool FontStyleSpecified {
        get {
            return this.fontStyleFieldSpecified;
        }
        set {
            this.fontStyleFieldSpecified = value;
        }
    }

    [XmlAttribute()]
    public string ID {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }

    [XmlAttribute()]
    public int TheZ {
        get {
            return this.theZField;
        }
        set {
            this.theZField = value;
        }
    }

    [XmlIgnore()]
    public bool TheZSpecified {
        get {
            return this.theZFieldSpecified;
        }
        set {
            this.theZFieldSpecified = value;
        }
    }

    [XmlAttribute()]
    public int TheT {
        get {
            return this.theTField;
        }
        set {
            this.theTField = value;
        }
    }

    [XmlIgnore()]
    public bool TheTSpecified {
        get {
            return this.theTFieldSpecified;
        }
        set {
            this.theTFieldSpecified = value;
        }
    }

    [XmlAttribute()]
    public int TheC {
        get {
            return this.theCField;
        }
        set {
            this.theCField = value;
        }
    }

    [XmlIgnore()]
    public bool TheCSpecified {
        get {
            return this.theCFieldSpecified;
        }
        set {
            this.theCFieldSpecified = value;
        }
    }

    [XmlAttribute()]
    public string Transform {
        get {
            return this.transformField;
        }
        set {
            this.transformField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(TypeName="Ellipse", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06")]
[XmlRoot(ElementName="Ellipse", Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class OMESchemaEllipse {
    
    private float xField;
    
    private float yField;
    
    private float radiusXField;
    
    private float radiusYField;
    
    [XmlAttribute()]
    public float X {
        get {
            return this.xField;
        }
        set {
            this.xField = value;
        }
    }
    
    [XmlAttribute()]
    public float Y {
        get {
            return this.yField;
        }
        set {
            this.yField = value;
        }
    }
    
    [XmlAttribute()]
    public float RadiusX {
        get {
            return this.radiusXField;
        }
        set {
            this.radiusXField = value;
        }
    }
    
    [XmlAttribute()]
    public float RadiusY {
        get {
            return this.radiusYField;
        }
        set {
            this.radiusYField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(TypeName="Line", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06")]
[XmlRoot(ElementName="Line", Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class OMESchemaLine {
    
    private float x1Field;
    
    private float y1Field;
    
    private float x2Field;
    
    private float y2Field;
    
    [XmlAttribute()]
    public float X1 {
        get {
            return this.x1Field;
        }
        set {
            this.x1Field = value;
        }
    }
    
    [XmlAttribute()]
    public float Y1 {
        get {
            return this.y1Field;
        }
        set {
            this.y1Field = value;
        }
    }
    
    [XmlAttribute()]
    public float X2 {
        get {
            return this.x2Field;
        }
        set {
            this.x2Field = value;
        }
    }
    
    [XmlAttribute()]
    public float Y2 {
        get {
            return this.y2Field;
        }
        set {
            this.y2Field = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(TypeName="Mask", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06")]
[XmlRoot(ElementName="Mask", Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class OMESchemaMask {
    
    private OMESchemaBinData[] binDataField;
    
    private float xField;
    
    private float yField;
    
    private float widthField;
    
    private float heightField;
    
    [XmlElement("BinData", Namespace="http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06")]
    public OMESchemaBinData[] BinData {
        get {
            return this.binDataField;
        }
        set {
            this.binDataField = value;
        }
    }
    
    [XmlAttribute()]
    public float X {
        get {
            return this.xField;
        }
        set {
            this.xField = value;
        }
    }
    
    [XmlAttribute()]
    public float Y {
        get {
            return this.yField;
        }
        set {
            this.yField = value;
        }
    }
    
    [XmlAttribute()]
    public float Width {
        get {
            return this.widthField;
        }
        set {
            this.widthField = value;
        }
    }
    
    [XmlAttribute()]
    public float Height {
        get {
            return this.heightField;
        }
        set {
            this.heightField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(TypeName="Path", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06")]
[XmlRoot(ElementName="Path", Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class OMESchemaPath {
    
    private string definitionField;
    
    [XmlAttribute()]
    public string Definition {
        get {
            return this.definitionField;
        }
        set {
            this.definitionField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(TypeName="Point", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06")]
[XmlRoot(ElementName="Point", Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class OMESchemaPoint {
    
    private float xField;
    
    private float yField;
    
    [XmlAttribute()]
    public float X {
        get {
            return this.xField;
        }
        set {
            this.xField = value;
        }
    }
    
    [XmlAttribute()]
    public float Y {
        get {
            return this.yField;
        }
        set {
            this.yField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(TypeName="Polyline", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06")]
[XmlRoot(ElementName="Polyline", Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
public class OMESchemaPolyline {

    private string pointsField;

    private bool closedField;

    public OMESchemaPolyline() {
        this.closedField = false;
    }

    [XmlAttribute()]
    public string Points {
        get {
            return this.pointsField;
        }
        set {
            this.pointsField = value;
        }
    }

    [XmlAttribute()]
    [DefaultValue(false)]
    public bool Closed {
        get {
            return this.closedField;
        }
        set {
            this.closedField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(TypeName="Rectangle", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06")]
[XmlRoot(ElementName="Rectangle", Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class OMESchemaRectangle {
    
    private float xField;
    
    private float yField;
    
    private float widthField;
    
    private float heightField;
    
    [XmlAttribute()]
    public float X {
        get {
            return this.xField;
        }
        set {
            this.xField = value;
        }
    }
    
    [XmlAttribute()]
    public float Y {
        get {
            return this.yField;
        }
        set {
            this.yField = value;
        }
    }
    
    [XmlAttribute()]
    public float Width {
        get {
            return this.widthField;
        }
        set {
            this.widthField = value;
        }
    }
    
    [XmlAttribute()]
    public float Height {
        get {
            return this.heightField;
        }
        set {
            this.heightField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(TypeName="Text", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06")]
[XmlRoot(ElementName="Text", Namespace="http://www.openmicroscopy.org/Schemas/ROI/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class OMESchemaText {
    
    private string valueField;
    
    private float xField;
    
    private float yField;
    
    public string Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
    
    [XmlAttribute()]
    public float X {
        get {
            return this.xField;
        }
        set {
            this.xField = value;
        }
    }
    
    [XmlAttribute()]
    public float Y {
        get {
            return this.yField;
        }
        set {
            this.yField = value;
        }
    }
}
