/*
 * Listens on the global MvvmLight messenger for toast messages of type OpenToastWindow whose
 * sender is this test's own object, collecting them in order. Dispose unregisters, so later tests
 * do not keep feeding this list. The tests call NotificationService and ToastModel helpers with
 * that sender, then check the kinds, texts and actions of the toasts that arrive.
 */
using GalaSoft.MvvmLight.Messaging;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.Models;
using Obvabex.Application.Services;
using Obvabex.Translations;
using Xunit;

namespace Obvabex.Tests.App;

public class NotificationTests : IDisposable {
    /// <summary>
    /// A fresh object per test instance, so toasts sent for any other tab are filtered out.
    /// </summary>
    private readonly object _tab = new();
    private readonly List<ToastModel> _toasts = new();

    public NotificationTests() {
        Messenger.Default.Register<MessengerNotification<ToastModel>>(this, m => {
            // Filtering on sender and type keeps other traffic on the shared default messenger out
            // of the list.
            if (m.Sender == _tab && m.Type == MessengerEnum.OpenToastWindow)
                _toasts.Add(m.Content);
        });
    }

    public void Dispose() => Messenger.Default.Unregister(this);

    [Fact]
    public void Notifications_ReachTheSendersTab_AsToastsOfTheirKind() {
        var notifications = new NotificationService(new DocumentStorageService());
        var cancelled = false;

        notifications.NotifyError(_tab, "Header", "It failed");
        notifications.NotifyBatchSuccess(_tab, SidePanelType.BatchMerge, 5, 3);
        notifications.NotifyBatchProcessing(_tab, () => cancelled = true, 4, 1);
        ToastModel.ShowSimpleError(_tab, "Simple");

        // Delivery is synchronous: all four toasts are present right after the calls, in call
        // order.
        Assert.Equal(4, _toasts.Count);
        Assert.Equal(("Header", "It failed", ToastTypeEnum.Error), (_toasts[0].HeaderText, _toasts[0].ParagraphText, _toasts[0].State));
        Assert.Equal(ToastTypeEnum.Success, _toasts[1].State);
        Assert.Equal(Resource.Button_Merge, _toasts[1].HeaderText);
        // With counts 5 and 3, the merge success toast uses the BatchMerge_Completed_More text.
        Assert.Equal(Resource.BatchMerge_Completed_More, _toasts[1].ParagraphText);
        Assert.True(_toasts[2].ToastType.HasFlag(ToastTypeEnum.ProgressBar));
        // Invoking the progress toast's action runs the cancel callback given to
        // NotifyBatchProcessing.
        _toasts[2].ToastAction();
        Assert.True(cancelled);
        Assert.Equal((ToastTypeEnum.OneLine | ToastTypeEnum.Error, "Simple"), (_toasts[3].ToastType, _toasts[3].ParagraphText));
    }

    [Fact]
    public void ExportProcessing_ShowsTheProcessingMessageFilledIn() {
        new NotificationService(new DocumentStorageService()).NotifyExportProcessing(_tab, () => { });

        // No unfilled {0} placeholder may remain in the text of the single toast.
        Assert.DoesNotContain("{0}", Assert.Single(_toasts).ParagraphText);
    }
}
