/*
 * Runs a two-step effort survey for one tool. Rate stores and tracks a score from 1 to 5 and moves
 * to the comment step. SendAsync posts the score with the comment through the feedback service and
 * then closes, while CloseCommand closes without sending. The tool decides which question is
 * shown, and closing is left to the action passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using Obvabex.Application.Helpers;
using Obvabex.Application.Services;
using ObvaBex.Desktop.Tracking;
using Obvabex.Translations;

namespace Obvabex.Application.Modules.Surveys
{
    /// <summary>
    /// Customer-effort survey for the tool just used: first a rating (CesStep.Rate), then an
    /// optional comment (CesStep.Comment) sent with the rating; closing calls the close action.
    /// </summary>
    public class CesViewModel : SurveyViewModelBase
    {
        private readonly SidePanelType _tool;
        private readonly Action _close;
        private readonly IFeedbackService _feedbackService;
        private CesStep _step;
        private int _rating;
        private string _comment;

        public CesViewModel(SidePanelType tool, Action close, IFeedbackService feedbackService, ISessionService sessionService, ITrackingService trackingService, IModalService modalService)
            : base(sessionService, trackingService, modalService)
        {
            _tool = tool;
            _close = close;
            _feedbackService = feedbackService;
            // Set on construction, so merely showing the survey counts as asking, whether or not
            // the user rates.
            Properties.Settings.Default.CesLastAsked = DateTime.Now;

            RateCommand = new RelayCommand<int>(Rate);
            SendCommand = new RelayCommand(async () => await SendAsync());
            CloseCommand = new RelayCommand(Close);
        }

        /// <summary>
        /// From very difficult (1) to very easy (5).
        /// </summary>
        public IEnumerable<int> Scores { get; } = Enumerable.Range(1, 5).ToList();

        public SidePanelType Tool => _tool;

        /// <summary>
        /// Tools not listed fall back to the convert question, for example SidePanelType.Convert
        /// and BatchConvert.
        /// </summary>
        public string Question => _tool switch
        {
            SidePanelType.Compress or SidePanelType.BatchCompress => Resource.CES_QuestionCompress,
            SidePanelType.BatchMerge => Resource.CES_QuestionMerge,
            SidePanelType.NumberPage => Resource.CES_QuestionNumberPage,
            SidePanelType.Lock or SidePanelType.BatchLock => Resource.CES_QuestionProtect,
            SidePanelType.Unlock or SidePanelType.BatchUnlock => Resource.CES_QuestionUnprotect,
            _ => Resource.CES_QuestionConvert
        };

        public CesStep Step
        {
            get => _step;
            set => Set(ref _step, value);
        }

        public int Rating
        {
            get => _rating;
            // Private: only Rate sets it, so before a rating it stays 0.
            private set => Set(ref _rating, value);
        }

        public string Comment
        {
            get => _comment;
            set => Set(ref _comment, value);
        }

        public RelayCommand<int> RateCommand { get; }
        public RelayCommand SendCommand { get; }
        public RelayCommand CloseCommand { get; }

        /// <summary>
        /// Tracks the rating and moves on to the comment step.
        /// </summary>
        public void Rate(int score)
        {
            Rating = score;
            // Tracked at once, so the score is recorded even if the user closes at the comment
            // step without sending.
            TrackEventAsyncCommand.Execute(Event.Metrics.CESSent(_tool.EnumDescription(), score));
            Step = CesStep.Comment;
        }

        /// <summary>
        /// Sends the rating with the comment, then closes.
        /// </summary>
        public async Task SendAsync()
        {
            // The score is sent again here together with the comment; a null comment goes as an
            // empty string.
            await _feedbackService.SendRatingCommentAsync(_tool.EnumDescription(), Rating, Comment ?? string.Empty);
            // Runs only after the send has completed.
            Close();
        }

        private void Close()
        {
            // A null close action is allowed and does nothing.
            _close?.Invoke();
        }
    }
}
