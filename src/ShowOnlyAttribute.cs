/*
 * Inspector attribute that stores a format string, defaulting to "0.0000f" when built without
 * arguments.
 */
using UnityEngine;

public class ShowOnlyAttribute : PropertyAttribute
{
	public readonly string formatting;
	public ShowOnlyAttribute(string formatting)
	{
		this.formatting = formatting;
	}

	public ShowOnlyAttribute()
	{
		this.formatting = "0.0000f";
	}
}
