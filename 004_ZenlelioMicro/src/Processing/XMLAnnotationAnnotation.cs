namespace Zenlelio.Micro.Processing;

using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ComponentModel;
using System.Xml.Serialization;

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
[XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class ListAnnotation : OMESchemaAnnotation {
    
    public ListAnnotation() {
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
[XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class LongAnnotation : OMESchemaAnnotation {
    
    private long valueField;
    
    public long Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
[XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class TagAnnotation : OMESchemaAnnotation {
    
    private string valueField;
    
    public string Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
[XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class TermAnnotation : OMESchemaAnnotation {
    
    private string valueField;
    
    public string Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
[XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class TimestampAnnotation : OMESchemaAnnotation {
    
    private System.DateTime valueField;
    
    public System.DateTime Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
[XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class XMLAnnotation : OMESchemaAnnotation {
    
    private XMLAnnotationValue valueField;
    
    public XMLAnnotationValue Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/SA/2010-06")]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class XMLAnnotationValue {
    
    private System.Xml.XmlElement[] anyField;
    
    [XmlAnyElement()]
    public System.Xml.XmlElement[] Any {
        get {
            return this.anyField;
        }
        set {
            this.anyField = value;
        }
    }
}
