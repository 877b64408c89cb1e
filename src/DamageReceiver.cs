/// <summary>
/// The receiving side of a hit: the element it takes damage in and its keys ("building_ON",
/// "tower_ON" ...), which attacker effects and stat buffs test.
/// </summary>
public class DamageReceiver : DamageHandlerBase
{
	/// <summary>
	/// Sets the element and adds the keys named in the string ("X_ON" words).
	/// </summary>
	public void ParseReceiver(DamageElement element, string keyString)
	{
		damageElement = element;

		System.Collections.Generic.List<Modifier> unused = new System.Collections.Generic.List<Modifier>();
		System.Collections.Generic.List<string> keys = new System.Collections.Generic.List<string>();
		ParseTokens(keyString, unused, keys);
		AddKeys(keys);
	}
}
