/*
 * Assembles the host a plug-in sees: a database in a temporary file, an application environment
 * holding the cash profile, and a device manager, all registered by type in a service container
 * inside a session. Tests adjust these through the public properties before first touching Plugin,
 * which creates the plug-in once and keeps it. Dispose removes the file.
 */
using System;
using System.IO;
using Phoenix.Devices.Printers;
using Phoenix.OS.BCA.BCA.Custom;
using Phoenix.OS.BCA.BCACashDesk;
using Phoenix.OS.BCA.BCACashDesk.Services;
using Phoenix.OS.CashDesk.CashDeskCustom;
using Phoenix.OS.CommonUnits.Services;
using Phoenix.OS.CommonUnits.SessionManagement;
using Phoenix.OS.Globals.ServiceInterfaces;
using Phoenix.OS.ProcessingCashDesk.Entities.Profile;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvvoTra.Tests
{
	/// <summary>The desk's part: a session over a fresh SQLite file, and the plug-in made by the desk.</summary>
	public sealed class Desk : IDisposable
	{
		private readonly string fileName = Path.GetTempFileName();
		private ICashDeskCustom plugin;

		public Desk()
		{
			// GetTempFileName creates an empty file; deleting it keeps just the unique name, so
			// the database service is not handed an existing empty file.
			File.Delete(fileName);
			DataBase = new DataBaseService(fileName);
			var environment = new AppEnvironment();
			// Profile and Devices are set by their initialisers before this body runs. The
			// environment holds the same profile object, so changes a test makes to it later reach
			// the plug-in.
			environment[BCACashDeskConst.AppEnvironment.CashProfile] = Profile;
			Services = new ServiceContainer
			{
				{ typeof(IDataBaseService), DataBase },
				{ typeof(IAppEnvironment), environment },
				{ typeof(DeviceManager), Devices }
			};
			Session = new Session(Services);
		}

		public DataBaseService DataBase { get; private set; }
		public PCashProfile Profile { get; } = new PCashProfile { SareaId = 1 };
		public DeviceManager Devices { get; } = new DeviceManager();
		public ServiceContainer Services { get; private set; }
		public Session Session { get; private set; }

		/// <summary>The plug-in as the desk creates it, on first use, after the test has set the profile and data.</summary>
		public ICashDeskCustom Plugin
		{
			get { return plugin ?? (plugin = CashDeskCustomLoader.Create(typeof(ReceiptFloatWindowController).Assembly, Session)); }
		}

		public (bool Handled, object Result) Execute(CashDeskCustomAction action, object param1 = null, object param2 = null)
		{
			object result;
			bool handled = Plugin.Execute(action, param1, param2, out result);
			return (handled, result);
		}

		public void Dispose()
		{
			File.Delete(fileName);
		}
	}
}
