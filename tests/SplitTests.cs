/*
 * Checks how the plug-in, with EvvoTraIntParamNo2 on, splits a cash sale that has non-fiscal lines
 * into two print parts. The first part holds the non-fiscal lines for another firm of the sales
 * area, and the second the fiscal lines for the receipt's firm. The helpers build the firm data
 * and a sale whose lines take their route from NeedNoFiscalSale. The second test covers the cases
 * that leave the receipt whole.
 */
using System.IO;
using Phoenix.Globals;
using Phoenix.Globals.ReceiptDocuments;
using Phoenix.Globals.Units;
using Phoenix.OS.CashDesk.CashDeskCustom;
using Phoenix.OS.CashDesk.CashDeskSys.Domain;
using Phoenix.OS.ProcessingCashDesk.Entities.Profile;
using Xunit;
using static Phoenix.OS.BCA.BCA.Custom.CashDeskCustomAction;

namespace EvvoTra.Tests
{
	public class SplitTests
	{
		/// <summary>Sales area 1 of warehouse 9 of firm 1, with the given firms in SAREAFIRM.</summary>
		private static Desk SecondPrinterDesk(params int[] areaFirms)
		{
			var desk = new Desk();
			desk.Profile.Parameters.DbIntPropertiesSet[CashPvg.EvvoTraIntParamNo2] = 1;
			// Area 1 belongs to warehouse 9 of firm 1, which has a history row. Each firm passed
			// in also gets a FIRM row and a SAREAFIRM row for area 1.
			desk.DataBase.Execute("insert into SAREA (SAreaID, WarehouseID) values (?, ?)", 1, 9);
			desk.DataBase.Execute("insert into WAREHOUSE (WarehouseID, FirmID) values (?, ?)", 9, 1);
			desk.DataBase.Execute("insert into FIRMHIST (FirmID, EntityDate) values (?, ?)", 1, "2026-01-01");
			foreach (int firm in areaFirms)
			{
				desk.DataBase.Execute("insert into FIRM (FirmID, DelFlag) values (?, ?)", firm, 0);
				desk.DataBase.Execute("insert into SAREAFIRM (SAreaID, FirmID, DelFlag) values (?, ?, ?)", 1, firm, 0);
			}
			return desk;
		}

		/// <summary>A sale of firm 1 with the given line costs, each line routed by NeedNoFiscalSale, paid as given.</summary>
		private static Receipt Sale(Desk desk, PaymentType paymentType, long fiscal, long noFiscal)
		{
			var receipt = new Receipt { CurrentSareaId = 1, FirmID = 1 };
			foreach (long cost in new[] { fiscal, noFiscal })
			{
				// Only the line whose cost equals noFiscal gets the non-fiscal property, so the
				// two costs must differ to get one line of each kind.
				var line = new Receipt.ReceiptItem { TotalCost = new Money(cost), IsNoFiscalArticleProperty = cost == noFiscal };
				line.IsNoFiscalArticle = (bool)desk.Execute(NeedNoFiscalSale, receipt, line).Result;
				receipt.ReceiptItems.Add(line);
			}
			// The payment is added after the lines are routed, so NeedNoFiscalSale saw no payment;
			// NoFiscalTests shows that a bank-card payment would refuse the route.
			receipt.Payments.Add(new PaymentData { PaymentAction = PaymentAction.Sale, PaymentType = paymentType, Summa = new Money(fiscal + noFiscal) });
			return receipt;
		}

		[Fact]
		public void NonFiscalLinesPrintFirstOnTheSecondFirmsPrinter()
		{
			using (var desk = SecondPrinterDesk(1, 2))
			{
				Receipt receipt = Sale(desk, PaymentType.Cash, 10000, 4000);
				var answer = desk.Execute(CheckSplittingOfficeForNoFiscalGoods, receipt);
				Assert.True(answer.Handled);
				var parts = (PrintReceiptInfoExt[])answer.Result;
				Assert.Equal(2, parts.Length);
				// Firm 2 is the area's other firm. Its part holds only the non-fiscal line and
				// 40.00 in cash; the second part holds the fiscal line and 100.00.
				Assert.Equal(2, parts[0].FirmID);
				Assert.True(parts[0].IsNeedPrint);
				Assert.Equal(new[] { receipt.ReceiptItems[1] }, parts[0].ReceiptItems);
				Assert.Equal(new Money(4000), parts[0].ReceiptSum);
				Assert.Equal(new Money(4000), parts[0].PrinterPayment.GetSum(PrinterPaymentType.Cash));
				Assert.Equal(receipt.FirmID, parts[1].FirmID);
				Assert.True(parts[1].IsNeedPrint);
				Assert.Equal(new[] { receipt.ReceiptItems[0] }, parts[1].ReceiptItems);
				Assert.Equal(new Money(10000), parts[1].ReceiptSum);
				Assert.Equal(new Money(10000), parts[1].PrinterPayment.GetSum(PrinterPaymentType.Cash));
			}
		}

		[Fact]
		public void ReceiptIsNotSplitOtherwise()
		{
			using (var desk = SecondPrinterDesk(1, 2))
			{
				// A non-fiscal payment type leaves the receipt unsplit.
				// GetPrintSecondaryReceiptInfo is handled for a cash sale with a non-fiscal line
				// but asks for no print, and is not handled once no line is non-fiscal.
				Assert.Equal((false, (object)null), desk.Execute(CheckSplittingOfficeForNoFiscalGoods, Sale(desk, PaymentType.NoFiscal, 10000, 4000)));
				var secondary = (PrintReceiptInfo)desk.Execute(GetPrintSecondaryReceiptInfo, Sale(desk, PaymentType.Cash, 10000, 4000)).Result;
				Assert.False(secondary.IsNeedPrint);
				Receipt allFiscal = Sale(desk, PaymentType.Cash, 10000, 4000);
				allFiscal.ReceiptItems[1].IsNoFiscalArticle = false;
				Assert.Equal((false, (object)null), desk.Execute(GetPrintSecondaryReceiptInfo, allFiscal));

				desk.Profile.Parameters.DbIntPropertiesSet[CashPvg.EvvoTraIntParamNo2] = 0;
				Assert.Equal((false, (object)null), desk.Execute(CheckSplittingOfficeForNoFiscalGoods, Sale(desk, PaymentType.Cash, 10000, 4000)));
				Assert.Equal((false, (object)null), desk.Execute(GetPrintSecondaryReceiptInfo, Sale(desk, PaymentType.Cash, 10000, 4000)));
			}
			// With only firm 1 in the area there is no second firm, so the receipt is not split
			// and the log records IncorrectExtFirmsData.
			using (var desk = SecondPrinterDesk(1))
			{
				var log = new StringWriter();
				// Log.Output is static, so it is swapped to catch the message and then restored.
				// Test parallelisation is off for the assembly, so no other test writes to the
				// swapped writer meanwhile.
				Log.Output = log;
				Assert.Equal((false, (object)null), desk.Execute(CheckSplittingOfficeForNoFiscalGoods, Sale(desk, PaymentType.Cash, 10000, 4000)));
				Log.Output = System.Console.Error;
				Assert.Contains(CultureStrings.IncorrectExtFirmsData, log.ToString());
			}
		}
	}
}
