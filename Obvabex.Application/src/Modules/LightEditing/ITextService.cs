/*
 * Reads the saved text tool as a TextModel and saves one.
 */
using Obvabex.Application.Properties;
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.LightEditing
{
    public interface ITextService
    {
        TextModel GetSavedTool();
        void SaveTool(TextModel text);
    }
}
