namespace TiledMax
{
	/// <summary>
	/// Represents a single layer.
	/// </summary>
	public class Layer
	{
		private string name;
		private int x;
		private int y;
		private int width;
		private int height;
		private double opacity;
		private bool visible;
		private Properties properties;
		/// <summary>
		/// Indexed [row, column], so a tile is read as Data[y, x] and not Data[x, y].
		/// </summary>
		private int[,] data;

		
		/// <summary>
		/// Layer name.
		/// </summary>
		public string Name
		{
			get{ return this.name; }
			set{ this.name = value; }
		}
		
		
		/// <summary>
		/// X offset of the layer.
		/// </summary>
		public int X
		{
			get{ return this.x; }
			set{ this.x = value; }
		}
		
		
		/// <summary>
		/// Y offset of the layer.
		/// </summary>
		public int Y
		{
			get{ return this.y; }
			set{ this.y = value; }
		}
		
		
		/// <summary>
		/// Width of the layer.
		/// </summary>
		public int Width
		{
			get{ return this.width; }
			set{ this.width = value; }
		}
		
		
		/// <summary>
		/// Height of the layer.
		/// </summary>
		public int Height
		{
			get{ return this.height; }
			set{ this.height = value; }
		}
		
		
		/// <summary>
		/// Opacity value of the layer.
		/// </summary>
		public double Opacity
		{
			get{ return this.opacity; }
			set{ this.opacity = value; }
		}
		
		
		/// <summary>
		/// Indicates whether the layer is visible.
		/// </summary>
		public bool Visible
		{
			get{ return this.visible; }
			set{ this.visible = value; }
		}
		
		
		/// <summary>
		/// Properties of the layer.
		/// </summary>
		public Properties Properties
		{
			get{ return this.properties; }
			set{ this.properties = value; }
		}		
		
		
		/// <summary>
		/// Layer data.
		/// </summary>
		public int[,] Data
		{
			get{ return this.data; }
			set{ this.data = value; }
		}
		
		
		/// <summary>
		/// Width and Height must be set before Data is allocated from them. A negative size makes
		/// the array allocation throw OverflowException.
		/// </summary>
		public Layer(int width, int height)
		{
			// Each layer starts with its own empty Properties, so the property stays non-null
			// unless a caller replaces it.
			this.Properties = new Properties();
			
			this.Width = width;
			this.Height = height;
			
			// Data is sized only here; changing Width or Height later does not resize it. Opacity
			// stays 0 and Visible false unless a caller sets them.
			this.Data = new int[this.Height, this.Width];
		}
	}
}
