// Stand-in for the cash-desk host: its controllers and presenters, and the way it finds a controller's presenter.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Phoenix.OS.BCA.BCAGui;
using Phoenix.OS.BCA.BCASys.ControllerManagement;
using Phoenix.OS.CashDesk.CashDeskSys.Domain;
using Phoenix.OS.CommonUnits.SessionManagement;

namespace Phoenix.OS.BCA.BCASys.ControllerManagement
{
	public enum ControllerMode
	{
		Default,
		Payment
	}

	/// <summary>Контроллер экранной формы.</summary>
	public abstract class GuiController : INotifyPropertyChanged
	{
		protected GuiController(ISession session)
		{
			Session = session;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		internal event EventHandler Shown;

		public ISession Session { get; private set; }

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>Показ контроллера в области окна кассы.</summary>
		protected internal virtual void Show(string clientArea)
		{
			Shown?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>Контроллер, чей презентер реализует TPresenter.</summary>
	public abstract class GuiController<TPresenter> : GuiController
	{
		protected GuiController(ISession session)
			: base(session)
		{
		}
	}
}

namespace Phoenix.OS.BCA.BCAGui
{
	/// <summary>Главное окно кассы.</summary>
	public interface IApplicationPresenter : IWin32Window
	{
	}
}

namespace Phoenix.OS.BCA.BCAGui.Presenters
{
	/// <summary>Презентер, создающий форму для контроллера и показывающий ее над главным окном при показе контроллера.</summary>
	public class SimpleGuiPresenter<TController, TPresenter, TView>
		where TController : GuiController<TPresenter>
		where TView : Form
	{
		public SimpleGuiPresenter(IApplicationPresenter mainForm, TController controller)
		{
			var view = (TView)Activator.CreateInstance(typeof(TView), controller);
			controller.Shown += (sender, e) => view.Show(mainForm);
		}
	}
}

namespace Phoenix.OS.BCA.BCASys.PresenterManagement
{
	/// <summary>Поиск презентера контроллера, как это делает касса.</summary>
	public static class PresenterManager
	{
		/// <summary>Класс из сборок, реализующий интерфейс презентера контроллера.</summary>
		public static Type FindPresenterType(Type controllerType, IEnumerable<Assembly> assemblies)
		{
			Type type = controllerType;
			while (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(GuiController<>))
				type = type.BaseType;
			Type presenterInterface = type.GetGenericArguments()[0];
			return assemblies.SelectMany(a => a.GetTypes()).First(t => t.IsClass && !t.IsAbstract && presenterInterface.IsAssignableFrom(t));
		}

		/// <summary>Создает презентер контроллера и показывает контроллер.</summary>
		public static object Show(IApplicationPresenter mainForm, GuiController controller, IEnumerable<Assembly> assemblies)
		{
			object presenter = Activator.CreateInstance(FindPresenterType(controller.GetType(), assemblies), mainForm, controller);
			controller.Show(null);
			return presenter;
		}
	}
}

namespace Phoenix.OS.CashDesk.Controllers.ReceiptManagement
{
	/// <summary>Контроллер чека.</summary>
	public interface IReceiptController
	{
		event EventHandler ModeChanged;
		ControllerMode Mode { get; }
		Receipt Receipt { get; }
	}

	public class ReceiptController : IReceiptController
	{
		public event EventHandler ModeChanged;

		public ControllerMode Mode { get; set; }

		public Receipt Receipt { get; set; }

		/// <summary>Касса сообщает о смене режима контроллера или его чека.</summary>
		public void OnModeChanged()
		{
			ModeChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
