using Obvabex.Application.Modules.LightEditing.Interactors;
using Obvabex.Application.Modules.LightEditing.Services;
using Obvabex.Application.Properties;
using Obvabex.Application.Services;
using Obvabex.Desktop.Tracking.POCO;
using Obvabex.Desktop.Tracking.Services;

namespace Obvabex.Application.Modules.LightEditing
{
    /// <summary>
    /// The same get and save pattern as the other tool services, typed to PencilModel.
    /// </summary>
    public interface IPencilService
    {
        PencilModel GetSavedTool();
        void SaveTool(PencilModel pencil);
    }
}
