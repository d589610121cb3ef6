/// <summary>
/// Touch contract: TreasureBox returns false when it refuses, and WorldBossGate always returns
/// true.
/// </summary>
public interface ITouched
{
	bool OnTouched();
}
