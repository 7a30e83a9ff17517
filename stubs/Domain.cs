// Stand-in for the cash-desk host: its receipt domain, the receipt's print parts computed from its lines and payments.
using System.Collections.Generic;
using System.Linq;
using Phoenix.Globals.ReceiptDocuments;
using Phoenix.Globals.Units;
using Phoenix.OS.ProcessingCashDesk.Entities.Domain;

namespace Phoenix.Globals.Units
{
	/// <summary>Денежная сумма в копейках: new Money(25000) - это 250.00.</summary>
	public struct Money
	{
		private readonly long amount;

		public Money(long amount)
		{
			this.amount = amount;
		}

		public decimal DecimalAmount
		{
			get { return amount / 100m; }
		}

		public static Money operator +(Money a, Money b)
		{
			return new Money(a.amount + b.amount);
		}

		public static Money operator -(Money a, Money b)
		{
			return new Money(a.amount - b.amount);
		}

		public static bool operator <(Money a, Money b)
		{
			return a.amount < b.amount;
		}

		public static bool operator >(Money a, Money b)
		{
			return a.amount > b.amount;
		}

		public override string ToString()
		{
			return DecimalAmount.ToString("0.00");
		}
	}

	/// <summary>Количество.</summary>
	public struct Quantity
	{
		public Quantity(long amount64)
		{
			Amount64 = amount64;
		}

		public long Amount64 { get; private set; }

		public bool IsEmpty
		{
			get { return Amount64 == 0; }
		}
	}
}

namespace Phoenix.Globals.ReceiptDocuments
{
	/// <summary>Вид оплаты на фискальном регистраторе.</summary>
	public enum PrinterPaymentType
	{
		Cash,
		Card
	}

	/// <summary>Суммы оплат по видам оплат регистратора.</summary>
	public class PrinterPayment
	{
		private readonly Dictionary<PrinterPaymentType, Money> sums = new Dictionary<PrinterPaymentType, Money>();

		public void SetSum(Money sum, PrinterPaymentType type)
		{
			sums[type] = sum;
		}

		public Money GetSum(PrinterPaymentType type)
		{
			Money sum;
			return sums.TryGetValue(type, out sum) ? sum : new Money(0);
		}
	}

	/// <summary>Информация о печати чека.</summary>
	public class PrintReceiptInfo
	{
		public bool IsNeedPrint { get; set; }
	}

	/// <summary>Часть чека для печати на регистраторе предприятия.</summary>
	public class PrintReceiptInfoExt : PrintReceiptInfo
	{
		public int? FirmID { get; set; }
		public Phoenix.OS.CashDesk.CashDeskSys.Domain.Receipt.ReceiptItem[] ReceiptItems { get; set; }
		public Phoenix.OS.CashDesk.CashDeskSys.Domain.Receipt.OfflineReceiptItem[] RefundReceiptItems { get; set; }
		public Money ReceiptDiscountSum { get; set; }
		public string BottomReceiptComment { get; set; }
		public PrinterPayment PrinterPayment { get; set; }
		public Money ReceiptSum { get; set; }
		public int? NoFiscalPosition { get; set; }
	}
}

namespace Phoenix.OS.ProcessingCashDesk.Entities.Domain
{
	/// <summary>Строковые свойства упаковки.</summary>
	public static class StrProperty
	{
		public enum PropertyKey
		{
			/// <summary>Торговые залы через ';', где действует признак продажи без фискализации.</summary>
			MPStrSales
		}
	}
}

namespace Phoenix.OS.CashDesk.DeskArticlesService
{
	/// <summary>Введенный код или штрих-код товара.</summary>
	public class AddReceiptItemInfo
	{
		public string ArtCode { get; set; }
	}
}

namespace Phoenix.OS.CashDesk.CashDeskSys.Domain
{
	public enum ReceiptMode
	{
		Sale,
		Return,
		VozvratPas
	}

	public enum ReceiptType
	{
		Sale,
		Return
	}

	public enum PaymentAction
	{
		Sale
	}

	public enum PaymentType
	{
		Cash = 1,
		BankCard = 2,
		Bonus = 3,
		NoFiscal = 4
	}

	/// <summary>Оплата чека.</summary>
	public class PaymentData
	{
		public PaymentAction PaymentAction { get; set; }
		public PaymentType PaymentType { get; set; }
		public Money Summa { get; set; }
	}

	/// <summary>Упаковка товара со строковыми свойствами.</summary>
	public class Package
	{
		public Dictionary<StrProperty.PropertyKey, string> StringProperties { get; } = new Dictionary<StrProperty.PropertyKey, string>();

		public string GetStringProperty(StrProperty.PropertyKey key)
		{
			string value;
			return StringProperties.TryGetValue(key, out value) ? value : null;
		}
	}

	public class SessionInfo
	{
		public int SareaId { get; set; }
		public int SystemId { get; set; }
		public int WorkDayId { get; set; }
	}

	public class DomainCommon
	{
		public SessionInfo SessionInfo { get; set; }
	}

	/// <summary>Чек, как его печатает касса.</summary>
	public interface IReceiptPrint
	{
		int? FirmID { get; }
		ReceiptType Type { get; }
		List<Receipt.ReceiptItem> ReceiptItems { get; }
		List<Receipt.OfflineReceiptItem> RefundReceiptItems { get; }
		List<PaymentData> Payments { get; }
		Receipt.ReceiptItem[] ReceiptItemsForPrimary { get; }
		Receipt.OfflineReceiptItem[] RefundReceiptItemsForPrimary { get; }
		Receipt.OfflineReceiptItem[] RefundReceiptItemsForSecondary { get; }
		Money ReceiptSumForPrimary { get; }
		Money ReceiptDiscountSumForPrimary { get; }
		PrinterPayment PrinterPaymentForPrimary { get; }
		string BottomReceiptCommentForPrimary { get; }
		string BottomReceiptCommentForSecondary { get; }
		bool IsNoFiscalPaymentType(PaymentType paymentType);
		bool IsBonusPaymentType(PaymentType paymentType);
		PrinterPaymentType GetPrinterPaymentType(PaymentType paymentType);
	}

	/// <summary>Чек продажи или возврата.</summary>
	public class Receipt : IReceiptPrint
	{
		/// <summary>Позиция чека продажи.</summary>
		public class ReceiptItem
		{
			public Package CurrentPackage { get; } = new Package();
			/// <summary>Собственный признак товара без фискализации.</summary>
			public bool IsNoFiscalArticleProperty { get; set; }
			/// <summary>Ответ NeedNoFiscalSale, сохраненный кассой.</summary>
			public bool IsNoFiscalArticle { get; set; }
			public bool IsCancel { get; set; }
			public Money TotalCost { get; set; }
			public Money ReceiptDiscountSum { get; set; }
		}

		/// <summary>Позиция возвращаемого чека.</summary>
		public class OfflineReceiptItem
		{
			public Quantity SelectedCount { get; set; }
			public bool IsNoFiscalArticle { get; set; }
			public Money TotalCost { get; set; }
		}

		#region Properties

		public ReceiptMode ReceiptMode { get; set; }
		public int? FirmID { get; set; }
		public int CurrentSareaId { get; set; }
		public int CurrentCashDeskId { get; set; }
		public int CurrentSessId { get; set; }
		public DomainCommon DomainCommon { get; set; }
		public PaymentType CurrentPaymentType { get; set; }
		public bool IsSecondaryPrinterReceipt { get; set; }
		public string BottomReceiptCommentForPrimary { get; set; }
		public string BottomReceiptCommentForSecondary { get; set; }
		public List<ReceiptItem> ReceiptItems { get; } = new List<ReceiptItem>();
		public List<OfflineReceiptItem> RefundReceiptItems { get; } = new List<OfflineReceiptItem>();
		public List<PaymentData> Payments { get; } = new List<PaymentData>();
		/// <summary>Оплаты возвращаемого чека.</summary>
		public List<PaymentData> OfflinePayments { get; } = new List<PaymentData>();
		public Money? PayoutSum { get; private set; }
		public int PayoutPackID { get; private set; }
		public string PayoutMask { get; private set; }

		public ReceiptType Type
		{
			get { return ReceiptMode == ReceiptMode.Sale ? ReceiptType.Sale : ReceiptType.Return; }
		}

		public Money ReceiptSum
		{
			get { return Sum(ReceiptItems.Where(ri => !ri.IsCancel).Select(ri => ri.TotalCost).Concat(RefundReceiptItems.Where(ri => !ri.SelectedCount.IsEmpty).Select(ri => ri.TotalCost))); }
		}

		/// <summary>Позиции основного регистратора: не отмененные и не без фискализации.</summary>
		public ReceiptItem[] ReceiptItemsForPrimary
		{
			get { return ReceiptItems.Where(ri => !ri.IsCancel && !ri.IsNoFiscalArticle).ToArray(); }
		}

		public OfflineReceiptItem[] RefundReceiptItemsForPrimary
		{
			get { return RefundReceiptItems.Where(ri => !ri.SelectedCount.IsEmpty && !ri.IsNoFiscalArticle).ToArray(); }
		}

		public OfflineReceiptItem[] RefundReceiptItemsForSecondary
		{
			get { return RefundReceiptItems.Where(ri => !ri.SelectedCount.IsEmpty && ri.IsNoFiscalArticle).ToArray(); }
		}

		public Money ReceiptSumForPrimary
		{
			get { return Sum(ReceiptItemsForPrimary.Select(ri => ri.TotalCost).Concat(RefundReceiptItemsForPrimary.Select(ri => ri.TotalCost))); }
		}

		public Money ReceiptDiscountSumForPrimary
		{
			get { return Sum(ReceiptItemsForPrimary.Select(ri => ri.ReceiptDiscountSum)); }
		}

		/// <summary>Оплаты, кроме бонусных, по порядку разложенные на сумму основного регистратора.</summary>
		public PrinterPayment PrinterPaymentForPrimary
		{
			get
			{
				var printerPayment = new PrinterPayment();
				Money rest = ReceiptSumForPrimary;
				foreach (PaymentData payment in Payments)
				{
					if (IsBonusPaymentType(payment.PaymentType) || !(rest > new Money(0)))
						continue;
					Money part = payment.Summa < rest ? payment.Summa : rest;
					PrinterPaymentType type = GetPrinterPaymentType(payment.PaymentType);
					printerPayment.SetSum(printerPayment.GetSum(type) + part, type);
					rest = rest - part;
				}
				return printerPayment;
			}
		}

		#endregion

		#region Methods

		public bool IsBankTerminalPaymentType(PaymentType paymentType)
		{
			return paymentType == PaymentType.BankCard;
		}

		public bool IsNoFiscalPaymentType(PaymentType paymentType)
		{
			return paymentType == PaymentType.NoFiscal;
		}

		public bool IsBonusPaymentType(PaymentType paymentType)
		{
			return paymentType == PaymentType.Bonus;
		}

		public PrinterPaymentType GetPrinterPaymentType(PaymentType paymentType)
		{
			return IsBankTerminalPaymentType(paymentType) ? PrinterPaymentType.Card : PrinterPaymentType.Cash;
		}

		/// <summary>Выдача наличных по чеку.</summary>
		public void SetPayout(Money sum, int packID, string mask)
		{
			PayoutSum = sum;
			PayoutPackID = packID;
			PayoutMask = mask;
		}

		private static Money Sum(IEnumerable<Money> sums)
		{
			return sums.Aggregate(new Money(0), (total, sum) => total + sum);
		}

		#endregion
	}
}
