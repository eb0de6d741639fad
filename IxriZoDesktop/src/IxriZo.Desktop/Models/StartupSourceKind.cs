/*
 * Names the kind of source a ManagedStartupItem's entry comes from.
 */
namespace IxriZo.Desktop.Models;

public enum StartupSourceKind
{
    CurrentUserRun,
    AllUsersRun,
    AllUsersRun32,
    CurrentUserFolder,
    AllUsersFolder
}
