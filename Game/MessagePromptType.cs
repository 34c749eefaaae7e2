/*
 * Enumerates prompt kinds: none, recovery, sign-in, loading, data failures and interruption.
 */
using System;

[System.Serializable]
public enum MessagePromptType
{
	None,
	ControllerRecovery,
	UserRecovery,
	ProgressNotSaved,
	SignIn,
	Loading,
	DataInitFailed,
	DataLoadFailed,
	DataSaveFailed,
	GameInterrupted,
	ControllerTypeRecovery
}
