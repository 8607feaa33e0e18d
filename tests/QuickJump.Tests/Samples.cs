namespace SeldeVex.QuickJump.Tests
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Windows.Forms;
	using DevEnv;
	using EnvDTE;
	using Microsoft.Win32;

	// The C# file the tests jump in, the add-in as the stand-in host loads it, and the dialog driven from Application.Idle.
	public static class Samples
	{
		public const string PageKey = DevEnv.Program.AddInKey + @"\Options\PELREREX\QuickJump";

		/// <summary>
		/// The line-number comments matter: caret and Line assertions expect Area on 18 and reset
		/// on 19.
		/// </summary>
		public static readonly string File = Write("Sample.cs",
			"namespace Shapes",                                             // 1
			"{",
			"	public delegate void Changed(object sender, int count = 0);",
			"	public interface IShape",
			"	{",                                                         // 5
			"		double Area();",
			"	}",
			"	public enum Color { Red, Green }",
			"	public struct Size",
			"	{",                                                         // 10
			"		public int Width;",
			"		public int Grow(int by) { return Width + by; }",
			"	}",
			"	public class Circle : IShape",
			"	{",                                                         // 15
			"		public event System.EventHandler Moved;",
			"		public double Radius { get; set; }",
			"		public double Area() { return 3 * Radius * Radius; }",
			"		private void reset(string reason = \"none\") { }",
			"		protected internal int Count(int a, string b) { return a; }", // 20
			"		internal void Draw() { }",
			"	}",
			"}");

		public static string Write(string name, params string[] lines)
		{
			string path = Path.Combine(Path.GetTempPath(), name);
			System.IO.File.WriteAllText(path, string.Join("\n", lines));
			return path;
		}

		// Installs the add-in with the given settings, name then value (none: the defaults), and loads it into the host.
		public static IDTCommandTarget Connect(Dte dte, params object[] settings)
		{
			DevEnv.Program.Install();
			// The five settings are cleared so every Connect starts from the defaults. Settings
			// must come in name/value pairs, or settings[i + 1] throws.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(PageKey, true);
			foreach (string name in new[] { "CopyPrototypeFormat", "ListViewPrototypeFormat", "VisibleAccess", "VisibleColumns", "VisibleElements" })
				key.DeleteValue(name, false);
			for (int i = 0; i < settings.Length; i += 2)
				key.SetValue((string)settings[i], (int)settings[i + 1]);
			return DevEnv.Program.Connect(dte);
		}

		// Runs the command as Alt+G does; act drives the Code Elements dialog once it is open.
		public static void Jump(IDTCommandTarget addIn, Action<Form> act)
		{
			// The Idle handler must be in place before Run, because the dialog opens during Run.
			Exception[] failure = WhenOpen("Code Elements", act);
			Xunit.Assert.True(DevEnv.Program.Run(addIn));
			// Rethrowing here fails the test instead of losing the exception inside the message
			// loop.
			if (failure[0] != null)
				throw failure[0];
		}

		// Drives the modal window of that title from the message loop; what act throws closes the window and is handed back.
		public static Exception[] WhenOpen(string title, Action<Form> act)
		{
			// The array lets the handler pass an exception back after this method has returned.
			Exception[] failure = new Exception[1];
			// It is assigned first as null so the delegate can refer to itself when unsubscribing.
			EventHandler idle = null;
			idle = delegate
			{
				// Visible skips a form that is listed but not yet shown. Last picks the newest
				// one.
				Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Text == title && f.Visible);
				if (form == null)
					return;
				// It unsubscribes before act, so act runs only once even when it opens another
				// modal dialog.
				Application.Idle -= idle;
				try
				{
					act(form);
				}
				catch (Exception e)
				{
					failure[0] = e;
					// Closing ends the modal loop so the caller can return and rethrow.
					form.Close();
				}
			};
			Application.Idle += idle;
			return failure;
		}

		public static T Field<T>(object o, string name)
		{
			// Only private or protected instance fields of the runtime type are found. An unknown
			// name throws on the null result.
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		public static void Raise(object o, string method, EventArgs e)
		{
			// The method is looked up by the exact runtime type of e.
			o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(o, new object[] { e });
		}

		public static string[] Texts(Form form)
		{
			return Field<ListView>(form, "listViewCodeElements").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
		}
	}
}
