using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

using Phoenix.Globals;
using Phoenix.Globals.ReceiptDocuments;
using Phoenix.Globals.Units;
using Phoenix.Devices.Printers;
using Phoenix.OS.Globals;
using Phoenix.OS.Globals.ServiceInterfaces;
using static Phoenix.OS.Globals.SyncConst;
using Phoenix.OS.CommonUnits.ControllerManagement;
using Phoenix.OS.CommonUnits.SessionManagement;
using Phoenix.OS.CommonUnits.Services;
using Phoenix.OS.BCA.BCASys.ControllerManagement;
using Phoenix.OS.BCA.BCA.Custom;
using Phoenix.OS.BCA.BCACashDesk;
using Phoenix.OS.BCA.BCACashDesk.Services;
using Phoenix.OS.BCA.BCACashDesk.VirtualKeyboard;
using Phoenix.OS.CashDesk.CashDeskSys.Controllers;
using Phoenix.OS.CashDesk.CashDeskSys.Domain;
using Phoenix.OS.CashDesk.Controllers.ReceiptManagement;
using Phoenix.OS.CashDesk.DeskArticlesService;
using Phoenix.OS.CashDesk.Globals;
using Phoenix.OS.DataProviders;
using Phoenix.OS.ProcessingCashDesk.Entities.Domain;
using Phoenix.OS.ProcessingCashDesk.Entities.Profile;

namespace Phoenix.OS.CashDesk.CashDeskCustom
{
	/// <summary>Класс клиентских функций кассы.</summary>
	public class EvvoTra : CashDeskCommonController, ICashDeskCustom
	{
		/// <summary>Сессия рабочего места.</summary>
		private ISession session = null;
		/// <summary>Контейнер сервисов.</summary>
		private IServiceContainer serviceContainer = null;
		/// <summary>Доступ к базе данных.</summary>
		private IMPDataBase localDBAccess = null;
		/// <summary>Запрос на получение суммы внесения-изъятия по рабочей смене.</summary>
		private PrepQuery cashIOSumQuery = null;
		/// <summary>Запрос для чтения максимальной зет-таблицы по номеру рабочей смены.</summary>
		private PrepQuery zrepQuery = null;
		/// <summary>Имя поля со значением суммы.</summary>
		private string sumFieldName = "sumField";

		/// <summary>Конструктор.</summary>
		public EvvoTra(ISession session) : base(session)
		{
			// The database connection is taken once here and used by every query in this class.
			this.session = session;
			serviceContainer = session.ServiceContainer;
			localDBAccess = serviceContainer.GetService<IDataBaseService>().GetOpenedConnect();
		}
		
		#region ICashDeskCustom Members
		
		/// <summary> Имя процедуры на клиенте. </summary>
		public string Name
		{
			get { return "EvvoTra"; }
		}
		
		/// <summary> Инициализация модуля. </summary>
		public void Init()
		{
		}
		
		/// <summary>
		/// Выполнение заданного действия с переданным параметром.
		/// </summary>
		/// <param name="action">Действие.</param>
		/// <param name="param">Параметр.</param>
		/// <param name="result">Результат выполнения.</param>
		/// <returns>Признак обработки действия.</returns>
		/// <exception cref="Phoenix.OS.CommonUnits.ControllerManagement.MPControllerException">Ошибка выполнения.</exception>
		public bool Execute(CashDeskCustomAction action, object param, out object result)
		{
			return Execute(action, param, null, out result);
		}

		/// <summary>
		/// Выполнение заданного действия.
		/// </summary>
		/// <param name="action">Действие.</param>
		/// <param name="result">Результат выполнения.</param>
		/// <returns>Признак обработки действия.</returns>
		/// <exception cref="Phoenix.OS.CommonUnits.ControllerManagement.MPControllerException">Ошибка выполнения.</exception>
		public bool Execute(CashDeskCustomAction action, out object result)
		{
			return Execute(action, null, null, out result);
		}
		
		/// <summary>
		/// Выполнение заданного действия с переданным параметром.
		/// </summary>
		/// <param name="action">Действие.</param>
		/// <param name="param1">Параметр 1.</param>
		/// <param name="param2">Параметр 2.</param>
		/// <param name="result">Результат выполнения.</param>
		/// <returns>Признак обработки действия.</returns>
		/// <exception cref="Phoenix.OS.CommonUnits.ControllerManagement.MPControllerException">Ошибка выполнения.</exception>
		public bool Execute(CashDeskCustomAction action, object param1, object param2, out object result)
		{
			switch (action)
			{
				// Проверка, что текущий чек является чеком без фискализации.
				case CashDeskCustomAction.NeedNoFiscalSale:
					result = IsNoFiscalArticle((Receipt)param1, (Receipt.ReceiptItem)param2);
					return true;
				// Получить код предприятия для печати чека в фискальном устройстве позиции текущего чека.
				case CashDeskCustomAction.GetFirmIDForReceiptItemSales:
					result = GetFirmIDForReceiptItemSales((Receipt)param1, (Receipt.ReceiptItem)param2);
					return true;
				// Производит проверку корректности отмены чека, заданного параметром.
				case CashDeskCustomAction.IsPossibleRefund:
					result = CheckRefundPermissions((Receipt)param1);
					return true;
				// Изменяем объект информации введенного с весов или клавиатуры кода или штрих-кода товара.
				case CashDeskCustomAction.CheckReceiptItemPartialGoods:
					result = ModifyReceiptItemInfoIfNeed((AddReceiptItemInfo)param1);
					// A null result means the barcode was left unchanged and the action counts as
					// not handled.
					return result != null;
				// Команда на проверку доступности произвольной транзакции из меню.
				case CashDeskCustomAction.IsMenuCustomButtonPaymentActionPossible:
					result = Profile.Parameters[CashPvg.EvvoTraIntParam];
					return true;
				// Команда на получение текста кнопки для совершения произвольной транзакции.
				case CashDeskCustomAction.GetMenuCustomButtonForPaymentText:
					result = CultureStrings.CustomButtonForPaymentText;
					return true;
				// Команда на получение картинки кнопки для совершения произвольной транзакции.
				case CashDeskCustomAction.GetMenuCustomButtonForPaymentImage:
					using (MemoryStream mS = new MemoryStream())
					{
						CultureStrings.CustomButtonForPaymentImageImage.Save(mS, ImageFormat.Png);
						mS.Seek(0, SeekOrigin.Begin);
						result = mS.ToArray();
					}
					return true;
				// Команда на выполнение на клиенте действия при нажатии кнопки произвольной транзакции.
				case CashDeskCustomAction.RunMenuCustomButtonForPaymentAction:
					CustomButtonForPaymentAction((ISession)((object[])param1)[0], (Receipt)((object[])param1)[1]);
					result = null;//действие не должно быть отложенным
					return true;
				// Запроса разрезки чека по фискальным регистраторам для работы с товарами, не облагаемыми налогом, на другом РРО.
				case CashDeskCustomAction.CheckSplittingOfficeForNoFiscalGoods:
					if (AlternativWorkFiscalRegistrationGoods)
					{
						IReceiptPrint printReceipt = param1 as Receipt;
						if (printReceipt != null)
						{
							// A split is only attempted when both firm ids resolve and the receipt
							// has no firm yet or belongs to the main firm; any other case logs an
							// error.
							if (Profile != null && GetMainFirmId(Profile.SareaId) != null && GetSecondaryFirmId(Profile.SareaId) != null && (!printReceipt.FirmID.HasValue || printReceipt.FirmID.Value == GetMainFirmId(Profile.SareaId).Value))
							{
								result = MakeReceiptFiscalParts(printReceipt, Profile.SareaId);
								// A null result from the split falls through to "not handled".
								if (result != null)
									return true;
							}
							else
								Phoenix.Globals.Log.Write(CultureStrings.IncorrectExtFirmsData, Phoenix.Globals.Log.MessageType.Error);
						}
					}
					break;
				// Запрос необходимости и получения информации о печати дополнительной части чека, заменяющей печать фискальной части чека на основном РРО.
				case CashDeskCustomAction.GetPrintSecondaryReceiptInfo:
					if (AlternativWorkFiscalRegistrationGoods)
					{
						IReceiptPrint printReceipt = (IReceiptPrint)param1;
						if (printReceipt != null)
						{
							result = GetPrintReceiptInfoForSecondary(printReceipt);
							if (result != null)
								return true;
						}
					}
					break;
				// Метод для получения сборок с реализациями обработчиков событий разработчика.
				case CashDeskCustomAction.GetCustomDeveloperSettingsAssembly:
					// Developer event handlers are looked up only in this assembly.
					result = new Assembly[] { Assembly.GetExecutingAssembly() };
					return true;
				// Команда на выполнение необходимых действий после начала печати каждого чека.
				case CashDeskCustomAction.ReceiptPrintStarted:
					// The float window is created only when the custom int parameter is present
					// and equals 1.
					if (Profile.Parameters.DbIntPropertiesSet.ContainsKey(CashPvg.CashDeskCustomIntParam) && Profile.Parameters.DbIntPropertiesSet[CashPvg.CashDeskCustomIntParam] == 1)
					{
						result = new ReceiptFloatWindowController((ISession)param1, (IReceiptController)param2);
						return true;
					}
					break;
			}
			// Actions not handled above return false with a null result.
			result = null;
			return false;
		}

		/// <summary>Получить код предприятия для печати чека в фискальном устройстве позиции текущего чека.</summary>
		private Nullable<int> GetFirmIDForReceiptItemSales(Receipt receipt, Receipt.ReceiptItem rItem)
		{
			// 1 marks the non-fiscal firm route and 0 the normal one.
			return IsNoFiscalArticle(receipt, rItem) ? 1 : 0;
		}

		/// <summary>Проверка, что товар является товаром без фискализации.</summary>
		private bool IsNoFiscalArticle(Receipt currentReceipt, Receipt.ReceiptItem currentReceiptItem)
		{
			// If any sale payment is a real bank-terminal payment (not no-fiscal and not bonus),
			// the item is always treated as fiscal.
			foreach (PaymentData paymentData in currentReceipt.Payments)
				if (paymentData.PaymentAction == PaymentAction.Sale && currentReceipt.IsBankTerminalPaymentType(paymentData.PaymentType) && !currentReceipt.IsNoFiscalPaymentType(paymentData.PaymentType) && !currentReceipt.IsBonusPaymentType(paymentData.PaymentType))
					return false;
			// MPStrSales holds sales-area ids separated by ';'. When it is empty, the item's own
			// flag applies everywhere; otherwise the flag applies only in the listed areas, and in
			// any other area the item is fiscal.
			string str = currentReceiptItem.CurrentPackage.GetStringProperty(StrProperty.PropertyKey.MPStrSales);
			if (string.IsNullOrWhiteSpace(str))
				return currentReceiptItem.IsNoFiscalArticleProperty;
			foreach (string sId in str.Split(";".ToCharArray()))
			{
				int id;
				// Ids that do not parse are skipped.
				if (int.TryParse(sId, out id) && id == currentReceipt.CurrentSareaId)
				{
					return currentReceiptItem.IsNoFiscalArticleProperty;
				}
			}
			return false;
		}
		
		/// <summary>Производит проверку корректности отмены чека, заданного параметром.</summary>
		/// <param name="receipt">Чек для отката.</param>
		/// <returns>Сообщение об ошибке.</returns>
		private string CheckRefundPermissions(Receipt receipt)
		{
			if (receipt == null || receipt.DomainCommon == null)
				return CultureStrings.IncorrectRefundReceipt;
			// The cash check applies only to a receipt with exactly one offline payment that is
			// not a bank-terminal type. Any other receipt passes with an empty message.
			if (receipt.OfflinePayments.Count != 1 || receipt.IsBankTerminalPaymentType(receipt.OfflinePayments[0].PaymentType))
				return string.Empty;
			bool haveNoFiscalItems = false, haveFiscalItems = false;
			foreach (Receipt.OfflineReceiptItem info in receipt.RefundReceiptItems)
			{
				// Lines with a zero selected count are not being refunded, so they do not count
				// toward the fiscal/non-fiscal mix.
				if (info.SelectedCount.Amount64 == 0)
					continue;
				if (!haveNoFiscalItems && info.IsNoFiscalArticle)
					haveNoFiscalItems = true;
				if (!haveFiscalItems && !info.IsNoFiscalArticle)
					haveFiscalItems = true;
				// A refund that mixes non-fiscal and fiscal lines is rejected as soon as both
				// kinds have been seen.
				if (haveFiscalItems && haveNoFiscalItems)
					return CultureStrings.ReceiptIncludedItemsFewFirms;
			}
			var sareaId = receipt.DomainCommon.SessionInfo.SareaId;
			var systemId = receipt.DomainCommon.SessionInfo.SystemId;
			var workdayId = receipt.DomainCommon.SessionInfo.WorkDayId;
			var salesType = (int)receipt.OfflinePayments[0].PaymentType;

			//Вычислим сумму реализаций за наличные (саму выручку)
			var tb = localDBAccess.GetDir(GetCashSaleSumQuery(sareaId, systemId, workdayId, salesType));
			decimal saleSum = GetSumValue(tb);

			//Вычислим сумму ВнесенияИзъятия
			tb = localDBAccess.GetDir(GetCashIOSumQuery(sareaId, systemId, workdayId));
			decimal cio = GetSumValue(tb);

			//Вычислим значение ЗовустыРазм или АвансГрнЗал
			var zrepFieldName = "ZREPEXTSUMS";
			var zrepBalance = 0m;
			tb = localDBAccess.GetDir(GetZrepQuery(sareaId, systemId, workdayId));
			// A missing table, no rows or no ZREPEXTSUMS column leaves the balance at 0.
			if (tb != null && tb.Rows.Count != 0 && tb.Columns.Contains(zrepFieldName))
			{
				var zrepFieldValue = tb.Rows[0][zrepFieldName];
				if (zrepFieldValue != null)
				{
					var sZrepFieldValue = zrepFieldValue.ToString();
					if (!string.IsNullOrEmpty(sZrepFieldValue))
					{
						//удалим разделители НРА из значения суммы
						sZrepFieldValue = sZrepFieldValue.Replace(";", ",");

						var tmpValues = sZrepFieldValue.Split(',');
						if (tmpValues != null && tmpValues.Length > 0)
						{
							var dZrepFieldValue = 0m;
							if (decimal.TryParse(tmpValues[0], out dZrepFieldValue))
								zrepBalance = dZrepFieldValue;
						}
					}
				}
			}

			// The refund is refused only when it exceeds what the drawer should hold: the Z-report
			// balance plus cash sales plus deposits and withdrawals for the work day.
			if (receipt.ReceiptSum.DecimalAmount > (zrepBalance + saleSum + cio))
			{
				return CultureStrings.CanNotRefundBecauseHaveNotMoney;
			}
			return string.Empty;
		}

		/// <summary>
		/// Получить запрос для получения суммы реализаций за наличные (саму выручку).
		/// </summary>
		private PrepQuery GetCashSaleSumQuery(int sareaId, int systemId, int workdayId, int salesType)
		{
			// Rows with SalesRefund=1 are summed as negative, so refunds reduce the cash takings.
			string sumStr = string.Format("(case when {0}=1 then (-1)*{1} else {1} end)", Sales.SalesRefund, Sales.SalesPrice);
			// Only rows with SalesTag=1 and SalesCanc=0 are counted, and only those of the given
			// payment type whose session belongs to the work day.
			var salesSelectSql = string.Format("select sum({2}) as {14} from {1} where ({3}={0}{3}) and ({4}={0}{4}) and ({5} in (select {6} from {7} where ({8}={0}{3}) and ({9}={0}{4}) and {10}={0}{10})) and ({11}=1) and ({12}={0}{12}) and ({13}=0)",
					QueryParam.ParamsPref, Sales.TableName, sumStr, Sales.SAreaID, Sales.SystemID, Sales.SessID, Sess.SessID, Sess.TableName, Sess.SAreaID, Sess.SystemID, Sess.WorkDayID, Sales.SalesTag, Sales.SalesType, Sales.SalesCanc, sumFieldName);
			var param = new QueryParamCollection();
			param.Add(new QueryParam(Sales.TableName, Sales.SAreaID, Sales.SAreaID, sareaId));
			param.Add(new QueryParam(Sales.TableName, Sales.SystemID, Sales.SystemID, systemId));
			param.Add(new QueryParam(Sales.TableName, Sales.SalesType, Sales.SalesType, salesType));
			param.Add(new QueryParam(Sess.TableName, Sess.WorkDayID, WorkDay.WorkDayID, workdayId));
			return new PrepQuery(salesSelectSql, param);
		}

		/// <summary>
		/// Получить запрос для получения суммы ВнесенияИзъятия.
		/// </summary>
		private PrepQuery GetCashIOSumQuery(int sareaId, int systemId, int workdayId)
		{
			// The sign is negative when CashIoNP and the delete flag are both 0 or both 1, and
			// positive when they differ.
			string sumStr = string.Format("case when ({0}=0 and {1}=0) or ({0}=1 and {1}=1) then (-1)*{2} else {2} end", CashIO.CashIoNP, SyncConst.DelFlagField, CashIO.CashIoSum);
			var cashIOSql = string.Format("select sum({2}) as {11} from {1} where ({3}={0}{3}) and ({4}={0}{4}) and ({5} in (select {6} from {7} where ({8}={0}{3}) and ({9}={0}{4}) and ({10}={0}{10})))",
					QueryParam.ParamsPref, SyncConst.CashIO.TableName, sumStr, SyncConst.CashIO.SAreaID, SyncConst.CashIO.SystemID, SyncConst.CashIO.SessID, SyncConst.Sess.SessID, SyncConst.Sess.TableName,
					SyncConst.Sess.SAreaID, SyncConst.Sess.SystemID, SyncConst.Sess.WorkDayID, sumFieldName);
			var param = new QueryParamCollection();
			param.Add(new QueryParam(SyncConst.CashIO.TableName, SyncConst.CashIO.SAreaID, SyncConst.CashIO.SAreaID, sareaId));
			param.Add(new QueryParam(SyncConst.CashIO.TableName, SyncConst.CashIO.SystemID, SyncConst.CashIO.SystemID, systemId));
			param.Add(new QueryParam(SyncConst.Sess.TableName, SyncConst.Sess.WorkDayID, SyncConst.Sess.WorkDayID, workdayId));
			return new PrepQuery(cashIOSql, param);
		}
		
		/// <summary>
		/// Получить запрос для получения ЗовустыРазм или АвансГрнЗал для предыдущей по workdayId ЗЕТ-таблицы.
		/// </summary>
		private PrepQuery GetZrepQuery(int sareaId, int systemId, int workdayId)
		{
			// The lower bound is clamped at 0. The query then takes Z rows with a work-day id
			// above this bound, newest ZRepTime first, and only the first row is read.
			int prevWorkdayId = workdayId - 10;
			if (prevWorkdayId < 0)
				prevWorkdayId = 0;
			
			// The prepared query is built once and reused. On later calls only its three parameter
			// values are rewritten.
			if (zrepQuery == null)
			{
				var zrepSelectSql = string.Format("select * from {1} where {2}={0}{2} and {3}={0}{3} and {4}>{0}{4} order by {5} desc", 
				                                 QueryParam.ParamsPref, ZRep.TableName, ZRep.SAreaID, ZRep.SystemID, ZRep.WorkDayID, ZRep.ZRepTime);

				var param = new QueryParamCollection();
				param.Add(new QueryParam(ZRep.TableName, ZRep.SAreaID, ZRep.SAreaID, sareaId));
				param.Add(new QueryParam(ZRep.TableName, ZRep.SystemID, ZRep.SystemID, systemId));
				param.Add(new QueryParam(ZRep.TableName, ZRep.WorkDayID, ZRep.WorkDayID, prevWorkdayId));
				
				zrepQuery = new PrepQuery(zrepSelectSql, param);
			}
			else
			{
				zrepQuery.Parameters[ZRep.SAreaID].ParamValue = sareaId;
				zrepQuery.Parameters[ZRep.SystemID].ParamValue = systemId;
				zrepQuery.Parameters[ZRep.WorkDayID].ParamValue = prevWorkdayId;
			}
			return zrepQuery;
		}
		
		private decimal GetSumValue(DataTable tb)
		{
			// An empty result or a NULL sum, as SQL SUM gives over no rows, counts as 0.
			if (tb == null || tb.Rows.Count == 0 || tb.Rows[0][sumFieldName] is DBNull)
				return 0;
			return Convert.ToDecimal(tb.Rows[0][sumFieldName]);
		}
		
		#endregion
		
		#region Редактирование заголовка с учетом вагового признака
		
		/// <summary>Настроечный параметр - необходимо ли запрашивать у оператора количество вагового товара.</summary>
		private Nullable<bool> askQuantityFromPartialGoods = null;
		/// <summary>Настроечный параметр - необходимо ли запрашивать у оператора количество вагового товара.</summary>
		private bool AskQuantityFromPartialGoods
		{
			get { 
				// The profile value is read once and cached for the life of this instance; only
				// the value 1 enables the prompt.
				if (!askQuantityFromPartialGoods.HasValue) {
					var intVal = Profile.Parameters.GetIntParameter(CashPvg.SellarexCashDeskAskPartialGoodsQuantity);
					askQuantityFromPartialGoods = intVal.HasValue && intVal.Value == 1;
				}
				return askQuantityFromPartialGoods.Value; }
		}

		/// <summary>Кэширование масок для штрих-кодов.</summary>
		private List<Tuple<int, string>> barcMasks = null;
		/// <summary>Кэширование масок для штрих-кодов.</summary>
		public List<Tuple<int, string>> BarcMasks
		{
			get {
				if (barcMasks == null)
				{
					// Masks are loaded once and cached. Rows are skipped if they are deleted, have
					// a prefix length of 0 or less, have an empty mask, have no ':' separator, or
					// have a type part that is neither empty (after removing "EAN13") nor contains
					// 'A'. Each entry stores the prefix length and the text after ':'.
					barcMasks = new List<Tuple<int, string>>();
					
					DataTable barcDb = localDBAccess.GetDir(SyncConst.Barc.TableName);
					foreach (DataRow row in barcDb.Rows) {
						int delFlag = Convert.ToInt32(row[SyncConst.DelFlagField]);
						if (delFlag > 0)
							continue;
						
						int prefixLen = Convert.ToInt32(row[SyncConst.Barc.PrefixLen]);
						string barcMask = Convert.ToString(row[SyncConst.Barc.BarcMask]);
						
						if (prefixLen <= 0 || string.IsNullOrEmpty(barcMask))
							continue;
						
						int separatorIndex = barcMask.IndexOf(':');
						if (separatorIndex < 0)
							continue;
						
						string str = barcMask.Substring(0, separatorIndex)
							.Replace("EAN13", "").Trim();
							
						if (!string.IsNullOrEmpty(str) && !str.Contains('A'))
							continue;
						
						//будет возвращать маску после ":"
						barcMasks.Add(new Tuple<int, string>(prefixLen, barcMask.Substring(separatorIndex + 1)));
					}
				}
				
				return barcMasks;
			}
		}

		/// <summary>
		/// Запрос, определяющий, вагового ли товара.
		/// </summary>
		private PrepQuery artIsPartialQuery = null;
		/// <summary>
		/// Запрос, определяющий, вагового ли товара.
		/// </summary>
		private PrepQuery ArtIsPartialQuery
		{
			get {
				if (artIsPartialQuery == null)
				{
					//select {PACK}.* from {ART} inner join {PACK} on {ART}.{ArtID}={PACK}.{ArtID} where {PACK}.{DelFlag}=0 and {ART}.{DelFlag}=0 and {PACK}.{DDef}=1 and {ART}.{ArtCode}=%{ArtCode}
					var query = string.Format("select {1}.* from {0} inner join {1} on {0}.{2}={1}.{3} where {1}.{6}=0 and {0}.{6}=0 and {1}.{4}=1 and {0}.{5}={7}{5}",
					                                  SyncConst.ART.TableName, SyncConst.Pack.TableName, SyncConst.ART.ArtID, SyncConst.Pack.ArtID, SyncConst.Pack.IsDefault, SyncConst.ART.ArtCode, SyncConst.DelFlagField, QueryParam.ParamsPref);
					var param = new QueryParamCollection();
					param.Add(new QueryParam(SyncConst.ART.TableName, SyncConst.ART.ArtCode, SyncConst.ART.ArtCode));
					artIsPartialQuery = new PrepQuery(query, param);
				}
				return artIsPartialQuery;
			}
		}
		
		/// <summary>Проверка на ваговость товара.</summary>
		private bool IsItPartial(int artCode)
		{
			ArtIsPartialQuery.Parameters[SyncConst.ART.ArtCode].ParamValue = artCode;
			// Only the default, non-deleted pack of a non-deleted article is checked, and only its
			// first row is used.
			DataTable artDb = localDBAccess.GetDir(ArtIsPartialQuery, false);
			if (artDb.Rows.Count > 0) {
				int dType = Convert.ToInt32(artDb.Rows[0][SyncConst.Pack.PackDType]);
				//именно если вес, но не упаковка
				if (dType != (int)PackDType.OnePack)
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// Необходимость кэшировать заголовок штриха, чтобы вместо этого заголовка с ненулями, 
		/// в масках-квантификаторах будет присваиваться ненулевой штрихкод для проведения транзакции.
		/// </summary>
		/// <param name="baseInfo">Полная информация по прочитанному элементу.</param>
		private AddReceiptItemInfo ModifyReceiptItemInfoIfNeed(AddReceiptItemInfo baseInfo)
		{
			if (!AskQuantityFromPartialGoods) return null;
			
			if (BarcMasks.Count == 0 || string.IsNullOrEmpty(baseInfo.ArtCode))
				return null;
			
			int artCode = -1;
			
			//получаем артикул и длину префикса и полную маску
			int prefixLen = 0;
			int quantifierLen = 0;
			string fullBarcMask = string.Empty;
			int fullPrefixLen = 0;
			
			foreach (Tuple<int, string> tuple in BarcMasks) {
				
				//длины строк масок не совпали
				if (baseInfo.ArtCode.Length != tuple.Item2.Length)
					continue;
				
				prefixLen = tuple.Item1;
				var barcPrefix = tuple.Item2.Substring(0, prefixLen);
				var artPrefix = baseInfo.ArtCode.Substring(0, prefixLen);
				
				//префикс штрихкода в БД не совпал с префиксом штрихкда или напольного считывателя
				if (artPrefix != barcPrefix)
					continue;
				
				prefixLen = 0;
				quantifierLen = 0;
				
				//получаем длину префикса, которая может не совпадать с длиной префикса из маски
				if (!Const.GetContinues(tuple.Item2, 'A', tuple.Item1, ref prefixLen, ref quantifierLen))
					continue;
				
				var barcCode = baseInfo.ArtCode.Substring(prefixLen, quantifierLen);
				// If the article part does not parse as an integer, the next mask is tried; the
				// first parsable match wins.
				if (int.TryParse(barcCode, out artCode))
				{
					fullPrefixLen = tuple.Item1;
					fullBarcMask = tuple.Item2;
					break;
				}
			}
			
			//получаем маску
			if (string.IsNullOrEmpty(fullBarcMask))
				return null;
			
			//получили справочный код товара, который соответствует шаблону BARC
			
			//получили структуру PACK, которая соответствует ваговому товару
			if (!IsItPartial(artCode))
				return null;
			
			//заменим все цифры внутри квантификатора на нули, учитывая длину префикса из маски
			prefixLen = 0;
			quantifierLen = 0;
			// The Q run is looked up in the mask that matched; without one, the code is left
			// unchanged.
			if (!Const.GetContinues(fullBarcMask, 'Q', fullPrefixLen, ref prefixLen, ref quantifierLen))
				return null;
			
			//и почистим цифры
			baseInfo.ArtCode = baseInfo.ArtCode.Remove(prefixLen, quantifierLen).Insert(prefixLen, new string('0', quantifierLen));
			
			return baseInfo;
		}
		#endregion

        #region Menu custom button

        /// <summary>Команда на выполнение транзакции.</summary>
        private void CustomButtonForPaymentAction(ISession session, Receipt receipt)
		{
            // The button does nothing while the profile flag is off.
            if (!Profile.Parameters[CashPvg.EvvoTraIntParam]) return;
            // Payout requires a bank-terminal payment type that is not bonus; any other type
            // raises an error.
            if (!receipt.IsBankTerminalPaymentType(receipt.CurrentPaymentType) || receipt.IsBonusPaymentType(receipt.CurrentPaymentType))
                throw new MPControllerException(CultureStrings.CorruptPaymentType);

            var packID = Profile.Parameters.GetIntParameter(CashPvg.EvvoTraPackID);
            if (!packID.HasValue)
                throw new MPControllerException(CultureStrings.PackIDGiveOutMoney);

            var maxSumProperty = Profile.Parameters.GetIntParameter(CashPvg.EvvoTraIntSumVal);
            if (maxSumProperty.HasValue && maxSumProperty.Value > 0)
            {
                // The profile limit is in minor units, while the keyboard takes whole units, so
                // this rounds up. For example, 12345 gives 123, and since 123*100 < 12345 the
                // result becomes 124.
                int tmpInt = maxSumProperty.Value/100;
                if (tmpInt*100 < maxSumProperty.Value) tmpInt++;
                base.ServiceContainer.GetService<IKeyboardService>().ShowIntKeyboard(0, tmpInt,
                        (res, val) => Payout(res, receipt, val, packID.Value), 
				CultureStrings.PayoutCaption);
            }
            else base.ServiceContainer.GetService<IKeyboardService>().ShowIntKeyboard(0,
                (res, val) => Payout(res, receipt, val, packID.Value), CultureStrings.PayoutCaption);
        }

        private void Payout(ControllerResult res, Receipt receipt, int sum, int packID)
        {
            if (res != ControllerResult.OK) return;
            // The keyboard value is in whole units and Money is built from minor units. For
            // example, 250 becomes new Money(25000).
            var summ = new Money(sum * 100);
            // The drawer balance is checked only when the printer reports CashBoxControl. The
            // printer is the additional fiscal one for receipts on the secondary printer, and the
            // main fiscal one otherwise.
            if ((DeviceManager.PrintManager.GetPrinterFeatures(receipt.IsSecondaryPrinterReceipt ? PrinterType.AdditionalFiscal : PrinterType.Fiscal, receipt.FirmID)).CashBoxControl &&
                DeviceManager.PrintManager.GetCashSum(receipt.FirmID, receipt.IsSecondaryPrinterReceipt ? PrinterType.AdditionalFiscal : PrinterType.Fiscal) < summ)
            {
                throw new MPControllerException(CultureStrings.ErrorCashBoxHaventMoney);
            }
            var mask = Profile.Parameters.GetBinaryData(CashBPvg.SellarexCashDeskJustHoldSum);
            var stng = "<mask>\r\n<str Align=\"Center\" FontSize=\"30\" Color=\"Red\" ShowTag=\"PayoutSum\">Заказано к выдаче: {PayoutSum} грн.</str>\r\n<str Align=\"Center\" FontSize=\"30\" Color=\"Green\" ShowTag=\"PaymentedPayoutSum\">Требуется выдать: {PaymentedPayoutSum} грн.</str>\r\n</mask>";
            // A template stored in the profile replaces the built-in one and is read as UTF-8.
            if (mask != null) stng = Encoding.UTF8.GetString(mask);
            // Line breaks are removed before the template is passed to SetPayout.
            stng = stng.Replace("\r", "").Replace("\n", "");
            receipt.SetPayout(summ, packID, stng);
        }
        #endregion
		
		private IAppEnvironment AppEnvironment
		{
			get { return session.ServiceContainer.GetService<IAppEnvironment>(); }
		}
		
		private PCashProfile Profile
		{
			get { 
				// Profile is null when the application environment holds no cash profile.
				if (AppEnvironment.Contains(BCACashDeskConst.AppEnvironment.CashProfile))
					return AppEnvironment.GetValue<PCashProfile>(BCACashDeskConst.AppEnvironment.CashProfile);
				return null;
			}
		}
		
		#region Alternate Fiscalisation
		/// <summary>Параметр настроек кассы разрешения и использования фискализации через РРО для товаров без фискализации.</summary>
		private bool AlternativWorkFiscalRegistrationGoods
		{
			get {
				return Profile.Parameters[CashPvg.EvvoTraIntParamNo2];
			}
		}

		/// <summary>
		/// Фискализация товаров без расчета налогов на другом РРО
		/// </summary>
		private PrintReceiptInfoExt[] MakeReceiptFiscalParts(IReceiptPrint receipt, int sareaId)
		{
			var noTaxedReceiptItems = new List<Receipt.ReceiptItem>();
			var noTaxedRefundReceiptItems = new List<Receipt.OfflineReceiptItem>();
			Money noTaxedDiscountsSum = new Money(0);
			Money noTaxedForPrint_Sum = new Money(0);
			//Получим позиции чека товаров без налогов и их сумму для печати на другом РРО.
			if (receipt.Type == ReceiptType.Sale)
			{
				foreach (var ri in receipt.ReceiptItems)
				{
					// Cancelled lines and taxed lines stay on the main printer.
					if (ri.IsCancel || !ri.IsNoFiscalArticle)
						continue;
					noTaxedDiscountsSum += ri.ReceiptDiscountSum;
					noTaxedForPrint_Sum += ri.TotalCost;
					noTaxedReceiptItems.Add(ri);
				}
			}
			else
			{
				foreach (var ri in receipt.RefundReceiptItems)
				{
					// Refund lines with an empty selected count are not refunded.
					if (ri.SelectedCount.IsEmpty || !ri.IsNoFiscalArticle)
						continue;
					noTaxedForPrint_Sum += ri.TotalCost;
					noTaxedRefundReceiptItems.Add(ri);
				}
			}
			var rPrintInfoForSecondary = new PrintReceiptInfoExt();
			//инициализируем идентификатор предприятия
			rPrintInfoForSecondary.FirmID = GetSecondaryFirmId(sareaId);
			//по умолчанию не печатаем
			rPrintInfoForSecondary.IsNeedPrint = false;
			//печатаем изделия без налогов на другом РРО
			if (noTaxedReceiptItems.Count > 0 || (receipt.RefundReceiptItemsForSecondary != null && receipt.RefundReceiptItemsForSecondary.Length > 0))
			{
				var noTaxedPrinterPayment = new PrinterPayment();
				var sum = new Money(0);
				// Any no-fiscal payment cancels the whole split (null result), and bonus payments
				// are left out. Each remaining payment goes to the secondary printer minus the
				// part already assigned to the primary, and only a positive remainder is kept.
				foreach (var printerPayment in receipt.Payments)
				{
					if (receipt.IsNoFiscalPaymentType(printerPayment.PaymentType))
						return null;
					if (receipt.IsBonusPaymentType(printerPayment.PaymentType))
						continue;
					var paymentType = receipt.GetPrinterPaymentType(printerPayment.PaymentType);
					sum = printerPayment.Summa - receipt.PrinterPaymentForPrimary.GetSum(paymentType);
					if (sum.DecimalAmount > 0)
						noTaxedPrinterPayment.SetSum(sum, paymentType);
				}
				rPrintInfoForSecondary.IsNeedPrint = true;
				rPrintInfoForSecondary.ReceiptItems = noTaxedReceiptItems.ToArray();
				rPrintInfoForSecondary.RefundReceiptItems = noTaxedRefundReceiptItems.ToArray();
				rPrintInfoForSecondary.ReceiptDiscountSum = noTaxedDiscountsSum;
				rPrintInfoForSecondary.BottomReceiptComment = receipt.BottomReceiptCommentForSecondary;
				rPrintInfoForSecondary.PrinterPayment = noTaxedPrinterPayment;
				rPrintInfoForSecondary.ReceiptSum = noTaxedForPrint_Sum;
				rPrintInfoForSecondary.NoFiscalPosition = null;
			}
			else
				return null;
			
			// The order is fixed: the secondary part comes first and the primary second. The
			// primary part is always added, even when it has nothing to print.
			var allParts = new List<PrintReceiptInfoExt>();
			allParts.Add(rPrintInfoForSecondary);

			var rPrintInfoForPrimary = new PrintReceiptInfoExt();
			//инициализируем идентификатор предприятия
			rPrintInfoForPrimary.FirmID = receipt.FirmID;
			//по умолчанию не печатаем
			rPrintInfoForPrimary.IsNeedPrint = false;
			//печатаем изделия с налогами на основном РРО
			if ((receipt.ReceiptItemsForPrimary != null && receipt.ReceiptItemsForPrimary.Length > 0) ||
				(receipt.RefundReceiptItemsForPrimary != null && receipt.RefundReceiptItemsForPrimary.Length > 0))
			{
				rPrintInfoForPrimary.IsNeedPrint = true;
				rPrintInfoForPrimary.ReceiptItems = receipt.ReceiptItemsForPrimary;
				rPrintInfoForPrimary.RefundReceiptItems = receipt.RefundReceiptItemsForPrimary;
				rPrintInfoForPrimary.ReceiptDiscountSum = receipt.ReceiptDiscountSumForPrimary;
				rPrintInfoForPrimary.BottomReceiptComment = receipt.BottomReceiptCommentForPrimary;
				rPrintInfoForPrimary.PrinterPayment = receipt.PrinterPaymentForPrimary;
				rPrintInfoForPrimary.ReceiptSum = receipt.ReceiptSumForPrimary;
				rPrintInfoForPrimary.NoFiscalPosition = null;
			}
			allParts.Add(rPrintInfoForPrimary);
			return allParts.ToArray();
		}
		/// <summary>
		/// Проверка необходимости печати дополнительной части чека на основном ФР
		/// </summary>
		private PrintReceiptInfo GetPrintReceiptInfoForSecondary(IReceiptPrint receipt)
		{
			if (Profile != null && GetMainFirmId(Profile.SareaId) != null && GetSecondaryFirmId(Profile.SareaId) != null && (!receipt.FirmID.HasValue || receipt.FirmID.Value == GetMainFirmId(Profile.SareaId).Value))
			{
				//Необходимость печати на основном фискальнике (нет оплат без фискализации)
				bool hasComplianceTax = true;
				// Any no-fiscal payment means no secondary-info result is produced.
				foreach (var pmntData in receipt.Payments)
				{
					if (!receipt.IsNoFiscalPaymentType(pmntData.PaymentType))
						continue;
					hasComplianceTax = false;
					break;
				}
				if (hasComplianceTax)
				{
					//Вычислим позиции основного фискальника
					bool haveNoFiscalItems = false;
					if (receipt.Type == ReceiptType.Sale)
					{
						foreach (var ri in receipt.ReceiptItems)
						{
							if (ri.IsCancel || !ri.IsNoFiscalArticle)
								continue;
							haveNoFiscalItems = true;
							break;
						} 
					}
					else
					{
						foreach (var ri in receipt.RefundReceiptItems)
						{
							if (ri.SelectedCount.IsEmpty || !ri.IsNoFiscalArticle)
								continue;
							haveNoFiscalItems = true;
							break;
						}
					}
					if (haveNoFiscalItems)
					{
						// This answer stops the extra part from printing on the main printer when
						// the receipt has non-fiscal lines. Null means the default behaviour.
						return new PrintReceiptInfo()
						{
							IsNeedPrint = false
						};
					}
				}
			}
			return null;
		}
		//идентификатор из расчитывабщейся firm (предприятие, которому принадлежит торговый зал)
		private Nullable<int> mainFirmId = null;
		private Nullable<int> GetMainFirmId(int sareaId)
		{
			// The first lookup is cached for the whole instance, whatever sareaId is passed later.
			// The first row is the firm history row with the latest EntityDate.
			if (mainFirmId == null)
			{
				var tb = localDBAccess.GetDir(GetMainFirmQuery(sareaId));
				if (tb != null && tb.Rows.Count > 0)
					mainFirmId = Convert.ToInt32(tb.Rows[0][SyncConst.Firm.FirmID]);
			}
			return mainFirmId;
		}

		/// <summary>Запрос для получения основного предприятия зала.</summary>
		private PrepQuery mainFirmQuery = null;
		/// <summary>Запрос для получения основного предприятия зала.</summary>
		private PrepQuery GetMainFirmQuery(int sareaId)
		{
			if (mainFirmQuery == null)
			{
				//select {f}.* from {sa}, {w}, {f} where {sa}.{WarehouseID}={w}.{WarehouseID} and {w}.{FirmID}={f}.{FirmID} and {sa}.{SAreaID} = %{SAreaID} order by {f}.{UpDate} desc
				var mainFirmSqlSelect = string.Format(@"select {3}.* from {1}, {2}, {3} where {1}.{4}={2}.{5} and {2}.{6}={3}.{7} and {1}.{8}={0}{8} order by {3}.{9} desc",
					QueryParam.ParamsPref, SyncConst.SArea.TableName, SyncConst.Warehouse.TableName, SyncConst.Firm.HistoryTableName, SyncConst.SArea.WarehouseID, SyncConst.Warehouse.WarehouseID, SyncConst.Warehouse.FirmID, SyncConst.Firm.FirmID, SyncConst.SArea.SAreaID, SyncConst.EntityDate);
				
				var param = new QueryParamCollection();
				param.Add(new QueryParam(SyncConst.SArea.TableName, SyncConst.SArea.SAreaID, SyncConst.SArea.SAreaID, sareaId));
					
				mainFirmQuery = new PrepQuery(mainFirmSqlSelect, param);
			}
			else 
			{
				mainFirmQuery.Parameters[SyncConst.SArea.SAreaID].ParamValue = sareaId;
			}
			return mainFirmQuery;
		}

		
		//идентификатор из расчитывабщейся SAreaFirm (второй идентификатор предприятия, которому принадлежит торговый зал)
		private Nullable<int> secondaryFirmId = null;
		private Nullable<int> GetSecondaryFirmId(int sareaId)
		{
			if (secondaryFirmId == null)
			{
				if (GetMainFirmId(sareaId) != null)
				{
					var tb = localDBAccess.GetDir(GetExtFirmsQuery(sareaId));
					if (tb != null && tb.Rows.Count > 0)
					{
						Nullable<int> firmId = null;
						// The first firm of the sales area that differs from the main firm becomes
						// the secondary firm. If none differs, the value stays null and is looked
						// up again next time.
						foreach (DataRow row in tb.Rows)
						{
							firmId = Convert.ToInt32(row[SyncConst.SAreaFirm.FirmID]);
							if (firmId != null && firmId.Value != GetMainFirmId(sareaId).Value)
							{
								secondaryFirmId = firmId;
								break;
							}
						}
					}
				}
			}
			return secondaryFirmId;
		}
		
		/// <summary>Запрос для получения SAreaFirm</summary>
		private PrepQuery extFirmsQuery = null;
		/// <summary>Запрос для получения SAreaFirm</summary>
		private PrepQuery GetExtFirmsQuery(int sareaId)
		{
			if (extFirmsQuery == null)
			{
				//select {df}.* from {df} join {f} on {df}.{FirmID}={f}.{FirmID} where {df}.{SAreaID} = %{SAreaID} and {df}.{Del}=0 and {f}.{Del}=0
				var extFirmsSqlSelect = string.Format(@"select {2}.* from {2} join {5} on {2}.{4}={5}.{6} where {2}.{3}={0}{3} and {2}.{1}=0 and {5}.{1}=0",
					QueryParam.ParamsPref, SyncConst.DelFlagField, SyncConst.SAreaFirm.TableName, SyncConst.SAreaFirm.SAreaID, SyncConst.SAreaFirm.FirmID, SyncConst.Firm.TableName, SyncConst.Firm.FirmID);
				
				var param = new QueryParamCollection();
				param.Add(new QueryParam(SyncConst.SAreaFirm.TableName, SyncConst.SAreaFirm.SAreaID, SyncConst.SAreaFirm.SAreaID, sareaId));
					
				extFirmsQuery = new PrepQuery(extFirmsSqlSelect, param);
			}
			else 
			{
				extFirmsQuery.Parameters[SyncConst.SAreaFirm.SAreaID].ParamValue = sareaId;
			}
			return extFirmsQuery;
		}
		#endregion
	}
}
