/// <summary>
/// How a level icon's prerequisites combine: And, Or or Secondary.
/// </summary>
public enum LevelUnlockPrerequisiteLogicGate {
	And,
	Or,
	Secondary
}
