/*
 * Word, PowerPoint and Excel file extensions, each in its old and its x form.
 */
namespace Obvabex.Application.Models
{
    public enum OfficeExtension
    {
        Doc, Docx,
        Ppt, Pptx,
        Xls, Xlsx
    }
}
