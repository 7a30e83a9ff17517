/*
 * Gives the plug-in its user texts. Each property looks up its own resource name through one
 * ResourceManager, so every lookup follows the current UI culture. The payment button's image is a
 * new blank 48 by 48 bitmap built on every read.
 */
using System.Drawing;
using System.Resources;

namespace Phoenix.OS.CashDesk.CashDeskCustom
{
	/// <summary>
	/// The plug-in's texts, from CultureStrings.resx.
	/// </summary>
	internal static class CultureStrings
	{
		#region Members

		/// <summary>
		/// The base name is this class's full name, so the compiled resources must be embedded in
		/// this assembly under "Phoenix.OS.CashDesk.CashDeskCustom.CultureStrings".
		/// </summary>
		private static readonly ResourceManager resourceManager = new ResourceManager(typeof(CultureStrings).FullName, typeof(CultureStrings).Assembly);

		#endregion

		#region Properties

		internal static string IncorrectRefundReceipt
		{
			get { return resourceManager.GetString("IncorrectRefundReceipt"); }
		}

		internal static string ReceiptIncludedItemsFewFirms
		{
			get { return resourceManager.GetString("ReceiptIncludedItemsFewFirms"); }
		}

		internal static string CanNotRefundBecauseHaveNotMoney
		{
			get { return resourceManager.GetString("CanNotRefundBecauseHaveNotMoney"); }
		}

		internal static string CustomButtonForPaymentText
		{
			get { return resourceManager.GetString("CustomButtonForPaymentText"); }
		}

		internal static string IncorrectExtFirmsData
		{
			get { return resourceManager.GetString("IncorrectExtFirmsData"); }
		}

		internal static string CorruptPaymentType
		{
			get { return resourceManager.GetString("CorruptPaymentType"); }
		}

		internal static string PackIDGiveOutMoney
		{
			get { return resourceManager.GetString("PackIDGiveOutMoney"); }
		}

		internal static string PayoutCaption
		{
			get { return resourceManager.GetString("PayoutCaption"); }
		}

		internal static string ErrorCashBoxHaventMoney
		{
			get { return resourceManager.GetString("ErrorCashBoxHaventMoney"); }
		}

		/// <summary>
		/// The button's image: the art is missing, so a blank placeholder.
		/// </summary>
		internal static Bitmap CustomButtonForPaymentImageImage
		{
			// Each read returns a new bitmap, so the caller owns it and is the one to dispose it.
			get { return new Bitmap(48, 48); }
		}

		#endregion
	}
}
