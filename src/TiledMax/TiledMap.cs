/*
 * Holds map data: objects with their bounds, a tile id and a string-keyed property dictionary,
 * groups that collect those objects along with their own bounds, and tiles with private
 * properties. Xml adds extension methods that read an attribute from an XmlNode and fall back to a
 * default when the node has no attribute collection or lacks that attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TiledMax
{
	public class MapObject
	{
		private string name;
		private string type;
		private int x;
		private int y;
		private int width;
		private int height;
		private int gid;
		
		private Properties properties;

		public string Name { get { return name; } set { name = value; } }
		public string Type { get { return type; } set { type = value; } }
		public int X { get { return x; } set { x = value; } }
		public int Y { get { return y; } set { y = value; } }
		public int Width { get { return width; } set { width = value; } }
		public int Height { get { return height; } set { height = value; } }

		public int Gid { get { return gid; } set { gid = value; } }

		public Properties Properties { get { return properties; } set { properties = value; } }

		public MapObject() 
		{ 
			// Each object starts with an empty dictionary, so Properties stays non-null unless set
			// to null.
			this.Properties = new Properties();
		}
	}

	public	class ObjectGroup : System.Collections.ObjectModel.Collection<MapObject>
	{
		public string Name;
		public int X;
		public int Y;
		public int Width;
		public int Height;
	}

	public class Properties : System.Collections.Generic.Dictionary <string, object>
	{
	}
	public class Tile
	{
		private Properties Properties;
		public Tile() { this.Properties = new Properties(); }
	}
	public static class Xml 
	{
		public static string ReadTag(this XmlNode node, string tag_name,string default_value ="")
		{
			// Attributes is null for nodes that are not elements, such as text nodes.
			if(node.Attributes != null)
			{
				return node.Attributes[tag_name] != null ? node.Attributes[tag_name].Value: default_value;
			}
			return default_value;
		}
		public static int ReadInt(this XmlNode node, string tag_name, int default_value =0)
		{
			if(node.Attributes != null)
			{
				// A present but non-integer value makes int.Parse throw rather than return the
				// default.
				return node.Attributes[tag_name] != null ? int.Parse(node.Attributes[tag_name].Value) : default_value;
			}
			return default_value;
		}
		/// <summary>
		/// Unlike the other readers, this one defaults to 1; the value is read with a dot decimal, whatever the culture.
		/// </summary>
		public static double ReadDouble(this XmlNode node, string tag_name, double default_value =1)
		{
			if(node.Attributes != null)
			{
				return node.Attributes[tag_name] != null ? double.Parse(node.Attributes[tag_name].Value, System.Globalization.CultureInfo.InvariantCulture) : default_value;
			}
			return default_value;
		}
	}
}
