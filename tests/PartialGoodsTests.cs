/*
 * Checks that CheckReceiptItemPartialGoods rewrites a weighted-goods barcode with its quantity
 * digits zeroed. It leaves the item unhandled for a 12-digit barcode, for an article whose default
 * pack is OnePack, and for a profile without the ask-quantity parameter.
 */
using Phoenix.OS.CashDesk.DeskArticlesService;
using Phoenix.OS.Globals;
using Phoenix.OS.ProcessingCashDesk.Entities.Profile;
using Xunit;
using static Phoenix.OS.BCA.BCA.Custom.CashDeskCustomAction;

namespace EvvoTra.Tests
{
	public class PartialGoodsTests
	{
		/// <summary>Mask 22AAAAAQQQQQC and article 150, whose default pack is of the given type.</summary>
		private static Desk WeightedGoodsDesk(int packDType)
		{
			var desk = new Desk();
			desk.Profile.Parameters.DbIntPropertiesSet[CashPvg.SellarexCashDeskAskPartialGoodsQuantity] = 1;
			// Prefix length 2 and mask 22AAAAAQQQQQC split a 13-digit code into prefix 22, five
			// article digits, five quantity digits and a last digit.
			desk.DataBase.Execute("insert into BARC (PrefixLen, BarcMask, DelFlag) values (?, ?, ?)", 2, "EAN13:22AAAAAQQQQQC", 0);
			desk.DataBase.Execute("insert into ART (ArtID, ArtCode, DelFlag) values (?, ?, ?)", 1, 150, 0);
			desk.DataBase.Execute("insert into PACK (ArtID, DDef, PackDType, DelFlag) values (?, ?, ?, ?)", 1, 1, packDType, 0);
			return desk;
		}

		private static (bool, string) Check(Desk desk, string barcode)
		{
			var result = desk.Execute(CheckReceiptItemPartialGoods, new AddReceiptItemInfo { ArtCode = barcode });
			return (result.Handled, (result.Result as AddReceiptItemInfo)?.ArtCode);
		}

		[Fact]
		public void WeightedArticleBarcodeGetsItsQuantityZeroed()
		{
			// 2200150012347 reads as article 00150, which is ART code 150, quantity 01234 and last
			// digit 7. The answer keeps every digit except the quantity, which becomes 00000.
			using (var desk = WeightedGoodsDesk(1))
				Assert.Equal((true, "2200150000007"), Check(desk, "2200150012347"));
		}

		[Fact]
		public void BarcodeIsLeftAloneOrOnlyItsQuantityZeroed()
		{
			using (var desk = WeightedGoodsDesk(1))
			{
				Assert.Equal((true, "2200150000007"), Check(desk, "2200150001507"));
				Assert.Equal((false, null), Check(desk, "220015001234"));
			}
			using (var desk = WeightedGoodsDesk((int)PackDType.OnePack))
				Assert.Equal((false, null), Check(desk, "2200150012347"));
			using (var desk = WeightedGoodsDesk(1))
			{
				desk.Profile.Parameters.DbIntPropertiesSet.Remove(CashPvg.SellarexCashDeskAskPartialGoodsQuantity);
				Assert.Equal((false, null), Check(desk, "2200150012347"));
			}
		}
	}
}
