/*
 * Hosts the main window's tab area and opens and closes child windows in response to MVVM Light
 * default-messenger messages: modal dialogs, the NPS survey, the protected-document password
 * prompt and arbitrary ChildWindow types. Handlers react only to messages whose sender is this
 * view's DataContext, or whose Target belongs to one of its open child windows. Both open paths
 * wait for OnApplyTemplate and then replace whatever child window was open, tracked in
 * _openChildWindows. It also accepts dragged PDF files, styles the home tab and detaches views
 * from tab presenters being removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using Obvabex.Application.Controls.Tabs;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.Models;
using Obvabex.Application.Modules.BatchTools;
using Obvabex.Application.Modules.LightEditing;
using Obvabex.Application.Modules.Surveys;
using Obvabex.Application.Resources.Controls;
using Obvabex.Application.ViewModels;
using Obvabex.Application.Views.Windows;
using GongSolutions.Wpf.DragDrop.Utilities;
using Newtonsoft.Json.Linq;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Tracking;

namespace Obvabex.Application.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView
    {
        /// <summary>
        /// Registered as Header with a null default. The Header CLR property below just wraps
        /// GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(Object), typeof(MainView), new PropertyMetadata(null));

        /// <summary>
        /// Completed by OnApplyTemplate. Both open methods await it, so no child window is shown
        /// before the template has been applied.
        /// </summary>
        private readonly TaskCompletionSource<bool> _templateAppliedTask = new TaskCompletionSource<bool>();
        /// <summary>
        /// Child windows opened by this view. After each open it holds only the newly opened
        /// window, and the messenger filters use it to resolve message targets.
        /// </summary>
        private readonly List<ChildWindow> _openChildWindows = new List<ChildWindow>();

        /// <summary>
        /// Null whenever DataContext is not a MainViewModel, so callers must check for null.
        /// </summary>
        public MainViewModel ViewModel => this.DataContext as MainViewModel;

        public MainView()
        {
            this.InitializeComponent();
            // These registrations are on the shared default messenger, so every MainView receives
            // every message and must filter by sender itself. The two MessengerNotification types
            // resolve to the two overloads of NotificationMessageReceived.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MessengerNotification>(this, this.NotificationMessageReceived);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MessengerNotification<Type>>(this, this.NotificationMessageReceived);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MessengerNotificationAction<object, CloseReason>>(this, this.NotificationMessageActionReceived);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MessengerNotificationAction<object, ProtectData>>(this, this.NotificationMessageProtectionDataReceived);
        }

        public void Activate()
        {
            // Activate and Deactivate only swap the tab host background between two application
            // brushes. FindResource throws for a missing key, and a non-Brush resource sets the
            // background to null.
            this.TabsHost.Background = System.Windows.Application.Current.FindResource("Primary.GrayLight5.Brush") as Brush;
        }

        public void Deactivate()
        {
            this.TabsHost.Background = System.Windows.Application.Current.FindResource("Primary.GrayLight2.Brush") as Brush;
        }

        public object Header
        {
            get { return this.GetValue(MainView.HeaderProperty); }
            set { this.SetValue(MainView.HeaderProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // TrySetResult rather than SetResult because the template can be applied more than
            // once. Later calls are ignored instead of throwing.
            _templateAppliedTask.TrySetResult(true);
        }

        private async void NotificationMessageActionReceived(MessengerNotificationAction<object, CloseReason> m)
        {
            // Requests from other view models are ignored, so only the window that owns the sender
            // shows the dialog.
            if (m.Sender != this.DataContext)
            {
                return;
            }

            // The awaited result is the CloseReason the child window closed with, and Execute
            // hands it back to the requester's callback. If Content is not a ModalInfo, the
            // message is dropped without any response.
            if (m.Type == MessengerEnum.OpenQuickModalTwoActionWindow && m.Content is ModalInfo info)
            {
                var result = await this.AwaitOpenChildWindow<CloseReason>(new QuickModalTwoActionsWindowView(info));

                m.Execute(result);
            }
            else if (m.Type == MessengerEnum.OpenNpsWindow)
            {
                var result = await this.AwaitOpenChildWindow<CloseReason>(new NpsView());

                m.Execute(result);
            }
        }

        private async void NotificationMessageProtectionDataReceived(MessengerNotificationAction<object, ProtectData> m)
        {
            if (m.Sender != this.DataContext)
            {
                return;
            }

            // Shows the password prompt for the given PDF and returns the ProtectData it closes
            // with. Content that is not a PdfDocumentModel is ignored.
            if (m.Type == MessengerEnum.OpenProtectedDocumentWindow)
            {
                if (m.Content is PdfDocumentModel protectedDocument)
                {
                    var result = await this.AwaitOpenChildWindow<ProtectData>(new OpenProtectedDocumentView(protectedDocument));

                    m.Execute(result);
                }
            }
        }

        private void NotificationMessageReceived(MessengerNotification<Type> message)
        {
            // A message with a Target is accepted only when that Target is the DataContext of a
            // child window this view opened. Untargeted messages must come from this view's own
            // DataContext.
            if (message.Target != null && !_openChildWindows.Any(cw => cw.DataContext == message.Target))
            {
                return;
            }

            if (message.Sender != this.DataContext && message.Target == null)
            {
                return;
            }

            if (message.Type == MessengerEnum.OpenChildWindow)
            {
                // Content must be a ChildWindow type with a public parameterless constructor,
                // otherwise CreateInstance or the cast throws. OpenChildWindow is not awaited, so
                // this handler returns before the window appears.
                this.OpenChildWindow((ChildWindow)Activator.CreateInstance(message.Content));
            }
        }

        private void NotificationMessageReceived(MessengerNotification message)
        {
            // This runs before the sender and target filters, so any view model that is the
            // DataContext of one of these child windows can close it. Windows with another
            // DataContext are not affected.
            if (message.Type == MessengerEnum.CloseChildWindow)
            {
                this.CloseChildWindow(message.Sender);
            }

            if (message.Target != null && !_openChildWindows.Any(cw => cw.DataContext == message.Target))
            {
                return;
            }

            if (message.Sender != this.DataContext && message.Target == null)
            {
                return;
            }

            if (message.Type == MessengerEnum.CloseWindow)
            {
                // Unregistering before Close stops this instance from handling further messages
                // while its window shuts down.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(this);
                var window = Window.GetWindow(this);
                window.Close();
            }
        }

        private async void OpenChildWindow(ChildWindow newWindow)
        {
            // wait until the template loaded
            // IE fix: while waiting the user can already open a new sub window. That can lead to crashes if we open the same window multiple times
            await _templateAppliedTask.Task;
            // Closing and clearing happens after this await, so a second request arriving during
            // the wait closes the first one's window and cannot leave two open.
            _openChildWindows.ForEach(w => w.Close());
            _openChildWindows.Clear();
            _openChildWindows.Add(newWindow);

            // The show task is discarded because this path only needs the window opened, not its
            // result.
            _ = Window.GetWindow(this).ShowChildWindowAsync(newWindow, this.PART_MetroActiveDialogContainer);
        }

        private async Task<T> AwaitOpenChildWindow<T>(ChildWindow newWindow)
        {
            // wait until the template loaded
            // IE fix: while waiting the user can already open a new sub window. That can lead to crashes if we open the same window multiple times
            await _templateAppliedTask.Task;
            _openChildWindows.ForEach(w => w.Close());
            _openChildWindows.Clear();
            _openChildWindows.Add(newWindow);

            // Completes only when the child window closes, yielding its close result as T. The
            // window stays in _openChildWindows until the next open replaces it.
            return await Window.GetWindow(this).ShowChildWindowAsync<T>(newWindow, this.PART_MetroActiveDialogContainer);
        }

        private void CloseChildWindows(Type windowType)
        {
            var windows = _openChildWindows.Where(cw => cw.GetType() == windowType).ToList();
            windows.ForEach(w => w.Close());
            foreach (var childWindow in windows)
            {
                _openChildWindows.Remove(childWindow);
            }
        }

        private void CloseChildWindow(object sender)
        {
            // ToList copies the matches first, so entries can be removed from the list while those
            // windows are being closed.
            var windows = _openChildWindows.Where(cw => cw.DataContext == sender).ToList();
            windows.ForEach(w => w.Close());
            foreach (var childWindow in windows)
            {
                _openChildWindows.Remove(childWindow);
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            // Starting from None and marking the event handled means the drag is refused unless a
            // file below qualifies.
            e.Effects = DragDropEffects.None;
            e.Handled = true;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] data = e.Data.GetData(DataFormats.FileDrop) as string[];

                BatchProcessViewModel batchProcessViewModel = null;
                // The allowed-type flags take part in the check only when the batch tab is
                // selected.
                if (this.ViewModel?.SelectedTab is BatchProcessViewModel model)
                {
                    batchProcessViewModel = model;
                }

                foreach (var filePath in data)
                {
                    // Example with no batch tab: the last two clauses are true and the first
                    // reduces to the case-insensitive .pdf test, so "Report.PDF" enables Copy
                    // while "photo.png" does not. One qualifying file is enough.
                    if ((batchProcessViewModel != null && !batchProcessViewModel.IsPdfDocumentsAllowed || (filePath?.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ?? false)) &&
                        (batchProcessViewModel == null || !batchProcessViewModel.IsImageDocumentsAllowed || (filePath?.EndsWith(BatchProcessViewModel.AllowedImageExtensions) ?? false)) &&
                        (batchProcessViewModel == null || !batchProcessViewModel.IsOfficeDocumentsAllowed || (filePath?.EndsWith(Enum.GetNames(typeof(OfficeExtension)).ToList()) ?? false)))
                    {
                        e.Effects = DragDropEffects.Copy;
                        return;
                    }
                }
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
            // With the batch tab selected, or with no view model, the drop is neither processed
            // nor marked handled here.
            if (this.ViewModel == null || this.ViewModel.SelectedTab is BatchProcessViewModel)
            {
                return;
            }

            base.OnDrop(e);
            e.Handled = true;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] data = e.Data.GetData(DataFormats.FileDrop) as string[];
                foreach (var filePath in data)
                {
                    // Only .pdf paths are opened, each separately with the source label
                    // "drag-and-drop", and other files in the same drop are skipped. Activate
                    // restores the active background after each open.
                    if (filePath?.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        string fileName = Path.GetFileName(filePath);
                        this.ViewModel.TryOpenPDF(filePath, fileName, "drag-and-drop");
                        this.Activate();
                    }
                }
            }
        }

        #region Eventhandler

        private void TabControl_TabDraggedOutsideBonds(object sender, TabDragEventArgs e)
        {
            // Handled is set only when the tab was moved to another window. A tab that is not a
            // TabViewModelBase is passed as null.
            if (MultipleWindowManager.Current.TryDragTabToWindow(Window.GetWindow(this), e.CursorPosition, e.RelativePosition, e.Tab as TabViewModelBase))
            {
                e.Handled = true;
            }
        }

        private void TabControl_ContainerItemPreparedForOverride(object sender, ContainerOverrideEventArgs e)
        {
            if (e.Model is MainViewModel)
            {
                // Only the tab whose model is the MainViewModel itself gets this style. Other tabs
                // keep their default style.
                e.TabItem.Style = System.Windows.Application.Current.FindResource("TabButton.Home") as Style;
            }
        }

        private void TabControl_RemovingPresenter(object sender, RemovingPresenterEventArgs e)
        {
            // Replacing the DataContexts of the viewer, thumbnail sidebar and editing toolbar
            // inside the removed presenter cuts their bindings to the closed tab's view models.
            e.Presenter.ClearVisualContent<ObvabexViewer>();
            e.Presenter.ClearVisualContent<ThumbnailSidebarView>();
            e.Presenter.ClearVisualContent<LightEditingToolbarView>();
        }

        #endregion
    }

    internal static class ContentPresenterExtensions
    {
        public static void ClearVisualContent<T>(this ContentPresenter presenter) where T : FrameworkElement
        {
            // If GetVisualDescendent finds no element of type T, nothing happens. Otherwise the
            // element's DataContext becomes a plain new object, against which its bindings no
            // longer resolve.
            var ui = presenter.GetVisualDescendent<T>();
            if (ui != null)
            {
                ui.DataContext = new object();
            }
        }
    }
}
