/*
 * Backs the floating toolbar over a document's PDFViewWPF control, which it reaches through the
 * parent DocumentViewModel. It handles page navigation, fit mode and zoom. Page state comes in two
 * ways: from messenger notifications whose Sender is that parent, and from reading the control
 * back after each navigation step. EnableDisablePageNavigationButtons then derives the
 * next/previous flags from that state. Every Zoom assignment re-evaluates the zoom-in/out
 * CanExecute. Most navigation steps also raise the parent's CurrentPageOrientation and broadcast
 * UpdateThumbnails.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using pdftron.PDF;
using Obvabex.Application.Messenger;
using Obvabex.Translations;

namespace Obvabex.Application.ViewModels
{
    public class FloatingPanelViewModel : ViewModelBase
    {
        private readonly DocumentViewModel _parent;
        private double _zoom;
        private bool _fitToWidth;
        private int _currentPage;
        private int _pageCount;
        private bool _isFileOpen;
        private bool _hasNextPage;
        private bool _hasPreviousPage;

        public DocumentViewModel Parent => _parent;

        /// <summary>
        /// Preset zoom factors offered for selection; 1D is 100 %.
        /// </summary>
        public List<double> ZoomValuesList { get; } = new() { 0.2, 0.5, 0.7, 1D, 1.5, 2D, 4D}; 

        public FloatingPanelViewModel(DocumentViewModel parent)
        {
            _parent = parent;

            PreviousPageCommand = new RelayCommand(PreviousPage);
            NextPageCommand = new RelayCommand(NextPage);
            FitCommand = new RelayCommand(FitDocument);
            // CanExecute rounds Zoom to two decimals before comparing, so reaching exactly Max (or
            // Min) disables the matching button.
            ZoomInCommand = new RelayCommand(ZoomIn, () => Math.Round(Zoom,2) != FloatingPanelZoomValues.Max);
            ZoomOutCommand = new RelayCommand(ZoomOut, () => Math.Round(Zoom, 2) != FloatingPanelZoomValues.Min);
            JumpToPageCommand = new RelayCommand(JumpToPage);
            JumpToPageNumberCommand = new RelayCommand<int>(JumpToPageNumber);
            GotoFirstPageCommand = new RelayCommand(GotoFirstPage);
            GotoLastPageCommand = new RelayCommand(GotoLastPage);
            SelectCommand = new RelayCommand<double>(Select);
            SetZoomCommand = new RelayCommand<string>(SetZoom);
            ZoomTextChangedCommand = new RelayCommand<string>(ZoomTextChanged);

            // Both int handlers receive every MessengerNotification<int>; each keeps only its own
            // Type from this panel's parent, so other documents' notifications are ignored.
            MessengerInstance.Register<MessengerNotification<int>>(this, CurrentPageNumberChanged);
            MessengerInstance.Register<MessengerNotification<int>>(this, TotalPageNumberChanged);
            MessengerInstance.Register<MessengerNotification<FileInfo>>(this, DocLoaded);
            MessengerInstance.Register<MessengerNotification>(this, DocClosed);
        }

        /// <summary>
        /// Empty text sets Zoom to 0. Text without "%" re-raises Zoom so bound views re-read the
        /// current value.
        /// </summary>
        private void ZoomTextChanged(string obj)
        {
            if (obj == string.Empty)
            {
                if (Zoom == 0)
                {
                    //When new zoom value is the same as current value, raise event needs to be done manually.
                    RaisePropertyChanged(nameof(Zoom));
                }
                Zoom = 0;
            }

            if (!obj.Contains("%"))
            {
                RaisePropertyChanged(nameof(Zoom));
            }
        }

        private void SetZoom(string obj)
        {
            // The text is read as a percentage after removing "%" and spaces: "150 %" becomes 150
            // and is sent as factor 1.5.
            if (double.TryParse(obj.Replace("%", "").Replace(" ", ""), out var value))
            {
                // Too small, e.g. "5%" gives 0.05, which is below Min 0.1, so both the control and
                // Zoom are clamped to Min.
                if (value / 100 < FloatingPanelZoomValues.Min)
                {
                    PDFViewControl.SetZoom(FloatingPanelZoomValues.Min);

                    if (Zoom == FloatingPanelZoomValues.Min)
                    {
                        //When new zoom value is the same as current value, raise event needs to be done manually.
                        RaisePropertyChanged(nameof(Zoom));
                    }

                    Zoom = FloatingPanelZoomValues.Min;
                }
                else if (value / 100 > FloatingPanelZoomValues.Max)
                {
                    PDFViewControl.SetZoom(FloatingPanelZoomValues.Max);

                    if (Zoom == FloatingPanelZoomValues.Max)
                    {
                        //When new zoom value is the same as current value, raise event needs to be done manually.
                        RaisePropertyChanged(nameof(Zoom));
                    }

                    Zoom = FloatingPanelZoomValues.Max;
                }
                else
                {
                    if (Zoom == 1)
                    {
                        //When new zoom value is the same as current value, raise event needs to be done manually.
                        RaisePropertyChanged(nameof(Zoom));
                    }

                    // In-range values go only to the control; Zoom is not assigned in this branch.
                    PDFViewControl.SetZoom(value / 100);
                }
                
            }
            else
            {
                // Unparsable text resets to factor 1 (100 %) on both Zoom and the control.
                if (Zoom == 1)
                {
                    //When new zoom value is the same as current value, raise event needs to be done manually.
                    RaisePropertyChanged(nameof(Zoom));
                }

                Zoom = 1;
                PDFViewControl.SetZoom(Zoom);
            }
        }

        public double Zoom
        {
            get => _zoom;
            set
            {
                // Set notifies only when the value changes; CanExecute is re-raised on every
                // assignment regardless.
                Set(ref _zoom, value);
                
                //We need to update the CanExecute for our ZoomIn/ZoomOut RelayCommand manually
                ZoomOutCommand.RaiseCanExecuteChanged();
                ZoomInCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand PreviousPageCommand { get; }

        public RelayCommand NextPageCommand { get; }

        public RelayCommand FitCommand { get; }

        public RelayCommand ZoomInCommand { get; }

        public RelayCommand ZoomOutCommand { get; }

        public RelayCommand JumpToPageCommand { get; }

        public RelayCommand<int> JumpToPageNumberCommand { get; }

        public RelayCommand GotoFirstPageCommand { get; }

        public RelayCommand GotoLastPageCommand { get; }

        public RelayCommand<double> SelectCommand { get; }

        public RelayCommand<string> SetZoomCommand { get; }

        public RelayCommand<string> ZoomTextChangedCommand { get; }

        private void CurrentPageNumberChanged(MessengerNotification<int> notificationMessage)
        {
            if (notificationMessage.Sender == _parent && notificationMessage.Type == MessengerEnum.CurrentPageNumberChanged)
            {
                CurrentPage = notificationMessage.Content;
                EnableDisablePageNavigationButtons();
            }
        }

        private void TotalPageNumberChanged(MessengerNotification<int> notificationMessage)
        {
            if (notificationMessage.Sender == _parent && notificationMessage.Type == MessengerEnum.TotalPageNumberChanged)
            {
                PageCount = notificationMessage.Content;
                EnableDisablePageNavigationButtons();
            }
        }

        private void EnableDisablePageNavigationButtons()
        {
            // E.g. page 3 of 3 gives HasNext false and HasPrevious true; with no open file both
            // are false.
            HasNextPage = IsFileOpen && CurrentPage < PageCount;
            HasPreviousPage = IsFileOpen && CurrentPage > 1;
        }

        public PDFViewWPF PDFViewControl => _parent.PDFViewControl;

        public bool FitToWidth
        {
            get => _fitToWidth;
            set => Set(ref _fitToWidth, value);
        }

        public int CurrentPage
        {
            get => _currentPage;
            set => Set(ref _currentPage, value);
        }

        public int PageCount
        {
            get => _pageCount;
            set
            {
                Set(ref _pageCount, value);
                // TotalPagesText is computed from _pageCount, so it must be re-raised whenever the
                // count changes.
                RaisePropertyChanged(nameof(TotalPagesText));
            }
        }

        public string TotalPagesText 
        {
            // Formats Resource.OfPages with the page count as its argument.
            get => string.Format(Resource.OfPages, _pageCount);
        }

        public bool IsFileOpen
        {
            get => _isFileOpen;
            set => Set(ref _isFileOpen, value);
        }

        public bool HasNextPage
        {
            get => _hasNextPage;
            set => Set(ref _hasNextPage, value);
        }

        public bool HasPreviousPage
        {
            get => _hasPreviousPage;
            set => Set(ref _hasPreviousPage, value);
        }

        private void DocLoaded(MessengerNotification<FileInfo> message)
        {
            if (message.Sender == _parent && 
                message.Type == MessengerEnum.DocLoaded)
            {
                IsFileOpen = true;
                // The count is read from the control, not from the notification payload.
                PageCount = PDFViewControl.GetPageCount();
                CurrentPage = 1;

                EnableDisablePageNavigationButtons();
            }
        }

        private void DocClosed(MessengerNotification message)
        {
            if (message.Sender == _parent && message.Type == MessengerEnum.DocClosed)
            {
                IsFileOpen = false;
                HasNextPage = false;
                HasPreviousPage = false;
                // Setting PageCount to 0 also refreshes TotalPagesText.
                CurrentPage = 0;
                PageCount = 0;
            }
        }

        private void PreviousPage()
        {
            if (!IsFileOpen) return;
            // The control decides the new page; it is read back rather than computed, so the first
            // page stays put.
            PDFViewControl.GotoPreviousPage();
            CurrentPage = PDFViewControl.GetCurrentPage();
            EnableDisablePageNavigationButtons();
            UpdateThumbnails();
        }

        /// <summary>
        /// Raises CurrentPageOrientation on the parent and broadcasts UpdateThumbnails with the
        /// parent as sender.
        /// </summary>
        private void UpdateThumbnails()
        {
            Parent.RaisePropertyChanged(nameof(DocumentViewModel.CurrentPageOrientation));
            MessengerInstance.Send(new MessengerNotification(_parent, MessengerEnum.UpdateThumbnails));
        }

        private void NextPage()
        {
            if (!IsFileOpen) return;
            PDFViewControl.GotoNextPage();
            CurrentPage = PDFViewControl.GetCurrentPage();
            EnableDisablePageNavigationButtons();
            UpdateThumbnails();
        }

        private void FitDocument()
        {
            if (!IsFileOpen) return;
            // Toggles: when FitToWidth is true the control is set to fit-page, otherwise to
            // fit-width, and then the flag is flipped.
            PDFViewControl.SetPageViewMode(FitToWidth ? PDFViewWPF.PageViewMode.e_fit_page : PDFViewWPF.PageViewMode.e_fit_width);
            FitToWidth = !FitToWidth;
        }

        private void ZoomIn()
        {
            if (!IsFileOpen) return;
            // Clamp threshold is Max / 1.25 = 160: from 170 the step goes straight to 200, from 1
            // it goes to 1.25.
            if (Zoom > FloatingPanelZoomValues.Max / FloatingPanelZoomValues.ZoomMultiplier)
            {
                Zoom = FloatingPanelZoomValues.Max;
            }
            else
            {
                Zoom *= FloatingPanelZoomValues.ZoomMultiplier;
            }
            
            PDFViewControl.SetZoom(Zoom);
        }

        private void ZoomOut()
        {
            if (!IsFileOpen) return;
            // Threshold is Min × 1.25 = 0.125: from 0.12 the step lands on 0.1, from 1 it goes to
            // 0.8.
            if (Zoom < FloatingPanelZoomValues.Min * FloatingPanelZoomValues.ZoomMultiplier)
            {
                Zoom = FloatingPanelZoomValues.Min;
            }
            else
            {
                Zoom /= FloatingPanelZoomValues.ZoomMultiplier;
            }

            PDFViewControl.SetZoom(Zoom);
        }

        private void Select(double value)
        {
            // Passes the factor straight to the control; Zoom is not assigned here.
            PDFViewControl.SetZoom(value);
        }

        private void JumpToPage()
        {
            if (!IsFileOpen) return;

            // Uses the bound CurrentPage as the target; values of 0 or less do nothing, values
            // above PageCount are clamped, e.g. 12 of 10 becomes 10.
            if (CurrentPage > 0)
            {
                if (CurrentPage > PageCount)
                {
                    CurrentPage = PageCount;
                }

                PDFViewControl.SetCurrentPage(CurrentPage);
                RaisePropertyChanged(nameof(CurrentPage));
                EnableDisablePageNavigationButtons();

                // We need to do this because GoToPage does not bubble the Event, while SetCurrentPage shoots it to the background.
                UpdateThumbnails();
            }
        }

        private void JumpToPageNumber(int pageNumber)
        {
            if (!IsFileOpen) return;
            // Out-of-range numbers are ignored; the flags are derived from pageNumber because
            // CurrentPage is not updated here.
            if (pageNumber > 0 && pageNumber <= PageCount)
            {
                PDFViewControl.SetCurrentPage(pageNumber);
                RaisePropertyChanged(nameof(CurrentPage));
                HasNextPage = IsFileOpen && pageNumber < PageCount;
                HasPreviousPage = IsFileOpen && pageNumber > 1;
                // It is not necessary to overwrite DocumentViewModel.CurrentPage, since this method will call PDFViewControl.CurrentPageChanged too.
            }
        }

        private void GotoFirstPage()
        {
            // The bool returned by the control decides whether any state is updated.
            if (!PDFViewControl.GotoFirstPage()) return;
            CurrentPage = PDFViewControl.CurrentPageNumber;
            EnableDisablePageNavigationButtons();
            UpdateThumbnails();
        }

        private void GotoLastPage()
        {
            if (!PDFViewControl.GotoLastPage()) return;
            CurrentPage = PDFViewControl.CurrentPageNumber;
            EnableDisablePageNavigationButtons();
            UpdateThumbnails();
        }

        /// <summary>
        /// Limits and step factor shared by ZoomIn, ZoomOut, SetZoom and the CanExecute checks.
        /// </summary>
        public static class FloatingPanelZoomValues
        {
            public static readonly double Min = 0.1;
            public static readonly double Max = 200;
            public static readonly double ZoomMultiplier = 1.25;
        }
    }
}
