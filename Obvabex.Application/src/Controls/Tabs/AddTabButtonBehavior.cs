/*
 * Two add-tab button choices: open a new tab, or open it in the background.
 */
namespace Obvabex.Application.Controls.Tabs;

public enum AddTabButtonBehavior
{
    OpenNewTab,
    OpenNewTabInBackground
}
