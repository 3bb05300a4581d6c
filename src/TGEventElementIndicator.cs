using System;
using UnityEngine;

public class TGEventElementIndicator : TGEventElement {
	public TGEventElementIndicator()
	{

	}

	public override void Reset()
	{
		base.Reset();
	}


	/// <summary>
	/// Reads this node's attributes, then turns each XML child into a child element, reading Index
	/// last.
	/// </summary>
	public override void ParseXml(System.Xml.XmlNode CurNode)
	{
		GatherValues(CurNode);
		foreach (System.Xml.XmlNode item in CurNode)
		{
			TGEventElement childElem = CreateElement(item.Name);
			if (childElem != null)
			{
				// Context is copied before the child parses so that its own children inherit it.
				childElem.ParentElement = this;
				childElem.eventActor = eventActor;
				childElem.quest = quest;
				childElem.Layer = Layer;
				childElem.parentType = parentType;
				childElem.ParseXml(item);
				ChildElements.Add(childElem);
			}
		}

		// -1 is passed as the fallback.
		Index = GetInt("Index",-1);
	}
}
