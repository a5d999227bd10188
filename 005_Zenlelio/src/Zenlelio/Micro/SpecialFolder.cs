using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro;

/// <summary>
/// Enum containing special folders. The folders possibly can be overwritten
/// by writing a file application.SpecialFolders.xml into the application
/// data folder.
/// </summary>
[LocalizedEnum(GroupKey = "SpecialFolder", ResourcesType = typeof(ResourceStrings))]
[ScriptingAPI]
public enum SpecialFolder
{
    /// <summary>
    /// Write access. (PC+W+CW) No QmWorkflow.
    /// c:\Program Files (x86)\Common Files\Micro-Shared\MMo
    /// </summary>
    Program = 1,

    /// <summary>
    /// Write access. (PC+W+CW) Starter Experiment Directory.
    /// c:\Program Files (x86)\Common Files\Micro-Shared\MMo\Documents
    /// </summary>
    ProgramDocuments = 2,

    /// <summary>
    /// Write access. (PC+W+CW) No QmWorkflow.
    /// c:\Program Files (x86)\Common Files\Micro-Shared\MMo\Templates
    /// </summary>
    ProgramTemplates = 3,

    /// <summary>
    /// Read access. (PC) No QmWorkflow.
    /// c:\Program Files (x86)\Common Files\Micro-Shared\MMo\Resources
    /// </summary>
    ProgramResources = 4,

    /// <summary>
    /// Write Access (PC+W+CW).
    /// c:\ProgramData\Micro-Shared\MMo or QmWorkflow.Images or %Qeep%.Experiment.Images
    /// </summary>
    Images = 5,

    /// <summary>
    /// Write access. (PC+W+CW) No QmWorkflow. Default experiment directory.
    /// c:\ProgramData\Micro-Shared\MMo\Documents
    /// </summary>
    Documents = 6,

    /// <summary>
    /// Write access. (PC) Default local user data.
    /// c:\Documents and Setings\LocalUser\ApplicationData\Micro-Shared\MMo
    /// </summary>
    UserData = 7,

    /// <summary>
    /// Write access. (PC) Default experiment directory (users).
    ///  c:\Documents and Setings\LocalUser\ApplicationData\Micro-Shared\MMo\Documents
    /// </summary>
    UserDocuments = 8,

    /// <summary>
    /// Write access. (PC) Default templates directory (users).
    /// c:\Documents and Setings\LocalUser\ApplicationData\Micro-Shared\MMo\Templates
    /// </summary>
    UserTemplates = 9,

    /// <summary>
    /// Write access. (PC) shared data.
    /// c:\ProgramData\Micro-Shared\MMo
    /// </summary>
    WorkgroupData = 10,

    /// <summary>
    /// Write access. (PC) shared default experiments.
    /// c:\ProgramData\Micro-Shared\MMo\Documents
    /// </summary>
    WorkgroupDocuments = 11,

    /// <summary>
    /// Write access. (PC) default templates directory (workgroup).
    /// c:\ProgramData\Micro-Shared\MMo\Templates
    /// </summary>
    WorkgroupTemplates = 12,

    /// <summary>
    /// Write access. (PC+W+CW).
    /// c:\ProgramData\Micro-Shared\Temp\ImageAutoSave or c:\ProgramData\Micro-Shared\Temp
    /// </summary>
    ImageAutoSave = 13,

    /// <summary>
    /// Write access. (PC+W+CW) No QmWorkflow.
    /// c:\Program Files (x86)\Common Files\Micro-Shared\MMo\Resources
    /// </summary>
    CommonProgramResources = 15,

    /// <summary>
    /// Write Access. (PC, W)
    /// Default results directory.
    /// c:\ProgramData\ZENLELIO-Shared\MMo\WorkflowResults
    /// </summary>
    WorkflowResults = 16,

    /// <summary>
    /// Read access only. (PC) No QmWorkflow.
    /// c:\Program Files (x86)\Common Files\Micro-Shared\MMo\WorkflowTemplates
    /// </summary>
    WorkflowTemplates = 17,

    /// <summary>
    /// Write Access (PC).
    /// c:\ProgramData\ZENLELIO-Shared\MMo\AuditTrail
    /// </summary>
    AuditTrail = 18,

    /// <summary>
    /// Write access. (PC).
    /// c:\ProgramData\ZENLELIO-Shared\MMo\SystemArchive
    /// </summary>
    SystemArchive = 19,

    /// <summary>
    /// Write access. (PC+W+CW).
    /// c:\Documents and Settings\All Users\ApplicationData\Micro-Shared\MMo\Templates\Experiments
    /// </summary>
    ExperimentTemplates = 20,

    /// <summary>
    /// Write access. (PC+W+CW).
    /// c:\Documents and Settings\All Users\ApplicationData\Micro-Shared\MMo\Templates\Experiments
    /// or x:\ProgramData\ZENLELIO-Shared\MMo\Documents\Templates\Experiments
    /// </summary>
    WorkgroupExperimentTemplates = 21,

    /// <summary>
    /// Write access. (PC+W+CW)
    /// </summary>
    Workspace = 22,

    /// <summary>
    /// Read access only. (PC)
    /// c:\Program Files (x86)\Common Files\Micro-Shared\MMo\MMoBase\Workspace\Default
    /// </summary>
    DefaultWorkspace = 23,

    /// <summary>
    /// Write access. (PC+W+CW)
    /// </summary>
    Locale = 24,

    /// <summary>
    /// Read access only. (PC)
    /// c:\Program Files (x86)\Common Files\Micro-Shared\MMo\MMoBase\Locale\Default
    /// </summary>
    DefaultLocale = 25,

    /// <summary>
    /// Write access.
    /// Default temporary directory.
    /// </summary>
    Temp = 26,

    /// <summary>
    /// Write access.
    /// Default local AppData directory. Not roamed.
    /// </summary>
    LocalAppData = 27,

    /// <summary>
    /// Write access. (PC+W+CW)
    /// Folder of streamed camera recordings; like ImageAutoSave it follows the "SavingPath" option.
    /// </summary>
    CameraStreaming = 28,

    /// <summary>
    /// Write access. (PC) Preferences of the local user (settings files of the service, travel times).
    /// c:\Documents and Setings\LocalUser\ApplicationData\Micro-Shared\MMo\Preferences
    /// </summary>
    UserPreferences = 29,

    /// <summary>
    /// Read access. (PC) Configuration files of the application (actions, processing graph).
    /// c:\ProgramData\Micro-Shared\MMo\Configuration
    /// </summary>
    ApplicationConfiguration = 30,

    /// <summary>
    /// Write access. (PC) Default image folder of the local user.
    /// </summary>
    UserImages = 31,

    /// <summary>
    /// Write access. (PC) Folder of the log files.
    /// </summary>
    UserLog = 32,

    /// <summary>
    /// Read access only. (PC) Folder of the application's assemblies.
    /// </summary>
    ApplicationAssemblies = 33,

    /// <summary>
    /// Write access. (PC) The application's folder under the common application data.
    /// c:\ProgramData\Micro-Shared\MMo
    /// </summary>
    CommonApplicationData = 34,

    /// <summary>
    /// Write access. (PC) Settings files of the application (e.g. camera settings).
    /// c:\ProgramData\Micro-Shared\MMo\Settings
    /// </summary>
    ApplicationSettings = 35,

    /// <summary>
    /// Write access. (PC) The user's data folder (the same folder as UserData).
    /// </summary>
    User = 36,

    /// <summary>
    /// Write access. (PC) The workgroup's data folder on this PC (the same folder as WorkgroupData).
    /// </summary>
    WorkgroupLocal = 37,
    // Names that callers of another version use: they act as the default
    AcquisionDefaultDirectory,
    ApplicationData,
    CommonDocuments,
    CommonExportedImagesFolder,
    DisplaySetting,
    DocumentsFolderRoaming,
    ImportedData,
    MyDocuments,
    MyPictures,
    ProgramData,
    TemporaryInternetFiles,
    ZenExperiments,
    // Names that callers of another version use
    Application = 50,
    UserDATAReportTemplates = 51,
    UserReportTemplates = 52,
    UserDATATemplates = 53,
    CurrentUserData = 54,
    LocalResources = 55,
    AxioVisionUserPath = 56,
    Examples = 57,
    FolderIAS = 58,
    PythonScripting = 59,
    // Names that the smart setup (013, 017) uses
    CommonApplicationDataUser = 60,
    UserHardware = 61,
    // Missing in this version (the slide scanner calibration wizard asks for them); consumers act through their default branches
    CordinateSystem = 62,
    Plugins = 63,
    PublicData = 64,
    // The camera colour profiles' folder (the scan-profile wizard's camera control, 017): missing in this version; consumers act through their default branches
    ColorProfiles = 65,
    // Missing in this version (the VivaTome calibration wizard's image dialog and its diagnostic output); consumers act through their default branches
    CommonPictures = 65,
    DiagnosticOutput = 66,
}
