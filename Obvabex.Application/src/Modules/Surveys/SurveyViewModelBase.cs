using Obvabex.Application.Services;
using Obvabex.Application.ViewModels;
using ObvaBex.Desktop.Tracking;

namespace Obvabex.Application.Modules.Surveys
{
    /// <summary>
    /// Base for the survey panels (CES and NPS); the score is sent through tracking.
    /// </summary>
    public abstract class SurveyViewModelBase : ContextViewModelBase
    {
        protected SurveyViewModelBase(ISessionService sessionService, ITrackingService trackingService, IModalService modalService)
            : base(sessionService, trackingService, modalService)
        {
        }
    }
}
