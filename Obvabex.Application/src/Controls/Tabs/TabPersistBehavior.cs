/*
 * Three tab persistence settings: None (0, the default), All and Timed.
 */
namespace Obvabex.Application.Controls.Tabs;

public enum TabPersistBehavior
{
    None,
    All,
    Timed
}
