/*
 * Runs the plug-in's ReceiptPrintStarted action for a receipt controller and shows the controller
 * it returns through the presenter manager. It then checks the float window's text, bounds and
 * visibility as the receipt and controller modes change. A second test checks that the action is
 * not handled unless the custom int parameter is 1.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Phoenix.OS.BCA.BCAGui;
using Phoenix.OS.BCA.BCASys.ControllerManagement;
using Phoenix.OS.BCA.BCASys.PresenterManagement;
using Phoenix.OS.CashDesk.CashDeskCustom;
using Phoenix.OS.CashDesk.CashDeskSys.Domain;
using Phoenix.OS.CashDesk.Controllers.ReceiptManagement;
using Phoenix.OS.ProcessingCashDesk.Entities.Profile;
using Xunit;
using static Phoenix.OS.BCA.BCA.Custom.CashDeskCustomAction;

namespace EvvoTra.Tests
{
	public class FloatWindowTests
	{
		/// <summary>The desk's main window.</summary>
		private class MainWindow : Form, IApplicationPresenter
		{
		}

		[Fact]
		public void FloatWindowShowsTheSessionsReceiptStatisticsAboveTheScreensBottomCentre()
		{
			using (var desk = new Desk())
			using (var mainWindow = new MainWindow())
			{
				// Without this value the action is not handled; the second test shows this for an
				// absent value and for 2.
				desk.Profile.Parameters.DbIntPropertiesSet[CashPvg.CashDeskCustomIntParam] = 1;
				const string sysLog = "insert into SYSLOG (SAreaID, SystemID, SessID, SRecNum, Seq, EventCode, EventTime) values (?, ?, ?, ?, ?, ?, ?)";
				int seq = 0;
				// Each row gives SRecNum, EventCode and EventTime. Every row shares area 1, desk 2
				// and session 3, the same ids the receipt below carries, and Seq runs from 1 to
				// 14.
				foreach (int[] row in new[]
				{
					new[] { 1, 10014, 1000 }, new[] { 1, 10011, 0 }, new[] { 1, 10011, 0 }, new[] { 1, 10011, 0 }, new[] { 1, 10026, 1600 },
					new[] { 2, 10014, 2000 }, new[] { 2, 10011, 0 }, new[] { 2, 10026, 2100 },
					new[] { 4, 10014, 2500 }, new[] { 4, 10026, 2600 },
					new[] { 3, 10014, 3000 }, new[] { 3, 10011, 0 }, new[] { 3, 10099, 0 }, new[] { 3, 10026, 3100 }
				})
					desk.DataBase.Execute(sysLog, 1, 2, 3, row[0], ++seq, row[1], row[2]);
				var receipt = new Receipt { ReceiptMode = ReceiptMode.Sale, CurrentSareaId = 1, CurrentCashDeskId = 2, CurrentSessId = 3 };
				var receiptController = new ReceiptController { Mode = ControllerMode.Default, Receipt = receipt };

				var answer = desk.Execute(ReceiptPrintStarted, desk.Session, receiptController);
				Assert.True(answer.Handled);
				mainWindow.Show();
				// The assemblies from GetCustomDeveloperSettingsAssembly are passed so the
				// presenter manager can look up the presenter for the returned controller, as
				// PluginTests checks.
				PresenterManager.Show(mainWindow, (GuiController)answer.Result, (Assembly[])desk.Execute(GetCustomDeveloperSettingsAssembly).Result);
				using (ReceiptFloatWindowView view = Application.OpenForms.OfType<ReceiptFloatWindowView>().Single())
				{
					Assert.Equal("K: 2, C: 150.00", view.Controls[0].Text);
					Assert.Equal(new Rectangle(440, 854, 200, 70), view.Bounds);
					Assert.True(view.Visible);

					receipt.ReceiptMode = ReceiptMode.Return;
					receiptController.OnModeChanged();
					// Switching the receipt to return mode and signalling the change moves the
					// window up from y 854 to 844, and it stays visible.
					Assert.Equal(844, view.Bounds.Y);
					Assert.True(view.Visible);

					receiptController.Mode = ControllerMode.Payment;
					receiptController.OnModeChanged();
					Assert.False(view.Visible);
				}
			}
		}

		[Fact]
		public void FloatWindowNeedsTheCustomIntParameterSetToOne()
		{
			using (var desk = new Desk())
			{
				var receiptController = new ReceiptController { Receipt = new Receipt() };
				Assert.Equal((false, (object)null), desk.Execute(ReceiptPrintStarted, desk.Session, receiptController));
				desk.Profile.Parameters.DbIntPropertiesSet[CashPvg.CashDeskCustomIntParam] = 2;
				Assert.Equal((false, (object)null), desk.Execute(ReceiptPrintStarted, desk.Session, receiptController));
			}
		}
	}
}
