/*
 * Tests of the Tiled map reader against data/map.tmx, a map four cells wide and three high with
 * two layers. They cover reading cells by column, row and layer, the zero read outside the map and
 * on missing layers, dropped writes, and where rawdraw places each tile and which sprite it uses.
 */
using System.Collections.Generic;
using System.IO;
using ConsoleEngine;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using TiledMax;
using Xunit;

namespace KingBean.Tests
{
	public class MapTests
	{
		private static Map map()
		{
			return Map.Open(EngineTests.data("map.tmx"));
		}

		[Fact]
		public void tilesAreReadByColumnRowAndLayer()
		{
			Map m = map();
			// Cells are given as (column, row, layer); layer 2 holds 18 where layer 1 holds 5.
			Assert.Equal(new int[] { 1, 2, 3, 4, 5, 18 }, new int[] { m.getTileId(0, 0, 1), m.getTileId(3, 0, 1), m.getTileId(2, 1, 1), m.getTileId(1, 2, 1), m.getTileId(3, 2, 1), m.getTileId(3, 2, 2) });
			Assert.Equal(0, m.getTileId(1, 0, 1));
			// The layer's dot-decimal opacity is read under a comma culture too.
			Assert.Equal(18, EngineTests.commaDecimals(() => map()).getTileId(3, 2, 2));
		}

		[Fact]
		public void cellsPastTheEdgesAndMissingLayersReadZero()
		{
			Map m = map();
			// Column 4 and row 3 lie just past a 4 by 3 layer, layer 3 is not in the file, and
			// layer 0 is below the first.
			Assert.Equal(new int[6], new int[] { m.getTileId(-1, 0, 1), m.getTileId(4, 0, 1), m.getTileId(0, -1, 1), m.getTileId(0, 3, 1), m.getTileId(0, 0, 3), m.getTileId(0, 0, 0) });
		}

		[Fact]
		public void writesChangeTheirCellAndWritesOutsideAreDropped()
		{
			Map m = map();
			m.setTileId(1, 2, 1, 9);
			m.setTileId(4, 0, 1, 9);
			m.setTileId(0, 3, 2, 9);
			Assert.Equal(9, m.getTileId(1, 2, 1));
			// In a flat row-major layout the dropped write to (4, 0) would land on (0, 1), which
			// stays 0.
			Assert.Equal(0, m.getTileId(0, 1, 1));
			Assert.Equal(0, m.getTileId(0, 2, 2));
		}

		[Fact]
		public void rawdrawPutsEachTileAtItsPlaceAsSpriteIdMinusOne()
		{
			ConsoleCore cc = EngineTests.console();
			map().rawdraw(10, 20, 1, cc, 0, 0, 100, 100);
			List<string> placed = new List<string>();
			foreach (RawSpriteTile t in EngineTests.drawn(cc, 0))
				placed.Add(t.Quad.T.X + "," + (544 - 64 - t.Quad.T.Y) + ":" + t.TileIndex2D.X + "," + (4 - t.TileIndex2D.Y));
			Assert.Equal(new string[] { "10,20:0,0", "202,20:1,0", "138,84:2,0", "74,148:3,0", "202,148:4,0" }, placed);

			cc.initFrame();
			// Starting at column 2, row 1, the rows stop at the map's third row, and only one cell
			// of that column is non-empty.
			map().rawdraw(0, 0, 1, cc, 2, 1, 1, 5);
			RawSpriteTile only = Assert.Single(EngineTests.drawn(cc, 0));
			Assert.Equal(new Vector2i(2, 4), only.TileIndex2D);
			// Id 3 is sprite 2, at sheet (2, 4); drawn at y 0 its quad sits at 480.
			Assert.Equal(480, only.Quad.T.Y);
		}

		[Fact]
		public void aMissingFileFails()
		{
			Assert.ThrowsAny<IOException>(() => Map.Open(EngineTests.data("none.tmx")));
		}
	}
}
