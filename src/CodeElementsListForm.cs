/*
 * Shows a searchable list of the functions, properties, events, delegates, structs and enums in
 * the document that is active in the DTE host, and reports the one the user picks.
 * RefreshCodeElements reads the extension settings, walks the active file's code model recursively
 * into namespaces, classes, interfaces and shown structs, wraps each kept element in an Item, and
 * fills the list through the text and object filters. The search box keeps focus while Up, Down,
 * Enter and Escape are handled at form level. Enter or a double click closes with OK, and the
 * caller then reads SelectedCodeElement.
 */
using System;
using Extensibility;
using EnvDTE;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using Microsoft.Win32;


namespace SeldeVex.QuickJump {
	public class CodeElementsListForm : System.Windows.Forms.Form {
		
		#region UI -----------------------------------------------

		#region UI : Controls

		private System.Windows.Forms.TextBox textBoxCodeElementName;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.ListView listViewCodeElements;
		private System.Windows.Forms.ColumnHeader columnHeaderElement;
		private System.Windows.Forms.ColumnHeader columnHeaderType;
		private System.Windows.Forms.ColumnHeader columnHeaderLine;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.StatusBarPanel statusBarPanelCode;
		private System.Windows.Forms.StatusBarPanel statusBarPanelCount;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox comboBoxObjects;
		private System.Windows.Forms.ToolBar toolBar;
		private System.Windows.Forms.ImageList imageListToolBar;
		private System.Windows.Forms.ToolBarButton toolBarButtonCopy;
		private System.Windows.Forms.ToolBarButton toolBarButtonSettings;
		#endregion

		#region UI : constructore
		/// <summary>
		/// Receives the DTE host whose active document is listed and whose extension properties
		/// supply the settings.
		/// </summary>
		public CodeElementsListForm (DTE applicationObject) {
			InitializeComponent ();
			// Must come after InitializeComponent, which creates imageList.
			loadImages ();
			// Must be stored before RefreshCodeElements, because readProperties and
			// getCodeElements both read it.
			this.applicationObject = applicationObject;
			this.RefreshCodeElements ();
			// Runs the resize handler once so the Element column fills the width left by the other
			// columns.
			this.OnResize (EventArgs.Empty);
		}
		#endregion

		#region UI : code elements
		/// <summary>
		/// Also called after the options page is shown. The steps depend on each other: the
		/// settings feed getCodeElements and the Item formats, and initDisplay strips sub-items
		/// from the freshly built items.
		/// </summary>
		public void RefreshCodeElements () {
			// settings
			this.readProperties ();
			// code elements
			this.initCodeElementsList ();
			// initialize UI
			this.initDisplay ();
			// list view
			this.updateListView (this.textBoxCodeElementName.Text);
			// focus on the search text box
			this.textBoxCodeElementName.Focus ();
		}

		#endregion

		#region UI : init

		/// <summary>
		/// Reads the category and page names as they stand. Any property not found keeps its
		/// field's earlier or default value. Each value is cast straight to its enum type.
		/// </summary>
		private void readProperties () {
			// extension properties
			Properties properties = applicationObject.get_Properties ("PELREREX", "QuickJump");
			//
			foreach (Property property in properties) {
				switch (property.Name) {
					case "CopyPrototypeFormat" :
						copyPrototypeFormat = (PrototypeFormat)(property.Value);
						break;
					case "ListViewPrototypeFormat" :
						listViewPrototypeFormat = (PrototypeFormat)(property.Value);
						break;
					case "VisibleAccess" :
						visibleAccess = (VisibleAccess)(property.Value);
						break;
					case "VisibleColumns" :
						visibleColumns = (ListViewColumns)(property.Value);
						break;
					case "VisibleElements" :
						visibleElements = (VisibleElements)(property.Value);
						break;
				}
			}
		}

		private void initDisplay () {
			// The Line column is appended last when shown. The Type column is inserted at index 1
			// so that the order stays Element, Type, Line.
			if ( ListViewColumns.Line == (visibleColumns & ListViewColumns.Line)) {
				if (!this.listViewCodeElements.Columns.Contains  (this.columnHeaderLine)) {
					this.listViewCodeElements.Columns.Add (this.columnHeaderLine);
				}
			}
			else {
				if (this.listViewCodeElements.Columns.Contains  (this.columnHeaderLine)) {
					this.listViewCodeElements.Columns.Remove (this.columnHeaderLine);
				}
			}
			if ( ListViewColumns.Type == (visibleColumns & ListViewColumns.Type)) {
				if (!this.listViewCodeElements.Columns.Contains (this.columnHeaderType)) {
					this.listViewCodeElements.Columns.Insert (1, this.columnHeaderType);
				}
			}
			else {
				if (this.listViewCodeElements.Columns.Contains  (this.columnHeaderType)) {
					this.listViewCodeElements.Columns.Remove (this.columnHeaderType);
				}
				// Each Item is built with sub-items Text, type and line, so removing index 1
				// leaves the line at index 1 to match the remaining columns. This runs once per
				// build because initCodeElementsList has just made new items.
				foreach (Item item in this.items) {
					item.SubItems.RemoveAt (1);
				}
			}
		}

		private void initCodeElementsList () {
			this.codeElementsList = this.getCodeElements ();
			// Sorting is on while object names are added, so they come out alphabetical. It is
			// turned off before "All" is inserted so that "All" stays at index 0, which filter
			// reads as no object filter.
			this.comboBoxObjects.Sorted = true;
			this.comboBoxObjects.Items.Clear ();
			// create items
			this.items = new Item [this.codeElementsList.Count];
			for (int i=0; i<this.items.Length; i++) {
				CodeElement element = (CodeElement)(this.codeElementsList[i]);
				this.items [i] = new Item (element, this.copyPrototypeFormat, this.listViewPrototypeFormat);
				// list for combo box
				if (this.items[i].BaseElementName != "" && !this.comboBoxObjects.Items.Contains (this.items[i].BaseElementName)) {
					this.comboBoxObjects.Items.Add (items[i].BaseElementName);
				}
			}
			this.comboBoxObjects.Sorted = false;
			this.comboBoxObjects.Items.Insert (0, "All");
			this.comboBoxObjects.SelectedIndex = 0;

			// sorting items
			Array.Sort (this.items);
		}

		private void loadImages () {
			// Each icon is read from a resource embedded in the assembly that defines this form.
			Assembly assembly = System.Reflection.Assembly.GetAssembly (this.GetType ());
			Icon icon;
			// The icons are appended in the order function, property, event, delegate, struct,
			// enum, which is the order of the imageIndex values in Item.
			icon = new Icon (assembly.GetManifestResourceStream ("SeldeVex.QuickJump.function.ico"));
			this.imageList.Images.Add (icon);
			icon = new Icon (assembly.GetManifestResourceStream ("SeldeVex.QuickJump.property.ico"));
			this.imageList.Images.Add (icon);
			icon = new Icon (assembly.GetManifestResourceStream ("SeldeVex.QuickJump.event.ico"));
			this.imageList.Images.Add (icon);
			icon = new Icon (assembly.GetManifestResourceStream ("SeldeVex.QuickJump.delegate.ico"));
			this.imageList.Images.Add (icon);
			icon = new Icon (assembly.GetManifestResourceStream ("SeldeVex.QuickJump.struct.ico"));
			this.imageList.Images.Add (icon);
			icon = new Icon (assembly.GetManifestResourceStream ("SeldeVex.QuickJump.enum.ico"));
			this.imageList.Images.Add (icon);
		}


		#endregion

		#region UI : disposer
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) components.Dispose();
			base.Dispose( disposing );
		}
		#endregion

		#region UI : designer code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CodeElementsListForm));
			this.textBoxCodeElementName = new System.Windows.Forms.TextBox();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.listViewCodeElements = new System.Windows.Forms.ListView();
			this.columnHeaderElement = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderType = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderLine = new System.Windows.Forms.ColumnHeader();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.statusBarPanelCode = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanelCount = new System.Windows.Forms.StatusBarPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.comboBoxObjects = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.toolBar = new System.Windows.Forms.ToolBar();
			this.toolBarButtonCopy = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSettings = new System.Windows.Forms.ToolBarButton();
			this.imageListToolBar = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelCode)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelCount)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// textBoxCodeElementName
			// 
			this.textBoxCodeElementName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxCodeElementName.Location = new System.Drawing.Point(56, 8);
			this.textBoxCodeElementName.Name = "textBoxCodeElementName";
			this.textBoxCodeElementName.Size = new System.Drawing.Size(168, 20);
			this.textBoxCodeElementName.TabIndex = 0;
			this.textBoxCodeElementName.Text = "";
			this.textBoxCodeElementName.TextChanged += new System.EventHandler(this.textBoxCodeElementName_TextChanged);
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// listViewCodeElements
			// 
			this.listViewCodeElements.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								   this.columnHeaderElement,
																								   this.columnHeaderType,
																								   this.columnHeaderLine});
			this.listViewCodeElements.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewCodeElements.FullRowSelect = true;
			this.listViewCodeElements.HideSelection = false;
			this.listViewCodeElements.Location = new System.Drawing.Point(0, 65);
			this.listViewCodeElements.MultiSelect = false;
			this.listViewCodeElements.Name = "listViewCodeElements";
			this.listViewCodeElements.Size = new System.Drawing.Size(456, 284);
			this.listViewCodeElements.SmallImageList = this.imageList;
			this.listViewCodeElements.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listViewCodeElements.TabIndex = 1;
			this.listViewCodeElements.TabStop = false;
			this.listViewCodeElements.View = System.Windows.Forms.View.Details;
			this.listViewCodeElements.DoubleClick += new System.EventHandler(this.listViewCodeElements_DoubleClick);
			this.listViewCodeElements.Enter += new System.EventHandler(this.listViewCodeElements_Enter);
			this.listViewCodeElements.SelectedIndexChanged += new System.EventHandler(this.listViewCodeElements_SelectedIndexChanged);
			// 
			// columnHeaderElement
			// 
			this.columnHeaderElement.Text = "Element";
			this.columnHeaderElement.Width = 300;
			// 
			// columnHeaderType
			// 
			this.columnHeaderType.Text = "Type";
			// 
			// columnHeaderLine
			// 
			this.columnHeaderLine.Text = "Line";
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 327);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.statusBarPanelCode,
																						 this.statusBarPanelCount});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(456, 22);
			this.statusBar.TabIndex = 2;
			// 
			// statusBarPanelCode
			// 
			this.statusBarPanelCode.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanelCode.MinWidth = 20;
			this.statusBarPanelCode.Width = 430;
			// 
			// statusBarPanelCount
			// 
			this.statusBarPanelCount.Alignment = System.Windows.Forms.HorizontalAlignment.Right;
			this.statusBarPanelCount.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.statusBarPanelCount.Width = 10;
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.comboBoxObjects,
																				 this.label2,
																				 this.label1,
																				 this.textBoxCodeElementName});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 25);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(456, 40);
			this.panel1.TabIndex = 3;
			// 
			// comboBoxObjects
			// 
			this.comboBoxObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
			this.comboBoxObjects.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxObjects.DropDownWidth = 176;
			this.comboBoxObjects.Location = new System.Drawing.Point(272, 8);
			this.comboBoxObjects.Name = "comboBoxObjects";
			this.comboBoxObjects.Size = new System.Drawing.Size(176, 21);
			this.comboBoxObjects.TabIndex = 3;
			this.comboBoxObjects.SelectionChangeCommitted += new System.EventHandler(this.comboBoxObjects_SelectionChangeCommitted);
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
			this.label2.Location = new System.Drawing.Point(232, 10);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Object";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Search";
			// 
			// toolBar
			// 
			this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.toolBarButtonCopy,
																						this.toolBarButtonSettings});
			this.toolBar.ButtonSize = new System.Drawing.Size(16, 16);
			this.toolBar.DropDownArrows = true;
			this.toolBar.ImageList = this.imageListToolBar;
			this.toolBar.Name = "toolBar";
			this.toolBar.ShowToolTips = true;
			this.toolBar.Size = new System.Drawing.Size(456, 25);
			this.toolBar.TabIndex = 4;
			this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
			// 
			// toolBarButtonCopy
			// 
			this.toolBarButtonCopy.ImageIndex = 1;
			this.toolBarButtonCopy.Text = "Copy";
			this.toolBarButtonCopy.ToolTipText = "Copy the element list to the clipboard.";
			// 
			// toolBarButtonSettings
			// 
			this.toolBarButtonSettings.ImageIndex = 0;
			this.toolBarButtonSettings.Text = "Settings";
			this.toolBarButtonSettings.ToolTipText = "Show the option page.";
			// 
			// imageListToolBar
			// 
			this.imageListToolBar.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageListToolBar.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListToolBar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListToolBar.ImageStream")));
			this.imageListToolBar.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// CodeElementsListForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(456, 349);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.listViewCodeElements,
																		  this.statusBar,
																		  this.panel1,
																		  this.toolBar});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.KeyPreview = true;
			this.Name = "CodeElementsListForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Code Elements";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CodeElementsListForm_KeyDown);
			this.Resize += new System.EventHandler(this.CodeElementsListForm_Resize);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelCode)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanelCount)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region UI : consumer properties
		/// <summary>
		/// Returns the element behind the first selected row, or null when nothing is selected.
		/// MultiSelect is off, so there is at most one row.
		/// </summary>
		public EnvDTE.CodeElement SelectedCodeElement {
			get {
				if (this.listViewCodeElements.SelectedItems.Count > 0) {
					return ((Item)(this.listViewCodeElements.SelectedItems[0])).Element;
				}
				else {
					return null;
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Matches the search text as a case-insensitive regular expression anywhere in the item's
		/// Text, and matches the combo box choice against BaseElementName.
		/// </summary>
		private Item[] filter (string filter, Item[] source) {
			// no filter
			if (string.Empty.Equals (filter) && this.comboBoxObjects.SelectedIndex == 0) {
				// Returns the same array instance, not a copy.
				return source;
			}
			else {
				// Escapes regex characters, then turns each escaped space into "(.)*", so spaces
				// act as wildcards. For example "get name" becomes "get\ name" and then
				// "get(.)*name", which matches "GetFullName". An empty search with an object
				// chosen becomes an empty pattern, which matches every item.
				filter = System.Text.RegularExpressions.Regex.Escape (filter).Replace ("\\ ", "(.)*");
				System.Collections.ArrayList list = new System.Collections.ArrayList ();
				foreach (Item item in source) {
					// Index 0 is "All". Otherwise the item's base name must equal the selected
					// object name exactly.
					if ((this.comboBoxObjects.SelectedIndex == 0 || item.BaseElementName.Equals (this.comboBoxObjects.SelectedItem))) {
						if (System.Text.RegularExpressions.Regex.IsMatch (item.Text, filter, System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
							list.Add (item);
						}
					}
				}
				Item[] result = new Item[list.Count];
				list.CopyTo (result);
				return result;
			}
		}

		/// <summary>
		/// Rebuilds the rows from the full item array every time, so earlier filters never narrow
		/// later ones.
		/// </summary>
		private void updateListView (string filter) {
			this.listViewCodeElements.Items.Clear ();
			Item[] items = this.filter (filter, this.items);
			this.listViewCodeElements.Items.AddRange (items);
			// acknowledge first item
			if (items.Length > 0) {
				// Selecting the first row raises SelectedIndexChanged, which fills the status bar.
				// With no matches, nothing is selected.
				items[0].Selected = true;
			}
		}

		#region EVT : controls
		private void textBoxCodeElementName_TextChanged(object sender, System.EventArgs e)
		{
			this.updateListView (this.textBoxCodeElementName.Text);
		}

		/// <summary>
		/// KeyPreview is set, so these keys reach the form even though the search box holds focus.
		/// Arrow keys move the list selection instead of the caret.
		/// </summary>
		private void CodeElementsListForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode) {
				case Keys.Escape :
					e.Handled = true;
					// The DialogResult is what tells the caller whether to use
					// SelectedCodeElement.
					this.DialogResult = DialogResult.Cancel;
					this.Close ();
					break;
				case Keys.Enter:
					e.Handled = true;
					this.DialogResult = DialogResult.OK;
					this.Close ();
					break;
				case Keys.Down:
					e.Handled = true;
					if (this.listViewCodeElements.SelectedItems.Count > 0) {
						Item item = ((Item)(this.listViewCodeElements.SelectedItems[0]));
						int iindex = this.listViewCodeElements.SelectedIndices[0];
						item.Selected = false;
						// Wraps around. With 5 rows, Down on index 4 selects index 0, and Up on
						// index 0 selects index 4. Nothing happens when no row is selected.
						if (iindex == this.listViewCodeElements.Items.Count - 1) {
							this.listViewCodeElements.Items[0].Selected = true;
						}
						else {
							this.listViewCodeElements.Items[iindex+1].Selected = true;
						}
					}
					break;
				case Keys.Up:
					e.Handled = true;
					if (this.listViewCodeElements.SelectedItems.Count > 0) {
						Item item = ((Item)(this.listViewCodeElements.SelectedItems[0]));
						int iindex = this.listViewCodeElements.SelectedIndices[0];
						item.Selected = false;
						if (iindex == 0 ) {
							this.listViewCodeElements.Items[this.listViewCodeElements.Items.Count - 1].Selected =true;
						}
						else {
							this.listViewCodeElements.Items[iindex-1].Selected = true;
						}
					}
					break;
				case Keys.Right:
					break;
			}
		}

		private void listViewCodeElements_DoubleClick(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			this.Close ();
		}

		/// <summary>
		/// Gives the Element column all the list view width not used by the other visible columns.
		/// For example, a 456-pixel list with Type and Line at 60 each leaves 336 for Element.
		/// </summary>
		private void CodeElementsListForm_Resize(object sender, System.EventArgs e)
		{
			this.SuspendLayout ();
			// resize first column
			int width = 0;
			foreach (ColumnHeader column in this.listViewCodeElements.Columns) {
				if (column != this.columnHeaderElement) {
					width += column.Width;
				}
			}
			this.columnHeaderElement.Width = this.listViewCodeElements.Width - width;
			foreach (ColumnHeader column in this.listViewCodeElements.Columns) {
				if (column != this.columnHeaderElement) {
					width += column.Width;
				}
			}
			// Keeps typing going to the search box after a resize.
			this.textBoxCodeElementName.Focus ();
			this.ResumeLayout (false);
		}

		private void listViewCodeElements_SelectedIndexChanged(object sender, System.EventArgs e) {
			// status bar
			if (this.listViewCodeElements.SelectedIndices.Count > 0) {
				// Shows the 1-based position among the listed rows, for example "3/10 ", together
				// with the selected item's copy text.
				this.statusBarPanelCount.Text = string.Format ("{0}/{1} ", this.listViewCodeElements.SelectedIndices[0]+1, this.listViewCodeElements.Items.Count);
				Item item = ((Item)(this.listViewCodeElements.SelectedItems[0]));
				this.statusBarPanelCode.Text = item.CopyText;
			}
			else {
				this.statusBarPanelCount.Text = "";
				this.statusBarPanelCode.Text = "";
			}
			// Selecting by mouse would otherwise leave focus in the list, so focus goes back to
			// the search box.
			this.textBoxCodeElementName.Focus ();
		}

		private void comboBoxObjects_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			this.updateListView (this.textBoxCodeElementName.Text);
			this.textBoxCodeElementName.Focus ();
		}

		/// <summary>
		/// Any attempt to focus the list sends focus back to the search box, so keys always go to
		/// the search and the form-level handler.
		/// </summary>
		private void listViewCodeElements_Enter(object sender, System.EventArgs e)
		{
			this.textBoxCodeElementName.Focus ();
		}

		private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button.Equals (this.toolBarButtonCopy)) {
				System.Text.StringBuilder sb = new System.Text.StringBuilder ();
				foreach (Item item in this.listViewCodeElements.Items) {
					// The assignment inside Append also leaves the status bar showing the last
					// row's copy text.
					sb.Append (this.statusBarPanelCode.Text = item.CopyText);
					sb.Append (Environment.NewLine);
				}
				Clipboard.SetDataObject (sb.ToString ());
			}
			else if (e.Button.Equals (this.toolBarButtonSettings)) {
				// Opens the options dialog, then rebuilds the list and column widths from the
				// settings as they stand afterwards.
				applicationObject.ExecuteCommand ("Tools.Options", "");
				this.RefreshCodeElements ();
				this.OnResize (EventArgs.Empty);
			}
		}
		#endregion

		#region UI : item
		/// <summary>
		/// A list row for one code element. It keeps the element, its containing type's name for
		/// the object filter, and the prototype used for copying.
		/// </summary>
		private class Item : System.Windows.Forms.ListViewItem, IComparable {

			/// <summary>
			/// Each access level has a block of six icons. The final index is the kind index plus
			/// the access offset, so a private property is 1 + 12 = 13.
			/// </summary>
			private enum imageIndexOffset {
				Public = 0,
				Internal = 6,
				Private = 12,
				Protected = 18
			}

			private enum imageIndex {
				Function = 0,
				Property = 1,
				Event = 2,
				Delegate = 3,
				Struct = 4,
				Enum = 5
			}

			private const string TYPE_FUNCTION = "Func";
			private const string TYPE_PROPERTY = "Prop";
			private const string TYPE_EVENT = "Event";
			private const string TYPE_DELEGATE = "Dlgt";
			private const string TYPE_STRUCT = "Struct";
			private const string TYPE_ENUM = "Enum";

			private EnvDTE.CodeElement element;
			private string baseElementName;
			private string copyText;
			/// <summary>
			/// CopyFlags and ListFlags are cast to int and passed to get_Prototype for the copy
			/// text and the row text.
			/// </summary>
			public Item (EnvDTE.CodeElement elem, PrototypeFormat CopyFlags, PrototypeFormat ListFlags) {
				this.baseElementName = "";
				this.element = elem;
				string type = "";

				switch (this.Element.Kind) {
					case EnvDTE.vsCMElement.vsCMElementFunction :
						EnvDTE.CodeFunction func = (EnvDTE.CodeFunction)(elem);
						// Takes the class-qualified prototype and cuts off its last dotted part.
						// For example "Form1.Run" gives "Form1". With no dot, or a dot only at
						// index 0, the whole string is kept.
						this.baseElementName = func.get_Prototype ((int)(vsCMPrototype.vsCMPrototypeClassName));
						int iBaseNameIndex = this.baseElementName.LastIndexOf (".");
						if (iBaseNameIndex>0) {
							this.baseElementName = this.baseElementName.Substring (0, iBaseNameIndex);
						}
						type = TYPE_FUNCTION;
						this.Text = func.get_Prototype ((int)ListFlags);
						this.copyText = func.get_Prototype ((int)CopyFlags);
						// Function's kind index is 0, so the access offset alone is the icon
						// index.
						this.ImageIndex = (int)(this.getImageOffset (func.Access));
						break;
					case EnvDTE.vsCMElement.vsCMElementProperty :
						EnvDTE.CodeProperty prop = (EnvDTE.CodeProperty)(elem);
						this.baseElementName = prop.get_Prototype ((int)(vsCMPrototype.vsCMPrototypeClassName));
						int iBaseNameIndexProp = this.baseElementName.LastIndexOf (".");
						if (iBaseNameIndexProp>0) {
							this.baseElementName = this.baseElementName.Substring (0, iBaseNameIndexProp);
						}
						type = TYPE_PROPERTY;
						this.Text = prop.get_Prototype ((int)ListFlags);
						this.copyText = prop.get_Prototype ((int)CopyFlags);
						this.ImageIndex = (int)imageIndex.Property + (int)(this.getImageOffset (prop.Access));
						break;
					case EnvDTE.vsCMElement.vsCMElementEvent :
						EnvDTE.CodeVariable evnt = (EnvDTE.CodeVariable)(elem);
						this.baseElementName = evnt.get_Prototype ((int)(vsCMPrototype.vsCMPrototypeClassName));
						int iBaseNameIndexEvent = this.baseElementName.LastIndexOf (".");
						if (iBaseNameIndexEvent>0) {
							this.baseElementName = this.baseElementName.Substring (0, iBaseNameIndexEvent);
						}
						type = TYPE_EVENT;
						this.Text = evnt.get_Prototype ((int)ListFlags);
						this.copyText = evnt.get_Prototype ((int)CopyFlags);
						this.ImageIndex = (int)imageIndex.Event + (int)(this.getImageOffset (evnt.Access));
						break;
					case EnvDTE.vsCMElement.vsCMElementDelegate :
						EnvDTE.CodeDelegate deleg = (EnvDTE.CodeDelegate)(elem);
						this.baseElementName = deleg.get_Prototype ((int)(vsCMPrototype.vsCMPrototypeClassName));
						int iBaseNameIndexDeleg = this.baseElementName.LastIndexOf (".");
						if (iBaseNameIndexDeleg>0) {
							this.baseElementName = this.baseElementName.Substring (0, iBaseNameIndexDeleg);
						}
						type = TYPE_DELEGATE;
						this.Text = deleg.get_Prototype ((int)ListFlags);
						this.copyText = deleg.get_Prototype ((int)CopyFlags);
						this.ImageIndex = (int)imageIndex.Delegate + (int)(this.getImageOffset (deleg.Access));
						break;
					case EnvDTE.vsCMElement.vsCMElementStruct :
						EnvDTE.CodeStruct struc = (EnvDTE.CodeStruct)(elem);
						type = TYPE_STRUCT;
						// Structs and enums use FullName for both texts and keep an empty base
						// name, so the object filter never matches them.
						this.Text = struc.FullName;
						this.copyText = struc.FullName;
						this.ImageIndex = (int)imageIndex.Struct + (int)(this.getImageOffset (struc.Access));
						break;
					case EnvDTE.vsCMElement.vsCMElementEnum :
						EnvDTE.CodeEnum enu = (EnvDTE.CodeEnum)(elem);
						type = TYPE_ENUM;
						this.Text = enu.FullName;
						this.copyText = enu.FullName;
						this.ImageIndex = (int)imageIndex.Enum + (int)(this.getImageOffset (enu.Access));
						break;
					// Other kinds keep an empty Text, an empty type and the default image.
					default:
						break;
				}
				// ListViewItem already holds Text as sub-item 0, so the type lands at index 1 and
				// the line at index 2. initDisplay depends on this layout.
				this.SubItems.Add (type);
				this.SubItems.Add (this.Element.StartPoint.Line.ToString ());
			}

			/// <summary>
			/// Maps each access value to an icon block. Private and default share the private
			/// icons. Project, protected and project-or-protected share the protected icons. Any
			/// value not listed falls back to public.
			/// </summary>
			private imageIndexOffset getImageOffset (vsCMAccess access) {
				switch (access) {
					case vsCMAccess.vsCMAccessAssemblyOrFamily:
						return imageIndexOffset.Internal;
					case vsCMAccess.vsCMAccessPrivate:
					case vsCMAccess.vsCMAccessDefault:
						return imageIndexOffset.Private;
					case vsCMAccess.vsCMAccessProject:
					case vsCMAccess.vsCMAccessProtected:
					case vsCMAccess.vsCMAccessProjectOrProtected:
						return imageIndexOffset.Protected;
					case vsCMAccess.vsCMAccessPublic:
						return imageIndexOffset.Public;
					default:
						return imageIndexOffset.Public;
				}
			}

			public EnvDTE.CodeElement Element {
				get {
					return this.element;
				}
			}
			public string BaseElementName {
				get { 
					return this.baseElementName;
				}
			}
			
			public string CopyText {
				get { 
					return this.copyText;
				}
			}

			/// <summary>
			/// Used by Array.Sort. Compares FullName strings with string.CompareTo. Passing
			/// anything other than an Item throws ArgumentException.
			/// </summary>
			public int CompareTo(object obj) {
				if (!(obj is Item)) {
					throw new ArgumentException ("obj should be an Item");
				}
				EnvDTE.CodeElement ce = ((Item)(obj)).Element;
				return this.Element.FullName.CompareTo (ce.FullName);
			}

		}
		#endregion

		/// <summary>
		/// The complete, unfiltered rows. filter always starts from this array.
		/// </summary>
		private Item[] items;
		private EnvDTE.DTE applicationObject;
		/// <summary>
		/// The raw CodeElement list that items is built from, in the same order.
		/// </summary>
		private System.Collections.ArrayList codeElementsList;
		/// <summary>
		/// The next five fields are set by readProperties. copyPrototypeFormat and
		/// listViewPrototypeFormat are passed to each Item. visibleAccess and visibleElements
		/// decide which elements getCodeElements keeps. visibleColumns drives initDisplay.
		/// </summary>
		private PrototypeFormat copyPrototypeFormat;
		private PrototypeFormat listViewPrototypeFormat;
		private VisibleAccess visibleAccess;
		private ListViewColumns visibleColumns;
		private VisibleElements visibleElements;
		#endregion









		#region AUTOMATION ---------------------------------------


		/// <summary>
		/// Returns an empty list when there is no active document, or when it has no project item
		/// or no file code model, as with files that have no code model.
		/// </summary>
		private System.Collections.ArrayList getCodeElements () {
			System.Collections.ArrayList result = new System.Collections.ArrayList ();
			Document activeDocument = applicationObject.ActiveDocument;
			if (activeDocument != null) {
				ProjectItem activeProjectItem = activeDocument.ProjectItem;
				if (activeProjectItem != null) {
					FileCodeModel activeFileCodeModel = activeProjectItem.FileCodeModel;
					if (activeFileCodeModel != null) {
						CodeElements elements = activeFileCodeModel.CodeElements;
						if (elements != null) {
							foreach (CodeElement element in elements) {
								result.AddRange (getCodeElements (element));
							}
						}
					}
				}
			}
			return result;
		}

		// This method is called at initalization
		// to retrieve the code elements
		// from the active document
		private System.Collections.ArrayList getCodeElements (CodeElement baseElement) {
			// Namespaces, classes and interfaces are never added themselves. Only their members
			// are searched, at any depth.
			System.Collections.ArrayList result = new System.Collections.ArrayList ();
			switch (baseElement.Kind) {
				case EnvDTE.vsCMElement.vsCMElementNamespace :
					// namespace
					EnvDTE.CodeNamespace namespac = (EnvDTE.CodeNamespace)baseElement;
					foreach (CodeElement element in namespac.Members) {
						result.AddRange (getCodeElements (element));
					}
					break;
				case EnvDTE.vsCMElement.vsCMElementClass :
					// class
					EnvDTE.CodeClass clazz = (EnvDTE.CodeClass)baseElement;
					foreach (CodeElement element in clazz.Members) {
						result.AddRange (getCodeElements (element));
					}
					break;
				case EnvDTE.vsCMElement.vsCMElementInterface :
					// interface
					EnvDTE.CodeInterface inter = (EnvDTE.CodeInterface)baseElement;
					foreach (CodeElement element in inter.Members) {
						result.AddRange (getCodeElements (element));
					}
					break;
				case EnvDTE.vsCMElement.vsCMElementFunction :
					// function
					if((VisibleElements.Function == (this.visibleElements & VisibleElements.Function)) && (((int)this.visibleAccess & (int)((EnvDTE.CodeFunction)(baseElement)).Access) > 0)) {
						result.Add (baseElement);
					}
					break;
				case EnvDTE.vsCMElement.vsCMElementProperty :
					// property
					if((VisibleElements.Property == (this.visibleElements & VisibleElements.Property)) && (((int)this.visibleAccess & (int)((EnvDTE.CodeProperty)(baseElement)).Access) > 0)) {
						result.Add (baseElement);
					}
					break;
				case EnvDTE.vsCMElement.vsCMElementEvent :
					// event
					if((VisibleElements.Event == (this.visibleElements & VisibleElements.Event)) && (((int)this.visibleAccess & (int)((EnvDTE.CodeVariable)(baseElement)).Access) > 0)) {
						result.Add (baseElement);
					}
					break;
				case EnvDTE.vsCMElement.vsCMElementDelegate :
					// delegate
					if((VisibleElements.Delegate == (this.visibleElements & VisibleElements.Delegate)) && (((int)this.visibleAccess & (int)((EnvDTE.CodeDelegate)(baseElement)).Access) > 0)) {
						result.Add (baseElement);
					}
					break;
				case EnvDTE.vsCMElement.vsCMElementStruct :
					// struct
					if((VisibleElements.Structure == (this.visibleElements & VisibleElements.Structure)) && (((int)this.visibleAccess & (int)((EnvDTE.CodeStruct)(baseElement)).Access) > 0)) {
						// A struct's members are searched only when the struct itself passes the
						// kind and access check. A hidden struct hides everything inside it.
						result.Add (baseElement);
						EnvDTE.CodeStruct struc = (EnvDTE.CodeStruct)baseElement;
						foreach (CodeElement element in struc.Members) {
							result.AddRange (getCodeElements (element));
						}
					}
					break;
				case EnvDTE.vsCMElement.vsCMElementEnum :
					// enum
					if((VisibleElements.Enumeration == (this.visibleElements & VisibleElements.Enumeration)) && (((int)this.visibleAccess & (int)((EnvDTE.CodeEnum)(baseElement)).Access) > 0)) {
						// Enum members are not visited, so only the enum itself is listed.
						result.Add (baseElement);
					}
					break;
				default :
					break;
			}
			return result;
		}
		#endregion
	}
}
