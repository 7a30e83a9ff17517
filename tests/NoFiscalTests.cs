/*
 * Checks how the plug-in routes a line marked non-fiscal. NeedNoFiscalSale decides the route, and
 * GetFirmIDForReceiptItemSales gives 1 for a routed line and 0 once the route is refused.
 */
using Phoenix.Globals.Units;
using Phoenix.OS.CashDesk.CashDeskSys.Domain;
using Phoenix.OS.ProcessingCashDesk.Entities.Domain;
using Xunit;
using static Phoenix.OS.BCA.BCA.Custom.CashDeskCustomAction;

namespace EvvoTra.Tests
{
	public class NoFiscalTests
	{
		/// <summary>
		/// Builds a line with its own non-fiscal flag on and the given text in its package's
		/// MPStrSales property.
		/// </summary>
		private static Receipt.ReceiptItem Line(string mpStrSales)
		{
			var line = new Receipt.ReceiptItem { IsNoFiscalArticleProperty = true };
			line.CurrentPackage.StringProperties[StrProperty.PropertyKey.MPStrSales] = mpStrSales;
			return line;
		}

		[Fact]
		public void LineWithNoFiscalFlagGoesWithoutFiscalisationOnTheNonFiscalRoute()
		{
			using (var desk = new Desk())
			{
				var receipt = new Receipt { CurrentSareaId = 1 };
				Assert.Equal((true, (object)true), desk.Execute(NeedNoFiscalSale, receipt, Line("")));
				Assert.Equal((true, (object)1), desk.Execute(GetFirmIDForReceiptItemSales, receipt, Line("")));
			}
		}

		[Fact]
		public void RulesOfNonFiscalLines()
		{
			using (var desk = new Desk())
			{
				var receipt = new Receipt { CurrentSareaId = 7 };
				// With the text "3;x;7" the line is routed in area 7 but not in area 5; an empty
				// text was accepted for area 1 in the first test.
				Assert.Equal(true, desk.Execute(NeedNoFiscalSale, receipt, Line("3;x;7")).Result);
				var ownFlagOff = Line("3;x;7");
				ownFlagOff.IsNoFiscalArticleProperty = false;
				Assert.Equal(false, desk.Execute(NeedNoFiscalSale, receipt, ownFlagOff).Result);
				Assert.Equal(0, desk.Execute(GetFirmIDForReceiptItemSales, receipt, ownFlagOff).Result);

				var otherArea = new Receipt { CurrentSareaId = 5 };
				Assert.Equal(false, desk.Execute(NeedNoFiscalSale, otherArea, Line("3;x;7")).Result);

				// A bank-card sale payment on the receipt refuses the route, even for an empty
				// text.
				receipt.Payments.Add(new PaymentData { PaymentAction = PaymentAction.Sale, PaymentType = PaymentType.BankCard, Summa = new Money(1000) });
				Assert.Equal(false, desk.Execute(NeedNoFiscalSale, receipt, Line("")).Result);
				Assert.Equal(0, desk.Execute(GetFirmIDForReceiptItemSales, receipt, Line("")).Result);
			}
		}
	}
}
