namespace Phoenix.OS.CashDesk.CashDeskCustom
{
	/// <summary>
	/// Position and size of the float window on the screen.
	/// </summary>
	public class FloatWindowRectangle
	{
		#region Constructors

		public FloatWindowRectangle(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		#endregion

		#region Properties

		public int X { get; private set; }

		public int Y { get; private set; }

		public int Width { get; private set; }

		public int Height { get; private set; }

		#endregion
	}
}
