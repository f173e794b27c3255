/// <summary>
/// Empty class with no members; it holds no level data.
/// </summary>
public class StarStrike_LevelDefinition {
}
