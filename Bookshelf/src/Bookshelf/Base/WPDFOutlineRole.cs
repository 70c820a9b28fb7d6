namespace Bookshelf.Base
{
    public enum WPDFOutlineRole
    {
        WPDFOutlineRoleChapter,
        WPDFOutlineRoleChapterNonLinear,
        WPDFOutlineRoleSection,
        WPDFOutlineRolePage,
        WPDFOutlineRoleLink
    }
}
