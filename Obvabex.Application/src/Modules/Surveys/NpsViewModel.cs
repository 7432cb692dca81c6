using System.Collections.Generic;
using System.Linq;
using Obvabex.Application.Services;
using ObvaBex.Desktop.Tracking;

namespace Obvabex.Application.Modules.Surveys
{
    /// <summary>
    /// Net-promoter survey shown on closing the app: a score from 0 to 10. The view closes its
    /// window after SendScore.
    /// </summary>
    public class NpsViewModel : SurveyViewModelBase
    {
        private int? _selectedScore;

        public NpsViewModel(ISessionService sessionService, ITrackingService trackingService, IModalService modalService)
            : base(sessionService, trackingService, modalService)
        {
        }

        public IEnumerable<int> Scores { get; } = Enumerable.Range(0, 11).ToList();

        public int? SelectedScore
        {
            get => _selectedScore;
            set => Set(ref _selectedScore, value);
        }

        /// <summary>
        /// Tracks the chosen score; without a score nothing is sent.
        /// </summary>
        public void SendScore()
        {
            if (SelectedScore is int score)
            {
                TrackEventCommand.Execute(Event.Metrics.NPSSent(score));
            }
        }
    }
}
