/*
 * Gives scripts fixed numbers for the program's special folders, from 1 to 27. Because no member
 * has the value 0, a default or unset ZenSpecialFolder names no folder.
 */
namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.SpecialFolder: the same member names.
    /// </summary>
    public enum ZenSpecialFolder
    {
        Program = 1,
        ProgramDocuments = 2,
        ProgramTemplates = 3,
        ProgramResources = 4,
        Images = 5,
        Documents = 6,
        UserData = 7,
        UserDocuments = 8,
        UserTemplates = 9,
        WorkgroupData = 10,
        WorkgroupDocuments = 11,
        WorkgroupTemplates = 12,
        ImageAutoSave = 13,
        /// <summary>
        /// The numbering jumps from 13 to 15, so 14 is no member; keep the explicit values when
        /// adding members so existing numbers stay the same.
        /// </summary>
        CommonProgramResources = 15,
        WorkflowResults = 16,
        WorkflowTemplates = 17,
        AuditTrail = 18,
        SystemArchive = 19,
        ExperimentTemplates = 20,
        WorkgroupExperimentTemplates = 21,
        Workspace = 22,
        DefaultWorkspace = 23,
        Locale = 24,
        DefaultLocale = 25,
        Temp = 26,
        LocalAppData = 27,
    }
}
