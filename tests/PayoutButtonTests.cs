/*
 * Exercises the custom button of the payment menu. When it is enabled, the plug-in prompts through
 * the keyboard service, which reads the typed lines and writes its prompts to keyboardScreen, then
 * records the sum, pack and print mask on the receipt. Money counts hundredths, so a typed 100
 * becomes 10000 and the limit 12345 is 123.45.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Phoenix.Devices.Printers;
using Phoenix.Globals.Units;
using Phoenix.OS.BCA.BCACashDesk.VirtualKeyboard;
using Phoenix.OS.CashDesk.CashDeskCustom;
using Phoenix.OS.CashDesk.CashDeskSys.Domain;
using Phoenix.OS.CommonUnits.ControllerManagement;
using Phoenix.OS.ProcessingCashDesk.Entities.Profile;
using Xunit;
using static Phoenix.OS.BCA.BCA.Custom.CashDeskCustomAction;

namespace EvvoTra.Tests
{
	public class PayoutButtonTests
	{
		private readonly StringWriter keyboardScreen = new StringWriter();

		/// <summary>The button on, pack 42, at most 123.45 a payout, a drawer of 500.00; the cashier types the given lines.</summary>
		private Desk PayoutDesk(string typed)
		{
			var desk = new Desk();
			desk.Profile.Parameters.DbIntPropertiesSet[CashPvg.EvvoTraIntParam] = 1;
			desk.Profile.Parameters.DbIntPropertiesSet[CashPvg.EvvoTraPackID] = 42;
			desk.Profile.Parameters.DbIntPropertiesSet[CashPvg.EvvoTraIntSumVal] = 12345;
			desk.Devices.PrintManager.SetPrinter(PrinterType.Fiscal, true, new Money(50000));
			desk.Services[typeof(IKeyboardService)] = new KeyboardService(new StringReader(typed), keyboardScreen);
			return desk;
		}

		private static Receipt Pay(Desk desk, PaymentType paymentType = PaymentType.BankCard)
		{
			var receipt = new Receipt { CurrentPaymentType = paymentType };
			Assert.Equal((true, (object)null), desk.Execute(RunMenuCustomButtonForPaymentAction, new object[] { desk.Session, receipt }));
			return receipt;
		}

		[Fact]
		public void ButtonPaysOutTheTypedSum()
		{
			using (var desk = PayoutDesk("100"))
			{
				Assert.Equal((true, (object)true), desk.Execute(IsMenuCustomButtonPaymentActionPossible));
				Assert.Equal(CultureStrings.CustomButtonForPaymentText, desk.Execute(GetMenuCustomButtonForPaymentText).Result);
				using (Image image = Image.FromStream(new MemoryStream((byte[])desk.Execute(GetMenuCustomButtonForPaymentImage).Result)))
					Assert.Equal(ImageFormat.Png, image.RawFormat);

				Receipt receipt = Pay(desk);
				// For the 123.45 limit, the prompt offers whole units from 0 to 124.
				Assert.Contains("(0..124)", keyboardScreen.ToString());
				Assert.Equal(new Money(10000), receipt.PayoutSum);
				Assert.Equal(42, receipt.PayoutPackID);
				// Without a profile mask, the default mask is kept on one line, with no line feeds
				// or carriage returns left in it.
				Assert.StartsWith("<mask><str Align=\"Center\"", receipt.PayoutMask);
				Assert.DoesNotContain("\n", receipt.PayoutMask);
				Assert.DoesNotContain("\r", receipt.PayoutMask);
			}
		}

		[Fact]
		public void ButtonRefusesOrRecordsNothing()
		{
			// Each Pay that prompts takes the next typed line. The first 100 is refused while the
			// drawer holds 50.00, and the next 100 passes once the printer's flag is false. An
			// empty line and 125, which is above the 124 bound, both leave PayoutSum null.
			using (var desk = PayoutDesk("100\n100\n\n125\n100\n"))
			{
				desk.Devices.PrintManager.SetPrinter(PrinterType.Fiscal, true, new Money(5000));
				Assert.Equal(CultureStrings.ErrorCashBoxHaventMoney, Assert.Throws<MPControllerException>(() => Pay(desk)).Message);
				desk.Devices.PrintManager.SetPrinter(PrinterType.Fiscal, false, new Money(5000));
				Assert.Equal(new Money(10000), Pay(desk).PayoutSum);
				Assert.Null(Pay(desk).PayoutSum);
				Assert.Null(Pay(desk).PayoutSum);

				// A cash payment type is refused. A mask taken from the binary profile parameter
				// replaces the default, with its carriage return and line feed removed.
				Assert.Equal(CultureStrings.CorruptPaymentType, Assert.Throws<MPControllerException>(() => Pay(desk, PaymentType.Cash)).Message);
				desk.Profile.Parameters.DbBinaryPropertiesSet[CashBPvg.SellarexCashDeskJustHoldSum] = Encoding.UTF8.GetBytes("<mask>\r\n{PayoutSum}</mask>");
				Assert.Equal("<mask>{PayoutSum}</mask>", Pay(desk).PayoutMask);

				// Without a pack id the payout fails. With the button parameter at 0, Pay records
				// nothing and the button reports itself unavailable.
				desk.Profile.Parameters.DbIntPropertiesSet.Remove(CashPvg.EvvoTraPackID);
				Assert.Equal(CultureStrings.PackIDGiveOutMoney, Assert.Throws<MPControllerException>(() => Pay(desk)).Message);
				desk.Profile.Parameters.DbIntPropertiesSet[CashPvg.EvvoTraIntParam] = 0;
				Assert.Null(Pay(desk).PayoutSum);
				Assert.Equal((true, (object)false), desk.Execute(IsMenuCustomButtonPaymentActionPossible));
			}
		}
	}
}
