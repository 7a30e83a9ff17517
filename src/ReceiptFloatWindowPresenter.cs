/*
 * Binds ReceiptFloatWindowController to ReceiptFloatWindowView through the generic
 * SimpleGuiPresenter base. The constructor only passes the main form and controller on to the
 * base.
 */
using Phoenix.OS.BCA.BCAGui;
using Phoenix.OS.BCA.BCAGui.Presenters;
using Phoenix.OS.BCA.BCASys.PresenterManagement;

namespace Phoenix.OS.CashDesk.CashDeskCustom
{
  public class ReceiptFloatWindowPresenter : SimpleGuiPresenter<ReceiptFloatWindowController, IReceiptFloatWindowPresenter, ReceiptFloatWindowView>, IReceiptFloatWindowPresenter
  {
	  #region Constructors

    public ReceiptFloatWindowPresenter(IApplicationPresenter mainForm, ReceiptFloatWindowController controller)
		  : base(mainForm, controller)
	  {
	  }

	  #endregion
  }
}
