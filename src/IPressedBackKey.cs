/// <summary>
/// Lets an object handle the back key, returning a bool result.
/// </summary>
public interface IPressedBackKey
{
	bool OnPressedBackKey();
}
