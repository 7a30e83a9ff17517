namespace Phoenix.OS.CashDesk.CashDeskCustom
{
	/// <summary>
	/// Presenter of the receipt float window; it adds nothing to the desk's presenter.
	/// </summary>
	public interface IReceiptFloatWindowPresenter
	{
	}
}
