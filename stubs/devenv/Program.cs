// The Visual Studio stand-in's start: installs the add-in as its setup and regasm would, loads it,
// then runs its command as Alt+G does in the text editor of the file named on the command line.
//   devenv.exe [File.cs]    devenv.exe /uninstall
namespace DevEnv
{
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using EnvDTE;
	using Extensibility;
	using Microsoft.Win32;

	public class Program
	{
		public const string AddInProgId = "SeldeVex.QuickJump";
		public const string AddInKey = @"Software\Microsoft\VisualStudio\7.1\Addins\" + AddInProgId;
		public const string CommandName = AddInProgId + ".QuickJump";
		public static readonly Assembly AddInAssembly = typeof(SeldeVex.QuickJump.QuickJump).Assembly;

		[STAThread]
		public static void Main(string[] args)
		{
			if (args.Length > 0 && args[0] == "/uninstall")
			{
				Uninstall();
				return;
			}
			Install();
			Dte dte = new Dte((args.Length > 0) ? args[0] : null);
			IDTCommandTarget addIn = Connect(dte);
			Console.WriteLine("command " + CommandName + ": " + dte.Commands.Item(CommandName, -1).Bindings);
			printMenu(((Bars)Adapter.Unwrap(dte.CommandBars)).get_Item("Tools"), "Tools");
			if (Run(addIn) && dte.ActiveDocument != null)
				Console.WriteLine("caret at line " + dte.ActiveDocument.CaretLine);
		}

		public static void Install()
		{
			Registry.LocalMachine.CreateSubKey(AddInKey + @"\Options\PELREREX\QuickJump").SetValue("Control", "SeldeVex.QuickJump.OptionPage");
			callComFunctions(typeof(ComRegisterFunctionAttribute));
		}

		public static void Uninstall()
		{
			callComFunctions(typeof(ComUnregisterFunctionAttribute));
			Registry.LocalMachine.DeleteSubKeyTree(AddInKey, false);
		}

		// Loads the add-in by its ProgID as Visual Studio does after its setup: first the UI setup, then after startup.
		public static IDTCommandTarget Connect(Dte dte)
		{
			IDTExtensibility2 addIn = (IDTExtensibility2)Activator.CreateInstance(FindClass(AddInProgId));
			Array custom = new object[0];
			object application = Adapter.Wrap(dte, typeof(DTE));
			object addInInstance = Adapter.Wrap(new AddIn(AddInProgId), typeof(EnvDTE.AddIn));
			// Unlike Visual Studio, which connects with ext_cm_UISetup only on the first start
			// after an add-in is installed, this stub sends UISetup on every Connect, so the
			// add-in's UI setup runs each time it is loaded.
			addIn.OnConnection(application, ext_ConnectMode.ext_cm_UISetup, addInInstance, ref custom);
			addIn.OnConnection(application, ext_ConnectMode.ext_cm_AfterStartup, addInInstance, ref custom);
			return (IDTCommandTarget)addIn;
		}

		// The command as Alt+G runs it: its status, and when enabled, the command itself.
		public static bool Run(IDTCommandTarget addIn)
		{
			vsCommandStatus status = 0;
			object text = null;
			addIn.QueryStatus(CommandName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
			Console.WriteLine("status: " + (((status & vsCommandStatus.vsCommandStatusEnabled) != 0) ? "supported, enabled" : "supported"));
			if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
				return false;
			object varIn = null, varOut = null;
			bool handled = false;
			addIn.Exec(CommandName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
			return handled;
		}

		public static Type FindClass(string progId)
		{
			foreach (Type type in AddInAssembly.GetTypes())
			{
				ProgIdAttribute attribute = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute));
				if (attribute != null && attribute.Value == progId)
					return type;
			}
			return null;
		}

		public static string ClassKey(Type type)
		{
			return @"CLSID\{" + type.GUID.ToString().ToUpper() + "}";
		}

		private static void callComFunctions(Type attributeType)
		{
			foreach (Type type in AddInAssembly.GetTypes())
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
				{
					if (!method.IsDefined(attributeType, false))
						continue;
					// Unlike regasm, which also writes entries such as InprocServer32 and CodeBase
					// under the CLSID key before calling the register function, this stub creates
					// only the bare key.
					Registry.ClassesRoot.CreateSubKey(ClassKey(type)).Close();
					method.Invoke(null, new object[] { @"HKEY_CLASSES_ROOT\" + ClassKey(type) });
					if (attributeType == typeof(ComUnregisterFunctionAttribute))
						Registry.ClassesRoot.DeleteSubKeyTree(ClassKey(type), false);
				}
		}

		private static void printMenu(Bar bar, string path)
		{
			foreach (BarControl control in bar.Controls.List)
			{
				Console.WriteLine(path + " > " + control.Caption);
				if (control.CommandBar != null)
					printMenu(control.CommandBar, path + " > " + control.Caption);
			}
		}
	}
}
