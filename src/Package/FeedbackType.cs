/*
 * Feedback kinds; numbering starts at 1, so the default value 0 matches no member.
 */
namespace WelleLia.CubeBrowser.Package
{
    public enum FeedbackType
    {
        BugReport = 1,
        FeatureRequest,
        CellsCopiedReport,
    }
}
