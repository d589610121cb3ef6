/// <summary>
/// Previous and Next button kinds; zero means the kind was never set.
/// </summary>
public enum ButtonTypes
{
	NotDefined = 0,
	Previous = 1,
	Next = 2,
}
