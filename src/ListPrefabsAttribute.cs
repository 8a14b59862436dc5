/*
 * Inspector attribute that only stores two strings, a function name and a search word, for a
 * property drawer to read.
 */
using UnityEngine;

public class ListPrefabsAttribute : PropertyAttribute
{
	public readonly string function;
	public readonly string searchWord;
	public ListPrefabsAttribute(string function, string searchWord)
	{
		this.function = function;
		this.searchWord = searchWord;
	}
}
