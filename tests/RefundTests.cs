/*
 * Checks IsPossibleRefund, which answers with an empty string when a refund may go ahead and with
 * a message otherwise. A cash refund is limited by the cash held for the work day, read from the
 * sales, cash in-and-out and Z-report rows. Some receipts are answered from the receipt alone.
 */
using Phoenix.Globals.Units;
using Phoenix.OS.CashDesk.CashDeskCustom;
using Phoenix.OS.CashDesk.CashDeskSys.Domain;
using Xunit;
using static Phoenix.OS.BCA.BCA.Custom.CashDeskCustomAction;

namespace EvvoTra.Tests
{
	public class RefundTests
	{
		/// <summary>A refund in sales area 1, desk 2, work day 5, paid back in one offline payment.</summary>
		private static Receipt Refund(long sum, PaymentType paymentType, params Receipt.OfflineReceiptItem[] lines)
		{
			// Beside the given extra lines, the receipt always has one selected line of count 1000
			// costing the whole sum, matching its single offline payment.
			var receipt = new Receipt
			{
				ReceiptMode = ReceiptMode.Return,
				DomainCommon = new DomainCommon { SessionInfo = new SessionInfo { SareaId = 1, SystemId = 2, WorkDayId = 5 } }
			};
			receipt.OfflinePayments.Add(new PaymentData { PaymentType = paymentType, Summa = new Money(sum) });
			receipt.RefundReceiptItems.Add(new Receipt.OfflineReceiptItem { SelectedCount = new Quantity(1000), TotalCost = new Money(sum) });
			receipt.RefundReceiptItems.AddRange(lines);
			return receipt;
		}

		[Fact]
		public void RefundIsAllowedUpToTheDrawersCashOfTheWorkDay()
		{
			using (var desk = new Desk())
			{
				// Session 10 ties desk 2 of area 1 to work day 5, the day the receipt names; the Z
				// report belongs to day 4.
				desk.DataBase.Execute("insert into SESS (SessID, SAreaID, SystemID, WorkDayID) values (?, ?, ?, ?)", 10, 1, 2, 5);
				const string sale = "insert into SALES (SAreaID, SystemID, SessID, SalesPrice, SalesRefund, SalesTag, SalesType, SalesCanc) values (?, ?, ?, ?, ?, ?, ?, ?)";
				desk.DataBase.Execute(sale, 1, 2, 10, 100.00, 0, 1, (int)PaymentType.Cash, 0);
				desk.DataBase.Execute(sale, 1, 2, 10, 50.00, 0, 1, (int)PaymentType.Cash, 0);
				desk.DataBase.Execute(sale, 1, 2, 10, 30.00, 1, 1, (int)PaymentType.Cash, 0);
				const string cashIO = "insert into CASHIO (SAreaID, SystemID, SessID, CashIoSum, CashIoNP, DelFlag) values (?, ?, ?, ?, ?, ?)";
				desk.DataBase.Execute(cashIO, 1, 2, 10, 200.00, 1, 0);
				desk.DataBase.Execute(cashIO, 1, 2, 10, 50.00, 0, 0);
				desk.DataBase.Execute("insert into ZREP (SAreaID, SystemID, WorkDayID, ZRepTime, ZREPEXTSUMS) values (?, ?, ?, ?, ?)", 1, 2, 4, 1000, "100.00;5");

				// With these rows, 370.00 is the most that can be refunded in cash: 37000 passes
				// and 37001 is refused.
				Assert.Equal((true, (object)""), desk.Execute(IsPossibleRefund, Refund(37000, PaymentType.Cash)));
				Assert.Equal((true, (object)CultureStrings.CanNotRefundBecauseHaveNotMoney), desk.Execute(IsPossibleRefund, Refund(37001, PaymentType.Cash)));
			}
		}

		[Fact]
		public void RefundAnswersWithoutReadingTheDrawer()
		{
			using (var desk = new Desk())
			{
				Assert.Equal(CultureStrings.IncorrectRefundReceipt, desk.Execute(IsPossibleRefund, null).Result);
				var noFiscal = new Receipt.OfflineReceiptItem { SelectedCount = new Quantity(1000), IsNoFiscalArticle = true };
				// A selected non-fiscal line is refused in a cash refund, yet the same line is
				// allowed in a 400.00 bank-card refund on an empty database.
				Assert.Equal(CultureStrings.ReceiptIncludedItemsFewFirms, desk.Execute(IsPossibleRefund, Refund(100, PaymentType.Cash, noFiscal)).Result);
				Assert.Equal("", desk.Execute(IsPossibleRefund, Refund(40000, PaymentType.BankCard, noFiscal)).Result);
				// A non-fiscal line that is not selected is not refunded: only the drawer decides.
				noFiscal.SelectedCount = new Quantity(0);
				Assert.Equal(CultureStrings.CanNotRefundBecauseHaveNotMoney, desk.Execute(IsPossibleRefund, Refund(100, PaymentType.Cash, noFiscal)).Result);
			}
		}
	}
}
