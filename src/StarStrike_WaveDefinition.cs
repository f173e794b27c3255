/// <summary>
/// Empty class with no members; it holds no wave data.
/// </summary>
public class StarStrike_WaveDefinition {
}
