/*
 * Defines the fixed message boxes the desktop app shows about configuration, server connection and
 * panic button pairing, plus the custom buttons they use. It also builds a message box for a live
 * panic alert. Each fixed message pairs an integer id from MessageIds with a title, a main line,
 * an optional second line and one or two buttons. AllMessages gathers most of the fixed messages
 * into one array. GetPanicAlert turns an alert into a message box that carries the alert id, a
 * sentence naming its responders, the press time and the alert itself.
 */
#region Imports

using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.DtAppCore.Interfaces.Model;
using Com.Galnobex.DtAppCore.Model;

#endregion

// ReSharper disable once CheckNamespace

namespace Com.Galnobex.DtAppCore.Definitions;

public static class AppMessages
{
	/// <summary>
	/// Values run from 1 to 9. Each fixed message below casts one of them to int for its id, while
	/// MultiMessageExample uses 999, outside this range.
	/// </summary>
	public enum MessageIds
	{
		ConfigurationIssue = 1,
		ConnectionRestored = 2,

		PairingIssueLogin = 3,		// Permissions issue
		PairingIssueUnplug = 4,		// Device not visible issue

		UnpairButton = 5,

		ButtonUnpaired = 6,
		ButtonPaired = 7,

		ConnectionIssue = 8,

		PairingIssue = 9,
	}

	/// <summary>
	/// Custom buttons take ids from 100 up, clear of the message ids. The two negative choices pass
	/// false as an extra third argument.
	/// </summary>
	public static readonly MessageButton UnpairButton = new(100, "Unpair button");
	public static readonly MessageButton YesUnpairButton = new(101, "Yes, unpair");
	public static readonly MessageButton NoUnpairButton = new(102, "No, don't unpair", false);
	public static readonly MessageButton RespondButton = new(103, "Respond");
	public static readonly MessageButton NotRespondingButton = new(104, "Not responding", false);

	/// <summary>
	/// This is a property rather than a field, so the list is built on each read, after every
	/// static field below has been set. A static field initializer here would run in textual order
	/// and pick up nulls for the fields declared after it. It lists eight messages and leaves out
	/// the two in the Unused region.
	/// </summary>
	public static MessageBoxParameters[] AllMessages =>
	[
		MultiMessageExample,

		PanicAlertsButtonPaired,
		PanicAlertsButtonUnpaired,
		PanicAlertsUnpairButton,

		PanicAlertsPairingIssueUnplug,
		PanicAlertsPairingIssueLogin,

		PanicAlertsConnectionRestored,
		PanicAlertsConfigurationIssue,
	];

	public static readonly MessageBoxParameters PanicAlertsConfigurationIssue = new(
		(int)MessageIds.ConfigurationIssue,
		"Galnobex Configuration Issue",
		"Panic alerts will not be received.",
		"Please login to Galnobex on this computer and choose a location to enable panic alerts.",
		MessageButton.Dismiss);

	public static readonly MessageBoxParameters PanicAlertsConnectionRestored = new(
		(int)MessageIds.ConnectionRestored,
		"Galnobex Connection Restored",
		"The connection with the server has been restored and panic alerts will be received again.",
		null,
		MessageButton.Dismiss);

	/// <summary>
	/// Unlike the other single-button messages, this one passes MessageButton.None as an explicit
	/// second button.
	/// </summary>
	public static readonly MessageBoxParameters PanicAlertsPairingIssueLogin = new(
		(int)MessageIds.PairingIssueLogin,
		"Panic Button Pairing Issue",
		"Your panic button has not been paired yet and will not work.",
		"Please login to Galnobex on this computer and choose a location to complete the pairing.",
		MessageButton.Dismiss,
		MessageButton.None);

	public static readonly MessageBoxParameters PanicAlertsPairingIssueUnplug = new(
		(int)MessageIds.PairingIssueUnplug,
		"Panic Button Pairing Issue",
		"Your panic button has not been paired yet and will not work.",
		"Please unplug the panic button and plug it back in again.",
		MessageButton.Dismiss);

	public static readonly MessageBoxParameters PanicAlertsUnpairButton = new(
		(int)MessageIds.UnpairButton,
		"Unpair Panic Button",
		"Are you sure that you want to unpair your panic button from the Galnobex desktop app.",
		"This means that panic alerts will not be sent if the button is pressed.",
		YesUnpairButton,
		NoUnpairButton);

	public static readonly MessageBoxParameters PanicAlertsButtonUnpaired = new(
		(int)MessageIds.ButtonUnpaired,
		"Panic Button Unpaired",
		"Your panic button has been successfully unpaired.",
		null,
		MessageButton.Dismiss);

	public static readonly MessageBoxParameters PanicAlertsButtonPaired = new(
		(int)MessageIds.ButtonPaired,
		"Panic Button Paired",
		"Panic button successfully paired with Galnobex.",
		null,
		MessageButton.Dismiss);

	/// <summary>
	/// Id 999 has no MessageIds entry; the title is empty and the text sits in the main line.
	/// </summary>
	public static readonly MessageBoxParameters MultiMessageExample = new(
		999,
		string.Empty,
		"Multi Message Example",
		null,
		MessageButton.Cancel);


	#region Unused


	public static readonly MessageBoxParameters PanicAlertsPairingIssue = new(
		(int)MessageIds.PairingIssue,
		"Panic Button Pairing Issue",
		"Your panic button will not work because the connection with the physical button was lost.",
		"Retrying in the background.",
		UnpairButton,
		MessageButton.DismissNoAccent);

	public static readonly MessageBoxParameters PanicAlertsConnectionIssue = new(
		(int)MessageIds.ConnectionIssue,
		"Galnobex Connection Issue",
		"Panic alerts will not be received because the connection with the server is lost.",
		"Retrying in the background.",
		MessageButton.Dismiss);
	#endregion

	#region Panic Alerts

	/// <summary>
	/// Only responses whose action type is Responding go into the sentence; any other action type
	/// is left out.
	/// </summary>
	public static MessageBoxParameters GetPanicAlert(IPanicAlert pa)
	{
		var responses = pa.Responses?.Where(resp => resp.ActionType == ResponseAction.Responding).ToArray();
		var responseCnt = responses?.Length ?? 0;
		List<StringItem>? emphasisedList = null;

		if (responseCnt > 0)
		{
			emphasisedList = [];

			// Names are created with true and separators with false. Example with A, B and C: A,
			// ", ", B, " and ", C, then " are responding". With only A: A, " is responding".
			for (var n = 0; n < responseCnt; n++)
			{
				var isLast = n == responseCnt - 1;
				var secondLast = n == responseCnt - 2;
				var staff = new StringItem(responses![n].StaffName!, true);

				emphasisedList.Add(staff);

				// The second-to-last check comes first so that the final pair is joined by " and "
				// rather than by a comma.
				if (secondLast) emphasisedList.Add(new StringItem(" and ", false));
				else if (!isLast) emphasisedList.Add(new StringItem(", ", false));
			}

			emphasisedList.Add(new StringItem(responseCnt == 1 ? " is responding" : " are responding", false));
		}

		// With no start time, the current local time is used. That same value feeds both the shown
		// time, where {0:T} prints the time of day only, and the date-time passed to the message
		// box.
		var buttonPressedDt = pa.AlertStartedDateTime ?? DateTime.Now;

		// emphasisedList stays null when nobody is responding, so null is passed in place of an
		// array.
		return new MessageBoxParameters(
			pa.Id!,
			"Panic Alert",
			"{0} has pressed the panic button in {1}.".SafeFormat(pa.TriggeringStaffName, pa.LocationName),
			"Button pressed: {0:T}".SafeFormat(buttonPressedDt),
			RespondButton,
			NotRespondingButton,
			emphasisedList?.ToArray(),
			buttonPressedDt,
			pa);
	}


	#endregion
}
