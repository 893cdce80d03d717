/// <summary>
/// The progress of one level as its icon shows it.
/// </summary>
public enum LevelIconState {
	Locked,
	Unlocked,
	Completed
}
