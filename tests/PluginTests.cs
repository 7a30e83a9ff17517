/*
 * Checks that the plug-in made by the desk initialises, names itself EvvoTra and offers assemblies
 * in which the presenter manager finds ReceiptFloatWindowPresenter for
 * ReceiptFloatWindowController.
 */
using System.Reflection;
using Phoenix.OS.BCA.BCA.Custom;
using Phoenix.OS.BCA.BCASys.PresenterManagement;
using Phoenix.OS.CashDesk.CashDeskCustom;
using Xunit;

namespace EvvoTra.Tests
{
	public class PluginTests
	{
		[Fact]
		public void DeskCreatesPluginAndFindsFloatWindowPresenterInItsAssemblies()
		{
			using (var desk = new Desk())
			{
				desk.Plugin.Init();
				Assert.Equal("EvvoTra", desk.Plugin.Name);
				object assemblies;
				Assert.True(desk.Plugin.Execute(CashDeskCustomAction.GetCustomDeveloperSettingsAssembly, out assemblies));
				Assert.Equal(typeof(ReceiptFloatWindowPresenter), PresenterManager.FindPresenterType(typeof(ReceiptFloatWindowController), (Assembly[])assemblies));
			}
		}
	}
}
