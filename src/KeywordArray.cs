/*
 * Tooltip data of keyword rows, each a name, context and icon; Name and Context read the first
 * row, so elements must not be empty.
 */
using UnityEngine;

public class KeywordArray : ITooltip
{
	public class Element
	{
		public string name;
		public string context;
		public Sprite icon;

		public Element(string name, string context, Sprite icon)
		{
			this.name = name;
			this.context = context;
			this.icon = icon;
		}
	}

	public Element[] elements;

	public KeywordArray(Element[] elements)
	{
		this.elements = elements;
	}

	public string Name => elements[0].name;
	public string Context => elements[0].context;
}
