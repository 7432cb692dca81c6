/*
 * Office programs: Word (0), Excel (1), PowerPoint (2).
 */
namespace Obvabex.Application.Models
{
    public enum OfficeSoftware
    {
        Word,
        Excel,
        PowerPoint
    }
}
