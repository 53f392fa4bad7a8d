using System;
using System.Collections.Generic;
using System.Xml;
using ConsoleEngine;

namespace TiledMax
{
	/// <summary>
	/// A Tiled map read from a .tmx file. Layers are numbered from 1 in the order the file lists
	/// them, and each tile id n is drawn as sprite n-1.
	/// </summary>
	public class Map
	{
		private int width;
		private int height;
		private int tileWidth;
		private int tileHeight;
		private List<Layer> layers = new List<Layer>();

		/// <summary>
		/// A missing or unreadable file fails with the reader's exception. Only csv layer data is
		/// read.
		/// </summary>
		public static Map Open(string file)
		{
			XmlDocument document = new XmlDocument();
			document.Load(file);
			XmlNode mapNode = document.SelectSingleNode("map");
			Map map = new Map();
			map.width = mapNode.ReadInt("width");
			map.height = mapNode.ReadInt("height");
			map.tileWidth = mapNode.ReadInt("tilewidth");
			map.tileHeight = mapNode.ReadInt("tileheight");
			foreach (XmlNode layerNode in mapNode.SelectNodes("layer"))
			{
				Layer layer = new Layer(layerNode.ReadInt("width"), layerNode.ReadInt("height"));
				layer.Name = layerNode.ReadTag("name");
				layer.Opacity = layerNode.ReadDouble("opacity");
				layer.Visible = layerNode.ReadInt("visible", 1) == 1;
				foreach (XmlNode property in layerNode.SelectNodes("properties/property"))
				{
					layer.Properties[property.ReadTag("name")] = property.ReadTag("value");
				}
				string[] cells = layerNode.SelectSingleNode("data").InnerText.Split(new char[] { ',', '\n', '\r', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				// Cells run left to right, then top to bottom.
				for (int i = 0; i < cells.Length && i < layer.Width * layer.Height; i++)
				{
					layer.Data[i / layer.Width, i % layer.Width] = int.Parse(cells[i]);
				}
				map.layers.Add(layer);
			}
			return map;
		}

		/// <summary>
		/// Returns null for a layer the file lacks or a cell outside that layer.
		/// </summary>
		private Layer cellLayer(int x, int y, int layer)
		{
			if (layer < 1 || layer > layers.Count)
				return null;
			Layer l = layers[layer - 1];
			if (x < 0 || y < 0 || x >= l.Width || y >= l.Height)
				return null;
			return l;
		}

		/// <summary>
		/// A cell outside the map, or on a missing layer, reads 0.
		/// </summary>
		public int getTileId(int x, int y, int layer)
		{
			Layer l = cellLayer(x, y, layer);
			return l == null ? 0 : l.Data[y, x];
		}

		/// <summary>
		/// A write outside the map is dropped.
		/// </summary>
		public void setTileId(int x, int y, int layer, int id)
		{
			Layer l = cellLayer(x, y, layer);
			if (l != null)
				l.Data[y, x] = id;
		}

		/// <summary>
		/// Draws at most columns by rows cells from (startColumn, startRow), placed from (x, y) in
		/// ConsoleCore's top-down coordinates; empty cells are skipped.
		/// </summary>
		public void rawdraw(int x, int y, int layer, ConsoleCore cc, int startColumn, int startRow, int columns, int rows)
		{
			for (int row = 0; row < rows && startRow + row < height; row++)
			{
				for (int column = 0; column < columns && startColumn + column < width; column++)
				{
					int id = getTileId(startColumn + column, startRow + row, layer);
					if (id != 0)
						cc.drawSprite(x + column * tileWidth, y + row * tileHeight, id - 1);
				}
			}
		}
	}
}
