namespace Zenlelio.Micro.Processing;

using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ComponentModel;
using System.Xml.Serialization;

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(TypeName="ChannelRef", AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
[XmlRoot(ElementName="ChannelRef", Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class OMESchemaChannelRef : OMESchemaReference {
    
    private string idField;
    
    [XmlAttribute()]
    public string ID {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OMERO/2010-06")]
[XmlRoot(Namespace="http://www.openmicroscopy.org/Schemas/OMERO/2010-06", IsNullable=false)]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class ProfileSet {
    
    private ProfileSetImageProfile[] imageProfileField;
    
    private ProfileSetChannelProfile[] channelProfileField;
    
    [XmlElement("ImageProfile")]
    public ProfileSetImageProfile[] ImageProfile {
        get {
            return this.imageProfileField;
        }
        set {
            this.imageProfileField = value;
        }
    }
    
    [XmlElement("ChannelProfile")]
    public ProfileSetChannelProfile[] ChannelProfile {
        get {
            return this.channelProfileField;
        }
        set {
            this.channelProfileField = value;
        }
    }
}

[Serializable()]
[DebuggerStepThrough()]
[DesignerCategory("code")]
[XmlType(AnonymousType=true, Namespace="http://www.openmicroscopy.org/Schemas/OMERO/2010-06")]
[GeneratedCode("xsd", "4.0.30319.1")]
internal class ProfileSetImageProfile {

    private string nameField;

    private string descriptionField;

    private OMESchemaInstrumentRef instrumentRefField;

    private OMESchemaObjectiveSettings objectiveSettingsField;

    private ProfileSource originField;

    private bool originFieldSpecified;

    public string Name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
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

    [XmlElement(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    public OMESchemaInstrumentRef InstrumentRef {
        get {
            return this.instrumentRefField;
        }
        set {
            this.instrumentRefField = value;
        }
    }

    [XmlElement(Namespace="http://www.openmicroscopy.org/Schemas/OME/2010-06")]
    public OMESchemaObjectiveSettings ObjectiveSettings {
        get {
            return this.objectiveSettingsField;
        }
        set {
            this.objectiveSettingsField = value;
        }
    }

    [XmlAttribute()]
    public ProfileSource origin {
        get {
            return this.originField;
        }
        set {
            this.originField = value;
        }
    }

    [XmlIgnore()]
    public bool originSpecified {
        get {
            return this.originFieldSpecified;
        }
        set {
            this.originFieldSpecified = value;
        }
    }
}
