/// <summary>
/// Implemented by TreasureDrop; OnGotoBag credits the pickup and removes it.
/// </summary>
public interface IDrop
{
	void OnGotoBag(bool isCheckFull);
}
