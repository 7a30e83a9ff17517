/*
 * Shows a small floating window with the count of finished receipts in the current session and
 * their average of end time minus start time per lot, placed near the bottom centre of the screen.
 * The constructor subscribes to the receipt controller's ModeChanged event. Each mode change, and
 * each Show, rebuilds Text from the session's sys log rows and recomputes the window rectangle.
 * SetScreenRezolution supplies the screen size that CalcPosition uses. Until it is called,
 * positions are computed from zero.
 */
using System;
using System.Data;
using Phoenix.OS.BCA.BCACashDesk.Services;
using Phoenix.OS.BCA.BCASys.ControllerManagement;
using Phoenix.OS.CashDesk.Controllers.ReceiptManagement;
using Phoenix.OS.CommonUnits.SessionManagement;
using Phoenix.OS.DataProviders;
using Phoenix.OS.Globals;
using static Phoenix.OS.Globals.SyncConst;
using Phoenix.Globals;
using Domain = Phoenix.OS.CashDesk.CashDeskSys.Domain;

namespace Phoenix.OS.CashDesk.CashDeskCustom
{
	public class ReceiptFloatWindowController : GuiController<IReceiptFloatWindowPresenter>, IReceiptFloatWindowController
	{
		#region Members

		private FloatWindowRectangle floatWindowRectangle;
		private IReceiptController receiptController;
		private double screenX;
		private double screenY;
		/// <summary>
		/// Only one part of visibility; the getter also requires the receipt controller to be in
		/// Default mode and a Sale, Return or VozvratPas receipt.
		/// </summary>
		private bool isVisible = true;
		/// <summary>
		/// Matches what GetReceiptStatisticData returns when no receipt qualifies.
		/// </summary>
		private string text = "K: 0, C: 0,00";
		private PrepQuery sysLogBySessionDataQuery = null;

		#endregion

		#region Constructors

		/// <param name="session"></param>
		/// <param name="receiptController"></param>
		public ReceiptFloatWindowController(ISession session, IReceiptController receiptController)
			: base(session)
		{
			this.receiptController = receiptController;
			receiptController.ModeChanged += ReceiptController_ModeChanged;
		}

		#endregion

		#region Properties

		public FloatWindowRectangle FloatWindowRectangle
		{
			get
			{
				return floatWindowRectangle;
			}
			private set
			{
				floatWindowRectangle = value;
				OnPropertyChanged("FloatWindowRectangle");
			}
		}

		public bool IsVisible
		{
			get
			{
				return isVisible
				&& receiptController.Mode == ControllerMode.Default
				&& (receiptController.Receipt.ReceiptMode == Domain.ReceiptMode.Sale || receiptController.Receipt.ReceiptMode == Domain.ReceiptMode.Return || receiptController.Receipt.ReceiptMode == Domain.ReceiptMode.VozvratPas);
			}
			private set
			{
				isVisible = value;
				OnPropertyChanged("IsVisible");
			}
		}

		public void SetScreenRezolution(double x, double y)
		{
			screenX = x;
			screenY = y;

			// Example: with a 1920 by 1080 screen in Sale mode, the window lands at x 760, y 910.
			CalcPosition();
		}

		public string Text
		{
			get
			{
				return text;
			}
			private set
			{
				text = value;
				OnPropertyChanged("Text");
			}
		}

		#endregion

		#region Methods

		protected override void Show(string clientArea)
		{
			try
			{
				// Query or parsing failures are logged and swallowed here, so the window still
				// opens with the previous text; the ModeChanged handler has no such guard.
				Text = GetReceiptStatisticData();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
			base.Show(clientArea);
		}

		private void ReceiptController_ModeChanged(object sender, EventArgs e)
		{
			Text = GetReceiptStatisticData();
			CalcPosition();
			// IsVisible is computed from the receipt controller's state, so its change must be
			// announced explicitly when the mode changes.
			OnPropertyChanged("IsVisible");
		}

		private void CalcPosition()
		{
			double x = 0;
			double y = 0;

			switch (receiptController.Receipt.ReceiptMode)
			{
				case Domain.ReceiptMode.Sale:
					y = screenY - 170;
					x = (screenX / 2) - 200;
					break;
				case Domain.ReceiptMode.Return:
				case Domain.ReceiptMode.VozvratPas:
					// Return and VozvratPas receipts sit 10 pixels higher than Sale.
					y = screenY - 180;
					x = (screenX / 2) - 200;
					break;
				// Other modes leave the rectangle at the top-left corner; IsVisible is false for
				// them anyway.
				default:
					break;
			}
			// The x offset equals the 200 width, so the window's right edge falls on the
			// horizontal centre.
			FloatWindowRectangle = new FloatWindowRectangle((int)x, (int)y, 200, 70);

		}

		#endregion

		#region Private

		/// <summary>
		/// Rows come ordered by Seq and grouped by SRecNum; a receipt counts only if it has start
		/// and end times, at least one lot and no cancel event.
		/// </summary>
		private string GetReceiptStatisticData()
		{
			IMPDataBase mpDataBase = Session.ServiceContainer.GetService<IDataBaseService>().GetOpenedConnect();
			DataTable dataTable;
			try
			{
				dataTable = mpDataBase.GetDir(SysLogBySessionDataQuery, false);
			}
			finally
			{
				// The connection is closed even if the query throws; the DataTable is already
				// filled, so the rows are still usable after closing.
				mpDataBase.Close();
			}
			int count = 0;
			decimal sum = 0;
			int currentId = 0;
			long startTime = 0;
			long endTime = 0;
			int lotCount = 0;
			bool hasCancel = false;
			foreach (DataRow item in dataTable.Rows)
			{
				int n = Convert.ToInt32(item[SysLog.SRecNum]);
				// A new SRecNum closes the previous group. The first row flushes the initial empty
				// state, which fails every check and adds nothing.
				if (currentId != n)
				{
					// Example: receipts of 600 ticks over 3 lots and 300 ticks over 2 lots give
					// count 2 and sum 350.
					if (!hasCancel && startTime > 0 && endTime > 0 && lotCount > 0)
					{
						count++;
						// Time per lot: 600 ticks over 3 lots adds 200.
						sum += (decimal)(endTime - startTime) / lotCount; // unificate time to lot count
					}
					startTime = 0;
					endTime = 0;
					lotCount = 0;
					hasCancel = false;
					currentId = n;
				}
				switch (Convert.ToInt32(item[SysLog.EventCode]))
				{
					case 10014:
						// If several 10014 rows share a receipt, the last one wins; a failed parse
						// yields 0, which drops that receipt.
						long.TryParse(item[SysLog.EventTime].ToString(), out startTime);
						break;
					case 10026:
						long.TryParse(item[SysLog.EventTime].ToString(), out endTime);
						break;
					case 10011:
						lotCount++;
						break;
					case 10099:
						hasCancel = true;
						break;
				}
			}
			// The last group has no following row to close it, so it is evaluated here.
			if (!hasCancel && startTime > 0 && endTime > 0 && lotCount > 0)
			{
				count++;
				sum += (decimal)(endTime - startTime) / lotCount; // unificate time to lot count
			}
			decimal average = 0;
			if (count > 0)
				average = Math.Round(sum / count, 2);
			// Continuing the example, 350 over 2 gives "K: 2, C: 175.00", with the decimal
			// separator taken from the current culture.
			return string.Format("K: {0}, C: {1}", count, average.ToString("#0.00"));
		}

		#endregion

		#region Queries

		private PrepQuery SysLogBySessionDataQuery
		{
			get
			{
				// The query and its parameter collection are built once; the three parameter
				// values are refreshed from the current receipt on every access.
				if (sysLogBySessionDataQuery == null)
				{
					// Each placeholder pairs the parameter prefix with the column name, giving one
					// named parameter per filtered column.
					string query = string.Format(
						"select * from {1} where {2}={0}{2} and {3}={0}{3} and {4}={0}{4} and {5} in (10014, 10026, 10011, 10099) order by  {6} asc",
						QueryParam.ParamsPref,
						SysLog.TableName,
						SysLog.SAreaID,
						SysLog.SystemID,
						SysLog.SessId,
						SysLog.EventCode,
						SysLog.Seq);
					QueryParamCollection parameters = new QueryParamCollection();
					parameters.Add(new QueryParam(SysLog.TableName, SysLog.SAreaID, SysLog.SAreaID));
					parameters.Add(new QueryParam(SysLog.TableName, SysLog.SystemID, SysLog.SystemID));
					parameters.Add(new QueryParam(SysLog.TableName, SysLog.SessId, SysLog.SessId));
					sysLogBySessionDataQuery = new PrepQuery(query, parameters);
				}
				sysLogBySessionDataQuery.Parameters[SysLog.SAreaID].ParamValue = receiptController.Receipt.CurrentSareaId;
				sysLogBySessionDataQuery.Parameters[SysLog.SystemID].ParamValue = receiptController.Receipt.CurrentCashDeskId;
				sysLogBySessionDataQuery.Parameters[SysLog.SessId].ParamValue = receiptController.Receipt.CurrentSessId;

				return sysLogBySessionDataQuery;
			}
		}

		#endregion
	}
}
