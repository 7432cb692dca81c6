/*
 * Declares two internal association enums and a delegate that reports a sender and a double
 * progress value.
 */
namespace ObvaBex.Desktop.Extensions;

internal enum ASSOCIATIONTYPE {
    AT_FILEEXTENSION,
    AT_URLPROTOCOL,
    AT_STARTMENUCLIENT,
    AT_MIMETYPE
}

internal enum ASSOCIATIONLEVEL {
    AL_MACHINE,
    AL_EFFECTIVE,
    AL_USER
}

public delegate void ProgressableStreamContentDelegate(object sender, double progress);
