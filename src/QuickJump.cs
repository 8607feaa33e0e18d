/*
 * Adds a Visual Studio add-in command that opens a list of the active document's code elements and
 * moves the caret to the element the user picks. It also adds a Tools Options page whose settings
 * are kept in the local-machine registry. OnConnection registers the command with an Alt+G binding
 * in the text editor and, during UI setup, places a control for it in a popup under the Tools
 * menu. QueryStatus enables the command only when the active document has a non-empty file code
 * model, and Exec opens the list form. The option page loads five flag values into a
 * QuickJumpProperties object shown in a property grid and writes them back as integers on OK.
 */
namespace SeldeVex.QuickJump
{
	using System; 
	using System.ComponentModel; 
	using System.Drawing; 
	using System.Drawing.Design; 
	using System.Windows.Forms; 
	using EnvDTE;
	using Extensibility; 
	using Microsoft.Win32; 
	using Microsoft.VisualStudio.CommandBars;
	using System.Text; 
	using System.Runtime.InteropServices;

	/// <summary>
	/// COM-visible connect class loaded by the IDE; it keeps the DTE object and its own AddIn
	/// handle from OnConnection for every later call.
	/// </summary>
	[Guid("463D7D2F-3721-4E6C-8AAC-D409C904D90C"), ProgId("SeldeVex.QuickJump")]
	public class QuickJump : IDTExtensibility2, IDTCommandTarget
	{
		/// <summary>
		/// Set in OnConnection; QueryStatus and showCodeElementsForm reach the active document
		/// through it, so they rely on OnConnection having run first.
		/// </summary>
		private _DTE applicationObject; 
		private AddIn addInInstance;

		public QuickJump()
		{
		}

		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			applicationObject = (_DTE)application;
			addInInstance = (AddIn)addInInst;

			// The command is created both after startup and at UI setup. Any failure while adding
			// it or its key binding is swallowed, so a repeated connect does not stop the add-in
			// from loading.
			if (connectMode == ext_ConnectMode.ext_cm_AfterStartup || connectMode == ext_ConnectMode.ext_cm_UISetup)
			{					
				// Empty context array, passed by ref as AddNamedCommand requires.
				object []contextGUIDS = new object[] {};
				Commands commands = applicationObject.Commands;
				try
				{
					Command command =
						commands.AddNamedCommand(
						addInInstance, 
						"QuickJump", 
						"QuickJump", 
						"Quick jump to a code definition.", 
						true, 
						2562, 
						ref contextGUIDS, 
						(int)(vsCommandStatus.vsCommandStatusSupported|vsCommandStatus.vsCommandStatusEnabled));
					
					// The binding string is a scope followed by a key chord, so Alt+G applies only
					// inside the text editor scope.
					command.Bindings = "Text Editor::Alt+G";
				}
				catch (System.Exception)
				{
					// ignore
				}
			}

            // Menu placement happens only in UI setup mode.
            if (connectMode == ext_ConnectMode.ext_cm_UISetup)
            {
                Commands commands = applicationObject.Commands;
                _CommandBars commandBars = (_CommandBars)applicationObject.CommandBars;
                try
                {
                    // Add our commands to the Tools menu
                    CommandBar menuTool = commandBars["Tools"];

                    Command commandTool = null;
                    try
                    {
                        // The full command name is the add-in ProgId followed by the command name
                        // registered above; if the lookup fails, commandTool stays null.
                        commandTool = commands.Item("SeldeVex.QuickJump.QuickJump", -1);
                    }
                    catch (Exception)
                    {
                        commandTool = null;
                    }

                    CommandBarPopup popup = null;
                    // Reuses an existing Tools popup with the same caption, so a repeated setup
                    // does not add a second popup.
                    foreach (object c in menuTool.Controls)
                    {
                        if (c is CommandBarPopup && ((CommandBarPopup)c).Caption == "PELREREX")
                        {
                            popup = (CommandBarPopup)c;
                            break;
                        }
                    }

                    // A control for the command is added only when the popup is newly created; an
                    // existing popup gets no further control.
                    if (popup == null)
                    {
						// Adds the popup at the first position (Before = 1) and as non-temporary,
						// so it persists between sessions.
						popup = (CommandBarPopup)menuTool.Controls.Add(
							MsoControlType.msoControlPopup,
							1, 
							null, 
							1, 
							false);
                        popup.Caption = "PELREREX";
						popup.Visible = true;
						commandTool.AddControl(popup.CommandBar, 1);
                    }
                }
                catch (Exception)
                {
                    // ignore
                }

            }
        }

        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }

        public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
        {
            // Answers only requests that want no text and name this command; any other request
            // leaves status as the IDE passed it.
            if ((neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
                && (commandName == "SeldeVex.QuickJump.QuickJump"))
            {
                // The command starts as supported but disabled, and each null check below keeps
                // that state. It stays greyed out for a document outside a project, a file with no
                // code model, or a code model with zero elements.
                status = vsCommandStatus.vsCommandStatusSupported;

                Document document = applicationObject.ActiveDocument;
                if (document != null)
                {
                    ProjectItem item = document.ProjectItem;
                    if (item != null)
                    {
                        FileCodeModel model = item.FileCodeModel;
                        if (model != null)
                        {
                            CodeElements elements = model.CodeElements;
                            if ((elements != null) && (elements.Count > 0))
                                status = (vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled);
                        }
                    }
                }
            }
        }

        public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
        {
            // handled stays false for any other execute option or command name.
            handled = false;
            if (executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
            {
                if (commandName == "SeldeVex.QuickJump.QuickJump")
                {
                    handled = true;
                    showCodeElementsForm();
                }
            }
        }

        /// <summary>
        /// Shows the list modally. Only OK with a non-null selection moves the caret: it goes to
        /// the element's start point, and false means the move does not extend the selection. If
        /// the active document's selection is not a TextSelection, nothing moves.
        /// </summary>
        private void showCodeElementsForm()
        {
            CodeElementsListForm form = new CodeElementsListForm(applicationObject.DTE);
            if (form.ShowDialog() == DialogResult.OK)
            {
                CodeElement selected = form.SelectedCodeElement;
                if (selected != null)
                {
					TextSelection selection = applicationObject.DTE.ActiveDocument.Selection as TextSelection;
					if (selection != null)
						selection.MoveToPoint(selected.StartPoint, false);
				}
            }
        }
    }

    /// <summary>
    /// Option page control that the IDE hosts in Tools Options; the AutoDual class interface
    /// exposes its members through COM.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), Guid("463D7D30-3721-4E6C-8AAC-D409C904D90C"), ProgId("SeldeVex.QuickJump.OptionPage")]
    public class QuickJumpOptionPage : UserControl, IDTToolsOptionsPage
    {
        private PropertyGrid propertyGrid1; 
		
		/// <summary>
		/// A single instance is shared by the grid and by loading and saving. loadFromRegistry
		/// changes its fields in place, so the grid keeps showing the same object.
		/// </summary>
		private QuickJumpProperties properties;

		private string key;
        
        public QuickJumpOptionPage()
        {
			InitializeComponent();
			// Registry path under HKEY_LOCAL_MACHINE that both loadFromRegistry and OnOK use.
			key = @"Software\Microsoft\VisualStudio\7.1\Addins\SeldeVex.QuickJump\Options\PELREREX\QuickJump";
			properties = new QuickJumpProperties();
			propertyGrid1.SelectedObject = properties;
		}

        private void InitializeComponent()
        {
			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
			this.SuspendLayout();
			// 
			// propertyGrid1
			// 
			this.propertyGrid1.CommandsVisibleIfAvailable = true;
			this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid1.LargeButtons = false;
			this.propertyGrid1.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.propertyGrid1.Name = "propertyGrid1";
			this.propertyGrid1.Size = new System.Drawing.Size(400, 248);
			this.propertyGrid1.TabIndex = 0;
			this.propertyGrid1.Text = "propertyGrid1";
			this.propertyGrid1.ViewBackColor = System.Drawing.SystemColors.Window;
			this.propertyGrid1.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// QuickJumpOptionPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.propertyGrid1});
			this.Name = "QuickJumpOptionPage";
			this.Size = new System.Drawing.Size(400, 248);
			this.ResumeLayout(false);

		}

		public void OnHelp()
        {
        }

        /// <summary>
        /// Writes each property as the integer value of its flags, which matches the casts back in
        /// loadFromRegistry.
        /// </summary>
        public void OnOK()
        {
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(key, true);
			rk.SetValue("CopyPrototypeFormat", (int)properties.CopyPrototypeFormat);
			rk.SetValue("ListViewPrototypeFormat", (int)properties.ListViewPrototypeFormat);
			rk.SetValue("VisibleAccess", (int)properties.VisibleAccess);
			rk.SetValue("VisibleColumns", (int)properties.VisibleColumns);
			rk.SetValue("VisibleElements", (int)properties.VisibleElements);
		}

		/// <summary>
		/// Reloads from the registry on each request, so any values in the object that were not
		/// saved are replaced by the stored ones.
		/// </summary>
		public void GetProperties(ref object PropertiesObject)
        {
			loadFromRegistry();
            PropertiesObject = properties;
        }

        public void OnCancel()
        {
        }
		/// <summary>
		/// A default applies to each value that is missing. VisibleColumns defaults to Line|Type =
		/// 1|2 = 3, and VisibleElements to all six bits = 63. VisibleAccess defaults to all seven
		/// bits = 0x7F. CopyPrototypeFormat defaults to ClassName = 4.
		/// </summary>
		private void loadFromRegistry()
		{
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(key);
			properties.CopyPrototypeFormat = (PrototypeFormat)rk.GetValue("CopyPrototypeFormat", (int)PrototypeFormat.ClassName);
			// Default list format: 0x4|0x8|0x10|0x20|0x80|0x100 = 0x1BC, so full names are left
			// out and the class-qualified name, parameters, type and initializer are shown.
			properties.ListViewPrototypeFormat = (PrototypeFormat)rk.GetValue("ListViewPrototypeFormat", (int)(PrototypeFormat.ClassName|PrototypeFormat.ParamTypes|PrototypeFormat.ParamNames|PrototypeFormat.ParamDefaultValue|PrototypeFormat.PrototypeType|PrototypeFormat.InitExpression));
			properties.VisibleAccess = (VisibleAccess)rk.GetValue("VisibleAccess", (int)(VisibleAccess.Public|VisibleAccess.Private|VisibleAccess.Project|VisibleAccess.Protected|VisibleAccess.ProjectOrProtected|VisibleAccess.Default|VisibleAccess.AssemblyOrFamily));
            properties.VisibleColumns = (ListViewColumns)rk.GetValue("VisibleColumns", (int)(ListViewColumns.Line|ListViewColumns.Type));
			properties.VisibleElements = (VisibleElements)rk.GetValue("VisibleElements", (int)(VisibleElements.Function|VisibleElements.Property|VisibleElements.Event|VisibleElements.Delegate|VisibleElements.Structure|VisibleElements.Enumeration));
		}

		public void OnAfterCreated(DTE DTEObject)
		{
			loadFromRegistry();
		}

		/// <summary>
		/// COM registration hook. It strips the HKEY_CLASSES_ROOT\ prefix from the key path it is
		/// given, opens the rest under ClassesRoot and creates an empty Control subkey, so COM
		/// hosts treat the class as a control.
		/// </summary>
		[ComRegisterFunction()]
		public static void RegisterClass(string key)
		{
			StringBuilder sb = new StringBuilder(key);
			sb.Replace(@"HKEY_CLASSES_ROOT\", "");
			RegistryKey rk = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);
			RegistryKey ctrl = rk.CreateSubKey("Control");
			ctrl.Close();
			rk.Close();
		}

		/// <summary>
		/// Reverses registration by removing the Control and CodeBase subkeys; passing false means
		/// a subkey that is absent does not throw.
		/// </summary>
		[ComUnregisterFunction()]
		public static void UnregisterClass(string key)
		{
			StringBuilder sb = new StringBuilder(key);
			sb.Replace(@"HKEY_CLASSES_ROOT\", "");
			RegistryKey rk = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);
			rk.DeleteSubKey("Control", false);
			rk.DeleteSubKey("CodeBase", false);
			rk.Close();
		}
	}

	/// <summary>
	/// Plain holder for the five option values. The Category and Description attributes group and
	/// label them in the property grid, and each property is edited through FlagsEditor.
	/// </summary>
	[Guid("463D7D31-3721-4E6C-8AAC-D409C904D90C"), ClassInterface(ClassInterfaceType.AutoDual)]
	[ProgId("SeldeVex.QuickJump.Properties")]
	public class QuickJumpProperties
	{
		private VisibleElements visibleElements;
		private VisibleAccess visibleAccess;
		private ListViewColumns visibleColumns;
        private PrototypeFormat copyPrototypeFormat;
        private PrototypeFormat listViewPrototypeFormat;

		public QuickJumpProperties()
		{
		}

		[Category("Code elements"), Description("The type of elements to be shown."), 
		 Editor(typeof(SeldeVex.QuickJump.Design.FlagsEditor), typeof(UITypeEditor))]
		public VisibleElements VisibleElements
		{
			get { return visibleElements; }
			set { this.visibleElements = value; }
		}

		[Category("Code elements"), Description("Restrict the elements shown to this access visibility."), 
		 Editor(typeof(SeldeVex.QuickJump.Design.FlagsEditor), typeof(UITypeEditor))]
		public VisibleAccess VisibleAccess
		{
			get { return visibleAccess; }
			set { this.visibleAccess = value; }
		}

		[Category("List display"), Description("Includes these columns in the list."),
		Editor(typeof(SeldeVex.QuickJump.Design.FlagsEditor), typeof(UITypeEditor))]
		public ListViewColumns VisibleColumns
		{
			get { return visibleColumns; }
			set { this.visibleColumns = value; }
		}

        [Category("Copy behaviour"), Description("The prototype format to be copied to the clipboard."),
        Editor(typeof(SeldeVex.QuickJump.Design.FlagsEditor), typeof(UITypeEditor))]
        public PrototypeFormat CopyPrototypeFormat
        {
            get { return copyPrototypeFormat; }
            set { this.copyPrototypeFormat = value; }
        }

        [Category("List display"), Description("The prototype format to show in the first column."),
        Editor(typeof(SeldeVex.QuickJump.Design.FlagsEditor), typeof(UITypeEditor))]
        public PrototypeFormat ListViewPrototypeFormat
        {
            get { return listViewPrototypeFormat; }
            set { this.listViewPrototypeFormat = value; }
        }
    }

	/// <summary>
	/// Flags bit values stored as integers; for example, Function|Event is saved as 5.
	/// </summary>
	[Guid("463D7D32-3721-4E6C-8AAC-D409C904D90C"), Flags()]
	public enum VisibleElements
    {
		[Description("Show the code function element.")] Function = 1, 
		[Description("Show the code property element.")] Property = 2, 
		[Description("Show the code event element.")] Event = 4,  
		[Description("Show the code delegate element.")] Delegate = 8,
		[Description("Show the code structure element.")] Structure = 16, 
		[Description("Show the code enumeration element.")] Enumeration = 32,
	}

	/// <summary>
	/// Column bits stored as integers: 1 shows the line column, 2 the type column, and 3 both.
	/// </summary>
	[Guid("463D7D33-3721-4E6C-8AAC-D409C904D90C"), Flags()]
	public enum ListViewColumns
    {
		[Description("Show a columns with the line number in the code.")] Line = 1,
		[Description("Show a columns with a type string.")] Type = 2,
    }

	/// <summary>
	/// Bits 0x2 and 0x40 are not defined, so the grid offers only the seven listed flags, and the
	/// stored integer combines them.
	/// </summary>
	[Guid("463D7D34-3721-4E6C-8AAC-D409C904D90C"), Flags()]
	public enum PrototypeFormat 
	{
		[Description(@"Indicates that the code element's full name should be used if it is applicable. This means that classes and namespaces, for example, would have fully qualified names.")] FullName = 0x1,
		[Description("If the code element is a member of a class, then include the element's name qualified with a prefix of the class name and a period (.).")] ClassName = 0x4,
		[Description("Include parameter types in the prototype string.")] ParamTypes = 0x8,
		[Description("Include parameter names in the prototype string.")] ParamNames = 0x10,
		[Description("Include parameter default value expressions in the prototype string.")] ParamDefaultValue = 0x20,
		[Description("Prefix the returned string with the function or variable's type.")] PrototypeType = 0x80,
		[Description("Include the variable's initialization expression in the prototype string.")] InitExpression = 0x100,
	}

	/// <summary>
	/// Seven access bits; the default of all of them (0x7F) shows elements of every listed access
	/// kind.
	/// </summary>
	[Guid("463D7D35-3721-4E6C-8AAC-D409C904D90C"), Flags()]
	public enum VisibleAccess
    {
        [Description("Show code elements with a public access visibility.")] Public = 0x1, 
        [Description("Show code elements with a private access visibility.")] Private = 0x2, 
        [Description("Show code elements with a project access visibility.")] Project = 0x4, 
        [Description("Show code elements with a protected access visibility.")] Protected = 0x8, 
        [Description("Show code elements with a project or protected access visibility.")] ProjectOrProtected = 0x10,
        [Description("Show code elements with no specified access visibility.")] Default = 0x20,
        [Description("Show code elements with assembly or familly access visibility.")] AssemblyOrFamily = 0x40, 
    }
}
