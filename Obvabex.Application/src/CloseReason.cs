namespace Obvabex.Application;

/// <summary>
/// The result a child window closes with. The two-action windows close with ClosingButton for
/// their primary button and SecondaryButton for the other one.
/// </summary>
public enum CloseReason
{
    Back,
    ClosingButton,
    SecondaryButton,
    CloseButton,
    OutSideAreaClick,
    CloseMethod,
    SelfClosing
}
