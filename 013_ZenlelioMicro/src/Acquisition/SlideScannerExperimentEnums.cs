/*
 * Names the scan experiment stages and the kinds of image a slide scan produces, from label and
 * preview to the final scan.
 */
namespace Zenlelio.Micro.Acquisition
{
    public enum ScanExperiments
    {
        PreScan,
        FocusMap,
        FocusMapFine,
        ScanTL,
        // The overview experiment the easy scan-profile wizard (017, another version) names: this profile holds none (GetExperiment gives null)
        Overview,
    }

    public enum ScanImages
    {
        Default,
        Label,
        Preview,
        Prescan,
        FocusMap,
        FocusMapFine,
        Scan,
        TempPreview,
        // The scan image in another program's format; ImageFile gives it the scan image's path
        ThirdPartyFormat,
    }
}
