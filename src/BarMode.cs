/// <summary>
/// Which set of buttons the menu's bottom bar currently shows.
/// </summary>
public enum BarMode
{
	None,
	Color,
	Sticker,
	Upgrade,
	Lang
}
