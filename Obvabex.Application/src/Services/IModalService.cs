/*
 * Opens a Modal for a sender, optionally on a target, with a trigger string and a CloseReason
 * callback. TryShowModalOrContinue adds a condition plus continue, cancel and false-condition
 * actions.
 */
using MahApps.Metro.SimpleChildWindow;
using Obvabex.Application.Models;
using System;

namespace Obvabex.Application.Services
{
    public interface IModalService
    {
        void Open(object sender, Modal modal, string trigger = null, Action<CloseReason> callback = null);
        void Open(object sender, object target, Modal modal, string trigger = null, Action<CloseReason> callback = null);
        void TryShowModalOrContinue(object sender, Modal modal, object target = null, string trigger = null, Func<bool> condition = null, Action action = null, Action cancelAction = null, Action falseConditionAction = null);
    }
}
