// The desk's part: builds the session and its services over a SQLite file, loads the plug-in, passes one sale
// through it and shows the plug-in's float window over the desk's main window.
using System;
using System.Reflection;
using System.Windows.Forms;
using Phoenix.Devices.Printers;
using Phoenix.Globals.Units;
using Phoenix.OS.BCA.BCA.Custom;
using Phoenix.OS.BCA.BCACashDesk;
using Phoenix.OS.BCA.BCACashDesk.Services;
using Phoenix.OS.BCA.BCACashDesk.VirtualKeyboard;
using Phoenix.OS.BCA.BCAGui;
using Phoenix.OS.BCA.BCASys.ControllerManagement;
using Phoenix.OS.BCA.BCASys.PresenterManagement;
using Phoenix.OS.CashDesk.CashDeskSys.Domain;
using Phoenix.OS.CashDesk.Controllers.ReceiptManagement;
using Phoenix.OS.CashDesk.DeskArticlesService;
using Phoenix.OS.CommonUnits.ControllerManagement;
using Phoenix.OS.CommonUnits.Services;
using Phoenix.OS.CommonUnits.SessionManagement;
using Phoenix.OS.Globals.ServiceInterfaces;
using Phoenix.OS.ProcessingCashDesk.Entities.Profile;
using static Phoenix.OS.BCA.BCA.Custom.CashDeskCustomAction;

namespace Example
{
	/// <summary>The desk's main window.</summary>
	internal class MainWindow : Form, IApplicationPresenter
	{
	}

	internal static class Program
	{
		/// <summary>
		/// Set in Main before the first action; Call passes every plug-in action through it.
		/// </summary>
		private static ICashDeskCustom plugin;
		/// <summary>
		/// Used both by Main's own inserts and by Journal.
		/// </summary>
		private static DataBaseService dataBase;

		[STAThread]
		private static void Main(string[] args)
		{
			// The first argument names the SQLite file; a file that does not exist yet gets the
			// schema before any row is written.
			dataBase = new DataBaseService(args[0]);
			var profile = new PCashProfile { SareaId = 1 };
			foreach (CashPvg flag in new[] { CashPvg.CashDeskCustomIntParam, CashPvg.EvvoTraIntParam, CashPvg.EvvoTraIntParamNo2, CashPvg.SellarexCashDeskAskPartialGoodsQuantity })
				profile.Parameters.DbIntPropertiesSet[flag] = 1;
			profile.Parameters.DbIntPropertiesSet[CashPvg.EvvoTraPackID] = 42;
			profile.Parameters.DbIntPropertiesSet[CashPvg.EvvoTraIntSumVal] = 50000;
			var devices = new DeviceManager();
			// The fiscal printer keeps cash-box control and holds 1000.00, because Money counts
			// hundredths: 100000 / 100.
			devices.PrintManager.SetPrinter(PrinterType.Fiscal, true, new Money(100000));
			// Services are keyed by type, so each key must be the exact type the plug-in fetches
			// the service by.
			var session = new Session(new ServiceContainer
			{
				{ typeof(IDataBaseService), dataBase },
				{ typeof(IAppEnvironment), new AppEnvironment { { BCACashDeskConst.AppEnvironment.CashProfile, profile } } },
				{ typeof(IKeyboardService), new KeyboardService(Console.In, Console.Out) },
				{ typeof(DeviceManager), devices }
			});
			// The loader builds the first public, non-abstract class that implements
			// ICashDeskCustom, passing the session; Init runs once before any action.
			plugin = CashDeskCustomLoader.Create(Assembly.Load("EvvoTra"), session);
			plugin.Init();
			Console.WriteLine("Plug-in: " + plugin.Name);

			// One sale in sales area 1, desk 2, session 3 of work day 1: a line of 100.00 and a non-fiscal line of 40.00.
			var receipt = new Receipt { ReceiptMode = ReceiptMode.Sale, CurrentSareaId = 1, CurrentCashDeskId = 2, CurrentSessId = 3, CurrentPaymentType = PaymentType.BankCard };
			// Whole seconds on the DateTime clock, wrapped below int.MaxValue so the cast cannot
			// overflow; every journal row of this receipt carries this number.
			int receiptNumber = (int)(DateTime.Now.Ticks / TimeSpan.TicksPerSecond % int.MaxValue);
			Journal(receiptNumber, 10014);
			Call(CheckReceiptItemPartialGoods, new AddReceiptItemInfo { ArtCode = "2200150012347" });
			foreach (long cost in new long[] { 10000, 4000 })
			{
				// Costs are in hundredths: 10000 is 100.00, and only the 4000 line (40.00) carries
				// its own non-fiscal flag.
				var line = new Receipt.ReceiptItem { TotalCost = new Money(cost), IsNoFiscalArticleProperty = cost == 4000 };
				// The plug-in's answer replaces the line's flag, and the cast needs a boxed bool
				// in the result. A line flagged true is left out of ReceiptItemsForPrimary.
				line.IsNoFiscalArticle = (bool)Call(NeedNoFiscalSale, receipt, line);
				Call(GetFirmIDForReceiptItemSales, receipt, line);
				receipt.ReceiptItems.Add(line);
				Journal(receiptNumber, 10011);
			}

			// The payment menu with the plug-in's button; the cashier types the sum.
			if ((bool)Call(IsMenuCustomButtonPaymentActionPossible))
			{
				Call(GetMenuCustomButtonForPaymentText);
				Call(GetMenuCustomButtonForPaymentImage);
				try
				{
					// The session and the receipt travel together as one object array in the first
					// parameter; the second stays null.
					Call(RunMenuCustomButtonForPaymentAction, new object[] { session, receipt });
					// PayoutSum stays null, and so prints as empty, unless the plug-in has called
					// SetPayout.
					Console.WriteLine("Payout: {0}", receipt.PayoutSum);
				}
				catch (MPControllerException ex)
				{
					// The cashier-facing error is printed, and the sale still goes on to its cash
					// payment.
					Console.WriteLine("Error: " + ex.Message);
				}
			}
			// The cash payment covers the sum of all uncancelled lines: 100.00 + 40.00 = 140.00.
			receipt.Payments.Add(new PaymentData { PaymentAction = PaymentAction.Sale, PaymentType = PaymentType.Cash, Summa = receipt.ReceiptSum });
			Call(CheckSplittingOfficeForNoFiscalGoods, receipt);
			Call(GetPrintSecondaryReceiptInfo, receipt);
			// The session and the sale use the same area 1, system 2 and session 3 as the journal
			// rows; the price goes in as 140.00 in whole units.
			dataBase.Execute("insert into SESS (SessID, SAreaID, SystemID, WorkDayID) values (?, ?, ?, ?)", 3, 1, 2, 1);
			dataBase.Execute("insert into SALES (SAreaID, SystemID, SessID, SalesPrice, SalesRefund, SalesTag, SalesType, SalesCanc) values (?, ?, ?, ?, ?, ?, ?, ?)",
				1, 2, 3, receipt.ReceiptSum.DecimalAmount, 0, 1, (int)PaymentType.Cash, 0);
			Journal(receiptNumber, 10026);

			// The same sale handed back in cash.
			var refund = new Receipt { ReceiptMode = ReceiptMode.Return, DomainCommon = new DomainCommon { SessionInfo = new SessionInfo { SareaId = 1, SystemId = 2, WorkDayId = 1 } } };
			refund.OfflinePayments.Add(new PaymentData { PaymentType = PaymentType.Cash, Summa = receipt.ReceiptSum });
			// A SelectedCount of 1000 is non-zero, so this line counts in the refund's ReceiptSum,
			// giving 140.00 to match the cash refund.
			refund.RefundReceiptItems.Add(new Receipt.OfflineReceiptItem { SelectedCount = new Quantity(1000), TotalCost = receipt.ReceiptSum });
			Call(IsPossibleRefund, refund);

			// The receipt prints: the plug-in's float window is shown over the main window until it is closed.
			var receiptController = new ReceiptController { Mode = ControllerMode.Default, Receipt = receipt };
			// The "as" cast gives null when there is no result or the result is not a
			// GuiController; in that case the main window opens without a float window.
			var controller = Call(ReceiptPrintStarted, session, receiptController) as GuiController;
			var mainWindow = new MainWindow { Text = "Cash desk", WindowState = FormWindowState.Maximized };
			if (controller != null)
				mainWindow.Shown += (sender, e) => PresenterManager.Show(mainWindow, controller, (Assembly[])Call(GetCustomDeveloperSettingsAssembly));
			Application.Run(mainWindow);
		}

		/// <summary>Passes the action to the plug-in and prints its answer.</summary>
		private static object Call(CashDeskCustomAction action, object param1 = null, object param2 = null)
		{
			object result;
			// Every action goes through the three-parameter overload with unused parameters as
			// null; the bool reports whether the plug-in handled the action.
			bool handled = plugin.Execute(action, param1, param2, out result);
			// AddReceiptItemInfo has no text form of its own, so its article code is printed
			// instead.
			Console.WriteLine("{0}: {1} {2}", action, handled, result is AddReceiptItemInfo ? ((AddReceiptItemInfo)result).ArtCode : result);
			return result;
		}

		/// <summary>The desk's journal of the receipt's events.</summary>
		private static void Journal(int receiptNumber, int eventCode)
		{
			// Seq takes raw ticks and EventTime takes whole seconds; each reads the clock
			// separately.
			dataBase.Execute("insert into SYSLOG (SAreaID, SystemID, SessID, SRecNum, Seq, EventCode, EventTime) values (?, ?, ?, ?, ?, ?, ?)",
				1, 2, 3, receiptNumber, DateTime.Now.Ticks, eventCode, DateTime.Now.Ticks / TimeSpan.TicksPerSecond);
		}
	}
}
