// The Visual Studio stand-in: the host objects the add-in calls (DTE, the active document and its
// caret, commands, command bars, Tools > Options), each only as far as the add-in calls it.
namespace DevEnv
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Windows.Forms;
	using Microsoft.Win32;

	public class Dte
	{
		private Document document;
		private Commands commands = new Commands();
		private Bars commandBars = new Bars();

		public Dte(string file)
		{
			if (file != null)
				this.document = new Document(file);
		}

		public Document ActiveDocument { get { return this.document; } }
		public Dte DTE { get { return this; } }
		public Commands Commands { get { return this.commands; } }
		public object CommandBars { get { return Adapter.Wrap(this.commandBars, typeof(Microsoft.VisualStudio.CommandBars._CommandBars)); } }

		public Collection get_Properties(string category, string page)
		{
			Collection properties = new Collection(typeof(EnvDTE.Property));
			EnvDTE.IDTToolsOptionsPage optionPage = this.createPage(category + @"\" + page);
			// An unknown category or page gives an empty collection here, where Visual Studio
			// throws.
			if (optionPage != null)
			{
				object values = null;
				optionPage.GetProperties(ref values);
				foreach (System.Reflection.PropertyInfo property in values.GetType().GetProperties())
					properties.List.Add(new Property(property.Name, property.GetValue(values, null)));
			}
			return properties;
		}

		public void ExecuteCommand(string name, string args)
		{
			// Only Tools.Options runs; any other name throws an ArgumentException, where Visual
			// Studio throws a COMException.
			if (name != "Tools.Options")
				throw new ArgumentException("The Visual Studio stand-in has no command " + name);
			Form form = new Form();
			form.Text = "Options";
			form.ClientSize = new System.Drawing.Size(420, 320);
			TabControl tabs = new TabControl();
			tabs.Dock = DockStyle.Fill;
			ArrayList pages = new ArrayList();
			RegistryKey options = Registry.LocalMachine.OpenSubKey(Program.AddInKey + @"\Options");
			foreach (string category in options.GetSubKeyNames())
				foreach (string page in options.OpenSubKey(category).GetSubKeyNames())
				{
					EnvDTE.IDTToolsOptionsPage optionPage = this.createPage(category + @"\" + page);
					if (optionPage == null)
						continue;
					TabPage tab = new TabPage(category + " > " + page);
					((Control)optionPage).Dock = DockStyle.Fill;
					tab.Controls.Add((Control)optionPage);
					tabs.TabPages.Add(tab);
					pages.Add(optionPage);
				}
			Panel buttons = new Panel();
			buttons.Dock = DockStyle.Bottom;
			buttons.Height = 32;
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Location = new System.Drawing.Point(250, 4);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Location = new System.Drawing.Point(335, 4);
			buttons.Controls.AddRange(new Control[] { ok, cancel });
			form.Controls.AddRange(new Control[] { tabs, buttons });
			form.AcceptButton = ok;
			form.CancelButton = cancel;
			bool accepted = form.ShowDialog() == DialogResult.OK;
			foreach (EnvDTE.IDTToolsOptionsPage optionPage in pages)
			{
				if (accepted)
					optionPage.OnOK();
				else
					optionPage.OnCancel();
			}
			form.Dispose();
		}

		// An add-in's page as Visual Studio finds it: its ProgID in the value Control of the page's
		// registration key, hosted only when its CLSID key is marked as a control.
		private EnvDTE.IDTToolsOptionsPage createPage(string page)
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(Program.AddInKey + @"\Options\" + page);
			Type type = (key != null) ? Program.FindClass((string)key.GetValue("Control")) : null;
			if (type == null || Registry.ClassesRoot.OpenSubKey(Program.ClassKey(type) + @"\Control") == null)
				return null;
			EnvDTE.IDTToolsOptionsPage optionPage = (EnvDTE.IDTToolsOptionsPage)Activator.CreateInstance(type);
			optionPage.OnAfterCreated((EnvDTE.DTE)Adapter.Wrap(this, typeof(EnvDTE.DTE)));
			return optionPage;
		}
	}

	// The active document, which is also its project item and, for a C# file, its file code model.
	public class Document
	{
		private string file;
		private Selection selection = new Selection();

		public Document(string file)
		{
			this.file = file;
		}

		public Document ProjectItem { get { return this; } }
		public Document FileCodeModel { get { return (Path.GetExtension(this.file) == ".cs") ? this : null; } }
		public Collection CodeElements { get { return Element.Read(this.file); } }
		public object Selection { get { return Adapter.Wrap(this.selection, typeof(EnvDTE.TextSelection)); } }
		public int CaretLine { get { return this.selection.Line; } }
	}

	public class Selection
	{
		private int line = 1;

		public int Line { get { return this.line; } }

		/// <summary>
		/// The extend argument is ignored: the caret moves and nothing is selected, where Visual
		/// Studio extends the selection when extend is true.
		/// </summary>
		public void MoveToPoint(Point point, bool extend)
		{
			this.line = point.Line;
			Console.WriteLine("caret moved to line " + this.line);
		}
	}

	public class Point
	{
		private int line;

		public Point(int line)
		{
			this.line = line;
		}

		public int Line { get { return this.line; } }
	}

	// CodeElements, Properties and CommandBarControls: enumerated as the interface of their items.
	public class Collection : IEnumerable
	{
		private Type itemType;
		private ArrayList list = new ArrayList();

		public Collection(Type itemType)
		{
			this.itemType = itemType;
		}

		public ArrayList List { get { return this.list; } }
		public int Count { get { return this.list.Count; } }

		public IEnumerator GetEnumerator()
		{
			foreach (object item in this.list)
				yield return Adapter.Wrap(item, this.itemType);
		}
	}

	public class Property
	{
		private string name;
		private object value;

		public Property(string name, object value)
		{
			this.name = name;
			this.value = value;
		}

		public string Name { get { return this.name; } }
		public object Value { get { return this.value; } }
	}

	public class AddIn
	{
		private string progId;

		public AddIn(string progId)
		{
			this.progId = progId;
		}

		public string ProgID { get { return this.progId; } }
	}

	public class Commands
	{
		private Hashtable commands = new Hashtable();

		/// <summary>
		/// Only the name and button text are kept; the tooltip, bitmap, context GUIDs and disabled
		/// flags are ignored.
		/// </summary>
		public Command AddNamedCommand(AddIn addIn, string name, string buttonText, string tooltip, bool msoButton, int bitmap, ref object[] contextUIGuids, int disabledFlags)
		{
			string fullName = addIn.ProgID + "." + name;
			if (this.commands.Contains(fullName))
				throw new ArgumentException("The command " + fullName + " already exists.");
			Command command = new Command(fullName, buttonText);
			this.commands[fullName] = command;
			return command;
		}

		/// <summary>
		/// The id argument is ignored, and the name is looked up exactly as given.
		/// </summary>
		public Command Item(object name, int id)
		{
			Command command = (Command)this.commands[name];
			if (command == null)
				throw new ArgumentException("There is no command " + name + ".");
			return command;
		}
	}

	public class Command
	{
		private string name;
		private string buttonText;
		private object bindings = "";

		public Command(string name, string buttonText)
		{
			this.name = name;
			this.buttonText = buttonText;
		}

		public string Name { get { return this.name; } }

		public object Bindings
		{
			get { return this.bindings; }
			set { this.bindings = value; }
		}

		/// <summary>
		/// The position is ignored: the button is always appended to the end of the bar's controls.
		/// </summary>
		public BarControl AddControl(Bar owner, int position)
		{
			BarControl control = new BarControl(this.buttonText, null);
			owner.Controls.List.Add(control);
			return control;
		}
	}

	public class Bars
	{
		private Bar tools = new Bar();

		public Bar get_Item(object name)
		{
			if (!"Tools".Equals(name))
				throw new ArgumentException("The Visual Studio stand-in has no command bar " + name);
			return this.tools;
		}
	}

	public class Bar
	{
		private Controls controls = new Controls();

		public Controls Controls { get { return this.controls; } }
	}

	public class Controls : Collection
	{
		public Controls() : base(typeof(Microsoft.VisualStudio.CommandBars.CommandBarControl))
		{
		}

		/// <summary>
		/// Only the type is used: the id, parameter, before and temporary arguments are ignored,
		/// and the new control is always appended.
		/// </summary>
		public BarControl Add(object type, object id, object parameter, object before, object temporary)
		{
			BarControl control = new BarControl("", Microsoft.VisualStudio.CommandBars.MsoControlType.msoControlPopup.Equals(type) ? new Bar() : null);
			this.List.Add(control);
			return control;
		}
	}

	// A command bar control: a button, or a popup with a command bar of its own.
	public class BarControl
	{
		private string caption;
		private bool visible = true;
		private Bar commandBar;

		public BarControl(string caption, Bar commandBar)
		{
			this.caption = caption;
			this.commandBar = commandBar;
		}

		public string Caption
		{
			get { return this.caption; }
			set { this.caption = value; }
		}

		public bool Visible
		{
			get { return this.visible; }
			set { this.visible = value; }
		}

		public Bar CommandBar { get { return this.commandBar; } }
	}
}
