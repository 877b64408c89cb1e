/// <summary>
/// The rendering layers the game puts objects on, by layer index.
/// </summary>
public enum Layers
{
	Default = 0,
	WorldIndex_UI = 5,
	User_Player = 8,
	User_Enemy = 9,
	User_UIBluescreen = 13,
	User_EPSUI = 22
}
