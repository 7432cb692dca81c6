/*
 * Base for tools on the thumbnail grid. It passes the grid's parent to the general tool base and
 * keeps the grid itself in _thumbnails, so subclasses can read thumbnails and selection.
 */
using Obvabex.Application.Helpers;
using Obvabex.Application.Modules.EditingTools;
using Obvabex.Application.Services;
using Obvabex.Application.ViewModels;
using ObvaBex.Desktop.Tracking;

namespace Obvabex.Application.Modules.GridView
{
    public abstract class GridViewToolViewModelBase : GenericToolViewModelBase
    {
        protected readonly ThumbnailsViewModel _thumbnails;

        protected GridViewToolViewModelBase(
            ThumbnailsViewModel parent,
            SidePanelType type,
            ISessionService sessionService,
            INotificationService notificationService,
            ITrackingService trackingService,
            IModalService modalService,
            IDocumentStorageService documentStorageService)
            : base(parent.Parent, type, sessionService, notificationService, trackingService, modalService, documentStorageService)
        {
            _thumbnails = parent;
        }

        /// <summary>
        /// Subclasses rebuild their item lists here. ExtractViewModel calls it from its constructor
        /// and whenever IsSeparateFiles actually changes.
        /// </summary>
        public abstract void CompositionChanged();
    }
}
