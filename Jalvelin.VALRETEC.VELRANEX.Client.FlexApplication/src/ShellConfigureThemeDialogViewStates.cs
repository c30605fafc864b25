/*
 * Lists the states of the theme configuration dialog, including an isolated-storage error.
 */
namespace Jalvelin.VALRETEC.VELRANEX.Client.FlexApplication
{
	public enum ShellConfigureThemeDialogViewStates
	{
		Initialized,
		AskConfirmation,
		Confirmed,
		IsolatedStorageError,
	}
}
