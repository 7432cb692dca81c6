/*
 * Reads the saved highlighter tool as a HighlighterModel and saves one.
 */
using Obvabex.Application.Properties;
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.LightEditing
{
    public interface IHighlighterService
    {
        HighlighterModel GetSavedTool();
        void SaveTool(HighlighterModel highlighter);
    }
}
