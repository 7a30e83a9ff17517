// Stand-in for the cash-desk host: the workplace session, its services, the application environment and the cash profile.
using System;
using System.Collections.Generic;
using Phoenix.OS.CommonUnits.Services;

namespace Phoenix.OS.CommonUnits.Services
{
	/// <summary>Контейнер сервисов.</summary>
	public interface IServiceContainer
	{
		T GetService<T>();
	}

	/// <summary>Сервисы по типу, под которым касса их зарегистрировала.</summary>
	public class ServiceContainer : Dictionary<Type, object>, IServiceContainer
	{
		public T GetService<T>()
		{
			object service;
			return TryGetValue(typeof(T), out service) ? (T)service : default(T);
		}
	}
}

namespace Phoenix.OS.CommonUnits.SessionManagement
{
	/// <summary>Сессия рабочего места.</summary>
	public interface ISession
	{
		IServiceContainer ServiceContainer { get; }
	}

	public class Session : ISession
	{
		public Session(IServiceContainer serviceContainer)
		{
			ServiceContainer = serviceContainer;
		}

		public IServiceContainer ServiceContainer { get; private set; }
	}
}

namespace Phoenix.OS.Globals.ServiceInterfaces
{
	/// <summary>Окружение приложения: значения по ключу.</summary>
	public interface IAppEnvironment
	{
		bool Contains(string key);
		T GetValue<T>(string key);
	}

	public class AppEnvironment : Dictionary<string, object>, IAppEnvironment
	{
		public bool Contains(string key)
		{
			return ContainsKey(key);
		}

		public T GetValue<T>(string key)
		{
			return (T)this[key];
		}
	}
}

namespace Phoenix.OS.BCA.BCACashDesk
{
	public static class BCACashDeskConst
	{
		public static class AppEnvironment
		{
			public const string CashProfile = "CashProfile";
		}
	}
}

namespace Phoenix.OS.ProcessingCashDesk.Entities.Profile
{
	/// <summary>Целые параметры профиля кассы.</summary>
	public enum CashPvg
	{
		CashDeskCustomIntParam,
		EvvoTraIntParam,
		EvvoTraIntParamNo2,
		EvvoTraPackID,
		EvvoTraIntSumVal,
		SellarexCashDeskAskPartialGoodsQuantity
	}

	/// <summary>Двоичные параметры профиля кассы.</summary>
	public enum CashBPvg
	{
		SellarexCashDeskJustHoldSum
	}

	/// <summary>Профиль кассы.</summary>
	public class PCashProfile
	{
		public int SareaId { get; set; }

		public PCashParameters Parameters { get; } = new PCashParameters();
	}

	/// <summary>Параметры профиля кассы.</summary>
	public class PCashParameters
	{
		public Dictionary<CashPvg, int> DbIntPropertiesSet { get; } = new Dictionary<CashPvg, int>();

		public Dictionary<CashBPvg, byte[]> DbBinaryPropertiesSet { get; } = new Dictionary<CashBPvg, byte[]>();

		/// <summary>Признак: целый параметр задан и не равен нулю.</summary>
		public bool this[CashPvg key]
		{
			get { return GetIntParameter(key).GetValueOrDefault() != 0; }
		}

		public int? GetIntParameter(CashPvg key)
		{
			int value;
			return DbIntPropertiesSet.TryGetValue(key, out value) ? value : (int?)null;
		}

		public byte[] GetBinaryData(CashBPvg key)
		{
			byte[] value;
			return DbBinaryPropertiesSet.TryGetValue(key, out value) ? value : null;
		}
	}
}
