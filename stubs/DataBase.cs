// Stand-in for the cash-desk host: its database layer, running the queries on SQLite (Mono.Data.Sqlite).
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;
using Phoenix.OS.DataProviders;

namespace Phoenix.OS.DataProviders
{
	/// <summary>Открытое соединение с базой кассы.</summary>
	public interface IMPDataBase
	{
		DataTable GetDir(PrepQuery query);
		DataTable GetDir(PrepQuery query, bool useCache);
		/// <summary>Все строки таблицы.</summary>
		DataTable GetDir(string tableName);
		void Close();
	}

	/// <summary>Параметр запроса; в тексте запроса он стоит как ParamsPref и имя.</summary>
	public class QueryParam
	{
		public const string ParamsPref = "@";

		/// <param name="tableName">Таблица и поле, по которым хост типизирует значение; SQLite они не нужны.</param>
		public QueryParam(string tableName, string fieldName, string paramName, object paramValue = null)
		{
			ParamName = paramName;
			ParamValue = paramValue;
		}

		public string ParamName { get; private set; }

		public object ParamValue { get; set; }
	}

	/// <summary>Параметры запроса по имени.</summary>
	public class QueryParamCollection : KeyedCollection<string, QueryParam>
	{
		protected override string GetKeyForItem(QueryParam item)
		{
			return item.ParamName;
		}
	}

	/// <summary>Подготовленный запрос: текст и параметры.</summary>
	public class PrepQuery
	{
		public PrepQuery(string text, QueryParamCollection parameters)
		{
			Text = text;
			Parameters = parameters;
		}

		public string Text { get; private set; }

		public QueryParamCollection Parameters { get; private set; }
	}

	/// <summary>Соединение с базой SQLite.</summary>
	public class MPDataBase : IMPDataBase
	{
		private readonly SqliteConnection connection;

		public MPDataBase(SqliteConnection connection)
		{
			this.connection = connection;
		}

		public DataTable GetDir(PrepQuery query)
		{
			return GetDir(query, true);
		}

		/// <param name="useCache">Флаг кэша хоста; здесь запрос читается каждый раз.</param>
		public DataTable GetDir(PrepQuery query, bool useCache)
		{
			using (var command = new SqliteCommand(query.Text, connection))
			{
				foreach (QueryParam param in query.Parameters)
					command.Parameters.AddWithValue(QueryParam.ParamsPref + param.ParamName, param.ParamValue);
				return Fill(command);
			}
		}

		public DataTable GetDir(string tableName)
		{
			using (var command = new SqliteCommand("select * from " + tableName, connection))
				return Fill(command);
		}

		public void Close()
		{
			connection.Close();
		}

		private static DataTable Fill(SqliteCommand command)
		{
			var table = new DataTable();
			using (var adapter = new SqliteDataAdapter(command))
				adapter.Fill(table);
			return table;
		}
	}
}

namespace Phoenix.OS.BCA.BCACashDesk.Services
{
	/// <summary>Сервис базы данных кассы.</summary>
	public interface IDataBaseService
	{
		IMPDataBase GetOpenedConnect();
	}

	/// <summary>База кассы в файле SQLite; новый файл получает schema.sql.</summary>
	public class DataBaseService : IDataBaseService
	{
		private readonly string connectionString;

		public DataBaseService(string fileName)
		{
			bool isNew = !File.Exists(fileName);
			connectionString = "Data Source=" + fileName;
			if (isNew)
				using (var schema = new StreamReader(typeof(DataBaseService).Assembly.GetManifestResourceStream("schema.sql")))
					Execute(schema.ReadToEnd());
		}

		public IMPDataBase GetOpenedConnect()
		{
			var connection = new SqliteConnection(connectionString);
			connection.Open();
			return new MPDataBase(connection);
		}

		/// <summary>Выполняет команду; значения связываются с параметрами ? по порядку.</summary>
		public void Execute(string sql, params object[] values)
		{
			using (var connection = new SqliteConnection(connectionString))
			using (var command = new SqliteCommand(sql, connection))
			{
				connection.Open();
				foreach (object value in values)
					command.Parameters.Add(new SqliteParameter { Value = value });
				command.ExecuteNonQuery();
			}
		}
	}
}
