// Stand-in for the cash-desk host: the plug-in interface, the controller base, the printers, the number keyboard and utilities.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Phoenix.Devices.Printers;
using Phoenix.Globals.Units;
using Phoenix.OS.CommonUnits.ControllerManagement;
using Phoenix.OS.CommonUnits.Services;
using Phoenix.OS.CommonUnits.SessionManagement;

namespace Phoenix.OS.BCA.BCA.Custom
{
	/// <summary>Точки продажи, в которых касса вызывает клиентский модуль.</summary>
	public enum CashDeskCustomAction
	{
		NeedNoFiscalSale,
		GetFirmIDForReceiptItemSales,
		IsPossibleRefund,
		CheckReceiptItemPartialGoods,
		IsMenuCustomButtonPaymentActionPossible,
		GetMenuCustomButtonForPaymentText,
		GetMenuCustomButtonForPaymentImage,
		RunMenuCustomButtonForPaymentAction,
		CheckSplittingOfficeForNoFiscalGoods,
		GetPrintSecondaryReceiptInfo,
		GetCustomDeveloperSettingsAssembly,
		ReceiptPrintStarted
	}

	/// <summary>Клиентский модуль кассы.</summary>
	public interface ICashDeskCustom
	{
		string Name { get; }
		void Init();
		bool Execute(CashDeskCustomAction action, out object result);
		bool Execute(CashDeskCustomAction action, object param, out object result);
		bool Execute(CashDeskCustomAction action, object param1, object param2, out object result);
	}

	/// <summary>Загрузка клиентского модуля, как это делает касса.</summary>
	public static class CashDeskCustomLoader
	{
		/// <summary>Создает для сессии открытый класс сборки, реализующий ICashDeskCustom.</summary>
		public static ICashDeskCustom Create(Assembly assembly, ISession session)
		{
			Type type = assembly.GetExportedTypes().First(t => !t.IsAbstract && typeof(ICashDeskCustom).IsAssignableFrom(t));
			return (ICashDeskCustom)Activator.CreateInstance(type, session);
		}
	}
}

namespace Phoenix.OS.CashDesk.CashDeskSys.Controllers
{
	/// <summary>Общий контроллер кассы.</summary>
	public class CashDeskCommonController
	{
		public CashDeskCommonController(ISession session)
		{
			ServiceContainer = session.ServiceContainer;
		}

		protected IServiceContainer ServiceContainer { get; private set; }

		protected DeviceManager DeviceManager
		{
			get { return ServiceContainer.GetService<DeviceManager>(); }
		}
	}
}

namespace Phoenix.Devices.Printers
{
	public enum PrinterType
	{
		Fiscal,
		AdditionalFiscal
	}

	/// <summary>Свойства регистратора и сумма в его денежном ящике.</summary>
	public class PrinterFeatures
	{
		public bool CashBoxControl { get; set; }
		public Money CashSum { get; set; }
	}

	/// <summary>Регистраторы кассы по типу; их задает тот, кто строит кассу.</summary>
	public class PrintManager
	{
		private readonly Dictionary<PrinterType, PrinterFeatures> printers = new Dictionary<PrinterType, PrinterFeatures>();

		public void SetPrinter(PrinterType type, bool cashBoxControl, Money cashSum)
		{
			printers[type] = new PrinterFeatures { CashBoxControl = cashBoxControl, CashSum = cashSum };
		}

		public PrinterFeatures GetPrinterFeatures(PrinterType type, int? firmId)
		{
			PrinterFeatures features;
			return printers.TryGetValue(type, out features) ? features : new PrinterFeatures();
		}

		public Money GetCashSum(int? firmId, PrinterType type)
		{
			return GetPrinterFeatures(type, firmId).CashSum;
		}
	}

	/// <summary>Устройства кассы.</summary>
	public class DeviceManager
	{
		public PrintManager PrintManager { get; } = new PrintManager();
	}
}

namespace Phoenix.OS.CommonUnits.ControllerManagement
{
	public enum ControllerResult
	{
		OK,
		Cancel
	}

	/// <summary>Ошибка, которую касса показывает кассиру.</summary>
	public class MPControllerException : Exception
	{
		public MPControllerException(string message)
			: base(message)
		{
		}
	}
}

namespace Phoenix.OS.BCA.BCACashDesk.VirtualKeyboard
{
	/// <summary>Цифровая клавиатура кассы.</summary>
	public interface IKeyboardService
	{
		void ShowIntKeyboard(int minValue, int maxValue, Action<ControllerResult, int> onClose, string caption);
		void ShowIntKeyboard(int minValue, Action<ControllerResult, int> onClose, string caption);
	}

	/// <summary>Клавиатура, читающая целое число из текста: пустой или вне границ ввод - это Cancel.</summary>
	public class KeyboardService : IKeyboardService
	{
		private readonly TextReader input;
		private readonly TextWriter output;

		public KeyboardService(TextReader input, TextWriter output)
		{
			this.input = input;
			this.output = output;
		}

		public void ShowIntKeyboard(int minValue, Action<ControllerResult, int> onClose, string caption)
		{
			ShowIntKeyboard(minValue, int.MaxValue, onClose, caption);
		}

		public void ShowIntKeyboard(int minValue, int maxValue, Action<ControllerResult, int> onClose, string caption)
		{
			output.Write("{0} ({1}..{2}): ", caption, minValue, maxValue);
			int value;
			if (int.TryParse(input.ReadLine(), out value) && value >= minValue && value <= maxValue)
				onClose(ControllerResult.OK, value);
			else
				onClose(ControllerResult.Cancel, 0);
		}
	}
}

namespace Phoenix.OS.CashDesk.Globals
{
	public static class Const
	{
		/// <summary>Находит в маске серию символов ch, начиная с позиции from: ее начало и длину; false, если ее нет.</summary>
		public static bool GetContinues(string mask, char ch, int from, ref int start, ref int length)
		{
			int index = mask.IndexOf(ch, from);
			if (index < 0)
				return false;
			start = index;
			length = 0;
			while (index + length < mask.Length && mask[index + length] == ch)
				length++;
			return true;
		}
	}
}

namespace Phoenix.Globals
{
	/// <summary>Журнал кассы.</summary>
	public static class Log
	{
		public enum MessageType
		{
			Error
		}

		public static TextWriter Output = Console.Error;

		public static void Write(string message, MessageType type)
		{
			Output.WriteLine("{0}: {1}", type, message);
		}

		public static void Write(Exception ex)
		{
			Write(ex.ToString(), MessageType.Error);
		}
	}
}
