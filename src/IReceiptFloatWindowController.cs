using System.ComponentModel;

namespace Phoenix.OS.CashDesk.CashDeskCustom
{
	/// <summary>
	/// What the float window reads from its controller; every change is raised as a property change.
	/// </summary>
	public interface IReceiptFloatWindowController : INotifyPropertyChanged
	{
		string Text { get; }

		bool IsVisible { get; }

		FloatWindowRectangle FloatWindowRectangle { get; }

		void SetScreenRezolution(double x, double y);
	}
}
