/*
 * Toast style bits that are combined with |; for example, Action | TwoLine | Info gives 1 + 8 + 32
 * = 41.
 */
using System;

namespace Obvabex.Application.Models
{
    [Flags]
    public enum ToastTypeEnum
    {
        NoAction = 0,
        Action = 1,
        ProgressBar = 2,
        OneLine = 4,
        TwoLine = 8,
        ThreeLine = 16,
        Info = 32,
        Warning = 64,
        Error = 128,
        Success = 256
    }
}
