/*
 * Read-only bundle of an order number, description, icon name and up to two string callbacks, read
 * by UIVariableDecorator.Initialise; both constructors are private, so instances come from Create.
 */
using System;

public class VariableDecorator
{
	private int order;

	private string description = string.Empty;

	private string icon = string.Empty;

	private Func<string> value1;

	private Func<string> value2;

	public int Order => order;

	public string Description => description;

	public string Icon => icon;

	public Func<string> Value1 => value1;

	public Func<string> Value2 => value2;

	private VariableDecorator()
	{
	}

	private VariableDecorator(int order, string description, string icon, Func<string> value1, Func<string> value2)
	{
		this.order = order;
		this.description = description;
		this.icon = icon;
		this.value1 = value1;
		this.value2 = value2;
	}

	/// <summary>
	/// value2 defaults to null, which makes UIVariableDecorator.Refresh show value1 alone.
	/// </summary>
	public static VariableDecorator Create(int order, string description, string icon, Func<string> value1, Func<string> value2 = null)
	{
		return new VariableDecorator(order, description, icon, value1, value2);
	}
}
