// Stand-in for the cash-desk host: the names of its database tables and columns (see schema.sql).
namespace Phoenix.OS.Globals
{
	/// <summary>Вид упаковки.</summary>
	public enum PackDType
	{
		OnePack = 0
	}

	/// <summary>Имена таблиц и полей базы кассы.</summary>
	public static class SyncConst
	{
		public const string DelFlagField = "DelFlag";
		public const string EntityDate = "EntityDate";

		public static class Sales
		{
			public const string TableName = "SALES";
			public const string SAreaID = "SAreaID";
			public const string SystemID = "SystemID";
			public const string SessID = "SessID";
			public const string SalesPrice = "SalesPrice";
			public const string SalesRefund = "SalesRefund";
			public const string SalesTag = "SalesTag";
			public const string SalesType = "SalesType";
			public const string SalesCanc = "SalesCanc";
		}

		public static class Sess
		{
			public const string TableName = "SESS";
			public const string SessID = "SessID";
			public const string SAreaID = "SAreaID";
			public const string SystemID = "SystemID";
			public const string WorkDayID = "WorkDayID";
		}

		public static class WorkDay
		{
			public const string WorkDayID = "WorkDayID";
		}

		public static class CashIO
		{
			public const string TableName = "CASHIO";
			public const string SAreaID = "SAreaID";
			public const string SystemID = "SystemID";
			public const string SessID = "SessID";
			public const string CashIoSum = "CashIoSum";
			public const string CashIoNP = "CashIoNP";
		}

		public static class ZRep
		{
			public const string TableName = "ZREP";
			public const string SAreaID = "SAreaID";
			public const string SystemID = "SystemID";
			public const string WorkDayID = "WorkDayID";
			public const string ZRepTime = "ZRepTime";
		}

		public static class SysLog
		{
			public const string TableName = "SYSLOG";
			public const string SAreaID = "SAreaID";
			public const string SystemID = "SystemID";
			public const string SessId = "SessID";
			public const string SRecNum = "SRecNum";
			public const string Seq = "Seq";
			public const string EventCode = "EventCode";
			public const string EventTime = "EventTime";
		}

		public static class Firm
		{
			public const string TableName = "FIRM";
			public const string HistoryTableName = "FIRMHIST";
			public const string FirmID = "FirmID";
		}

		public static class SArea
		{
			public const string TableName = "SAREA";
			public const string SAreaID = "SAreaID";
			public const string WarehouseID = "WarehouseID";
		}

		public static class Warehouse
		{
			public const string TableName = "WAREHOUSE";
			public const string WarehouseID = "WarehouseID";
			public const string FirmID = "FirmID";
		}

		public static class SAreaFirm
		{
			public const string TableName = "SAREAFIRM";
			public const string SAreaID = "SAreaID";
			public const string FirmID = "FirmID";
		}

		public static class Barc
		{
			public const string TableName = "BARC";
			public const string PrefixLen = "PrefixLen";
			public const string BarcMask = "BarcMask";
		}

		public static class ART
		{
			public const string TableName = "ART";
			public const string ArtID = "ArtID";
			public const string ArtCode = "ArtCode";
		}

		public static class Pack
		{
			public const string TableName = "PACK";
			public const string ArtID = "ArtID";
			public const string IsDefault = "DDef";
			public const string PackDType = "PackDType";
		}
	}
}
