/*
 * Survey steps: Rate is 0 and Comment is 1.
 */
namespace Obvabex.Application.Modules.Surveys
{
    public enum CesStep { Rate, Comment }
}
