/*
 * Packages an engine action's outcome: success with the events it produced, or a rejection
 * carrying the rule violation and no events.
 */
namespace FlipTwelve.Engine;

/// <summary>The result of applying an action to the game engine.</summary>
public sealed record ActionResult(
	bool Success,
	RuleViolation? Error,
	IReadOnlyList<Events.GameEvent> Events)
{
	/// <summary>
	/// Every rejection returns this one shared empty array.
	/// </summary>
	private static readonly Events.GameEvent[] NoEvents = [];

	internal static ActionResult Ok(params Events.GameEvent[] events) => new(true, null, events);

	internal static ActionResult Ok(IReadOnlyList<Events.GameEvent> events) => new(true, null, events);

	internal static ActionResult Rejected(RuleViolation violation) => new(false, violation, NoEvents);
}
