/*
 * Shows the controller's text in a borderless, topmost window that stays out of the taskbar and is
 * placed by code. The constructor copies the current text and subscribes to the controller's
 * PropertyChanged. From then on, changes to Text, FloatWindowRectangle and IsVisible update the
 * label, the bounds and the visibility; any other property name is ignored. On load the window
 * reports the primary screen's size to the controller, which may then raise a new rectangle. Once
 * the window is shown, its visibility is taken from the controller.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Phoenix.OS.CashDesk.CashDeskCustom
{
	/// <summary>
	/// Borderless window on top of the desk with one label showing the controller's text; its bounds
	/// and visibility follow the controller.
	/// </summary>
	public class ReceiptFloatWindowView : Form
	{
		#region Members

		private readonly IReceiptFloatWindowController controller;
		private readonly Label label = new Label();

		#endregion

		#region Constructors

		public ReceiptFloatWindowView(IReceiptFloatWindowController controller)
		{
			this.controller = controller;
			FormBorderStyle = FormBorderStyle.None;
			// Manual placement lets the bounds set from the controller's rectangle stand, so
			// Windows does not reposition the window.
			StartPosition = FormStartPosition.Manual;
			TopMost = true;
			ShowInTaskbar = false;
			label.Dock = DockStyle.Fill;
			label.TextAlign = ContentAlignment.MiddleCenter;
			label.Font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold);
			label.Text = controller.Text;
			Controls.Add(label);
			controller.PropertyChanged += Controller_PropertyChanged;
		}

		#endregion

		#region Methods

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Rectangle screen = Screen.PrimaryScreen.Bounds;
			controller.SetScreenRezolution(screen.Width, screen.Height);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// Show has already made the form visible, so a controller that reports it hidden hides
			// the form straight away.
			Visible = controller.IsVisible;
		}

		private void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Text":
					label.Text = controller.Text;
					break;
				case "FloatWindowRectangle":
					FloatWindowRectangle rectangle = controller.FloatWindowRectangle;
					Bounds = new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
					break;
				case "IsVisible":
					Visible = controller.IsVisible;
					break;
			}
		}

		#endregion
	}
}
