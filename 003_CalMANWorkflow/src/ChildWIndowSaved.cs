/*
 * XML-serializable snapshot of a child window: its position, size, stacking order and type,
 * optional nested child snapshots, and a tree of name/value properties. Property nodes nest
 * recursively through NestedProperties, so structured settings can be stored as attributes and
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using CalMAN_Workflow;

namespace CalMAN_Workflow
{
	public class ChildWindowSaved : ICloneable
	{
		[XmlAttribute]
		public Double Left;
		[XmlAttribute]
		public Double Top;
		[XmlAttribute]
		public Double Height;
		[XmlAttribute]
		public Double Width;
		[XmlAttribute]
		public Int32 ZIndex;

		[XmlAttribute]
		public ChildWindowTypes ItemType;

		[XmlElement]
		public List<ChildWindowSaved> Children;

		[XmlElement]
		public List<ChildWindowSavedProperty> Properties = new List<ChildWindowSavedProperty>();

		/// <summary>
		/// XmlIgnore keeps the live window reference out of the serialized output.
		/// </summary>
		[XmlIgnore]
		public ChildWindow cw;

		#region ICloneable Members

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone shares the Children and Properties
		/// lists and the cw reference with the original.
		/// </summary>
		public object Clone()
		{
			return MemberwiseClone() as ChildWindowSaved;
		}

		#endregion
	}

	public class ChildWindowSavedProperty
	{
		[XmlAttribute]
		public String Name;

		[XmlAttribute]
		public String Value;

		[XmlElement]
		public List<ChildWindowSavedProperty> NestedProperties = new List<ChildWindowSavedProperty>();

		public ChildWindowSavedProperty()
		{
		}

		public ChildWindowSavedProperty(String name, String value)
		{
			Name = name;
			Value = value;
		}

		public override string ToString()
		{
			string NestedStr;
			if (NestedProperties != null)
			{
				NestedStr = "Nested Count = " + NestedProperties.Count;
			}
			else
			{
				NestedStr = "Nested is Null";
			}
			return string.Format("'{0}' = '{1}' - {2}", Name, Value, NestedStr);
		}
	}
}
