namespace SeldeVex.QuickJump.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using DevEnv;
	using EnvDTE;
	using Microsoft.VisualStudio.CommandBars;
	using Xunit;

	public class JobTests
	{
		private const string Command = "SeldeVex.QuickJump.QuickJump";

		[Fact]
		public void ConnectingAddsTheCommandBoundToAltG()
		{
			Dte dte = new Dte(Samples.File);
			Samples.Connect(dte);
			// A second connect is deliberate: after it the binding must still be exactly the
			// single string below.
			Samples.Connect(dte);
			Assert.Equal("Text Editor::Alt+G", dte.Commands.Item(Command, -1).Bindings);
		}

		[Fact]
		public void UISetupPutsOnePelrerexPopupInTheToolsMenu()
		{
			Dte dte = new Dte(Samples.File);
			Samples.Connect(dte);
			// Two connects must still leave exactly one PELREREX popup, so repeated UI setup must
			// not add a duplicate.
			Samples.Connect(dte);
			CommandBar tools = ((_CommandBars)dte.CommandBars)["Tools"];
			Assert.Equal(new[] { "PELREREX" }, captions(tools));
			// Every control in Tools is cast to a popup; a plain button here would throw
			// InvalidCastException.
			foreach (CommandBarControl popup in tools.Controls)
				Assert.Equal(new[] { "QuickJump" }, captions(((CommandBarPopup)popup).CommandBar));
		}

		private static List<string> captions(CommandBar bar)
		{
			List<string> result = new List<string>();
			foreach (CommandBarControl control in bar.Controls)
				result.Add(control.Caption);
			return result;
		}

		[Fact]
		public void CommandIsEnabledOnlyForAFileWithCodeElements()
		{
			// Only the sample file, which has code elements, gets Enabled; no file and a
			// comment-only file get Supported alone.
			Assert.Equal(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled, status(Samples.File));
			Assert.Equal(vsCommandStatus.vsCommandStatusSupported, status(null));
			Assert.Equal(vsCommandStatus.vsCommandStatusSupported, status(Samples.Write("Empty.cs", "// nothing here")));
		}

		private static vsCommandStatus status(string file)
		{
			vsCommandStatus status = 0;
			object text = null;
			// A fresh Dte and connection per call, so the status reflects only the given file.
			Samples.Connect(new Dte(file)).QueryStatus(Command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
			return status;
		}

		[Fact]
		public void OKMovesTheCaretToTheChosenElementAndCancelLeavesIt()
		{
			Dte dte = new Dte(Samples.File);
			IDTCommandTarget addIn = Samples.Connect(dte);
			Samples.Jump(addIn, form => {
				Samples.Field<TextBox>(form, "textBoxCodeElementName").Text = "circle ar";
				Samples.Raise(form, "OnKeyDown", new KeyEventArgs(Keys.Enter));
			});
			Assert.Equal(18, dte.ActiveDocument.CaretLine);
			Samples.Jump(addIn, form => {
				Samples.Field<TextBox>(form, "textBoxCodeElementName").Text = "reset";
				Samples.Raise(Samples.Field<ListView>(form, "listViewCodeElements"), "OnDoubleClick", EventArgs.Empty);
			});
			Assert.Equal(19, dte.ActiveDocument.CaretLine);
			Samples.Jump(addIn, form => {
				Samples.Field<TextBox>(form, "textBoxCodeElementName").Text = "area";
				Samples.Raise(form, "OnKeyDown", new KeyEventArgs(Keys.Escape));
			});
			Assert.Equal(19, dte.ActiveDocument.CaretLine);
		}

		[Fact]
		public void ListShowsTheVisibleElementsInTheListFormat()
		{
			Samples.Jump(Samples.Connect(new Dte(Samples.File)), form => {
				// With the defaults, all eleven elements below are listed, sorted here for a
				// stable comparison; the field Width is not among them.
				Assert.Equal(new[] {
					"double Circle.Area()", "double Circle.Radius", "double IShape.Area()", "int Circle.Count(int a, string b)",
					"int Size.Grow(int by)", "Shapes.Color", "Shapes.Size", "System.EventHandler Circle.Moved",
					"void Changed(object sender, int count = 0)", "void Circle.Draw()", "void Circle.reset(string reason = \"none\")" },
					Samples.Texts(form).OrderBy(t => t));
				ListView list = Samples.Field<ListView>(form, "listViewCodeElements");
				Assert.Equal(new[] { "Element", "Type", "Line" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
				ListViewItem area = list.Items.Cast<ListViewItem>().First(i => i.Text == "double Circle.Area()");
				// SubItems[1] is the Type column and SubItems[2] the Line column, in the column
				// order asserted above.
				Assert.Equal(new[] { "Func", "18" }, new[] { area.SubItems[1].Text, area.SubItems[2].Text });
				form.Close();
			});
			// Only functions, structs and enums that are public, shown by parameter names, with
			// only the Type column besides the element.
			Samples.Jump(Samples.Connect(new Dte(Samples.File),
				"VisibleElements", (int)(VisibleElements.Function | VisibleElements.Structure | VisibleElements.Enumeration),
				"VisibleAccess", (int)VisibleAccess.Public, "ListViewPrototypeFormat", (int)PrototypeFormat.ParamNames,
				"VisibleColumns", (int)ListViewColumns.Type), form => {
				// ParamNames drops return types and class names from functions, while the struct
				// and enum keep their namespace.
				Assert.Equal(new[] { "Area()", "Grow(by)", "Shapes.Color", "Shapes.Size" }, Samples.Texts(form).OrderBy(t => t));
				Assert.Equal(new[] { "Element", "Type" }, Samples.Field<ListView>(form, "listViewCodeElements").Columns.Cast<ColumnHeader>().Select(c => c.Text));
				form.Close();
			});
		}

		[Fact]
		public void SearchAndObjectFilterTheList()
		{
			Samples.Jump(Samples.Connect(new Dte(Samples.File)), form => {
				TextBox search = Samples.Field<TextBox>(form, "textBoxCodeElementName");
				ComboBox objects = Samples.Field<ComboBox>(form, "comboBoxObjects");
				ListView list = Samples.Field<ListView>(form, "listViewCodeElements");
				// Matching ignores case, and each word must match: "CIRCLE ar" leaves only
				// Circle.Area.
				search.Text = "CIRCLE ar";
				Assert.Equal(new[] { "double Circle.Area()" }, Samples.Texts(form));
				search.Text = "area";
				// "area" matches Circle.Area and IShape.Area, and the first one is selected.
				Assert.Equal(2, list.Items.Count);
				Assert.Equal("double Circle.Area()", list.SelectedItems[0].Text);
				search.Text = "zzz";
				Assert.Empty(Samples.Texts(form));

				Assert.Equal("All", objects.Items[0]);
				search.Text = "";
				// Setting SelectedItem in code does not raise SelectionChangeCommitted, so the
				// handler is raised by hand.
				objects.SelectedItem = "Circle";
				Samples.Raise(objects, "OnSelectionChangeCommitted", EventArgs.Empty);
				// Circle's six members are Moved, Radius, Area, reset, Count and Draw.
				Assert.Equal(6, list.Items.Count);
				Assert.All(Samples.Texts(form), t => Assert.Contains("Circle.", t));
				// Search and object filter combine: within Circle, "ar" matches only Area.
				search.Text = "ar";
				Assert.Equal(new[] { "double Circle.Area()" }, Samples.Texts(form));
				form.Close();
			});
		}

		[Fact]
		public void ArrowsWrapAroundAndTheStatusBarFollows()
		{
			Samples.Jump(Samples.Connect(new Dte(Samples.File)), form => {
				Samples.Field<TextBox>(form, "textBoxCodeElementName").Text = "area";
				// With two matches and the first selected, Up wraps to the last one.
				Samples.Raise(form, "OnKeyDown", new KeyEventArgs(Keys.Up));
				// The count panel text includes a trailing space.
				Assert.Equal("2/2 ", Samples.Field<StatusBarPanel>(form, "statusBarPanelCount").Text);
				Assert.Equal("IShape.Area", Samples.Field<StatusBarPanel>(form, "statusBarPanelCode").Text);
				// Down from the last match wraps back to the first.
				Samples.Raise(form, "OnKeyDown", new KeyEventArgs(Keys.Down));
				Assert.Equal("1/2 ", Samples.Field<StatusBarPanel>(form, "statusBarPanelCount").Text);
				Assert.Equal("Circle.Area", Samples.Field<StatusBarPanel>(form, "statusBarPanelCode").Text);
				form.Close();
			});
		}

		[Fact]
		public void CopyPutsEachListedPrototypeOnTheClipboard()
		{
			Samples.Jump(Samples.Connect(new Dte(Samples.File),
				"CopyPrototypeFormat", (int)(PrototypeFormat.FullName | PrototypeFormat.ParamTypes | PrototypeFormat.PrototypeType)), form => {
				Samples.Field<TextBox>(form, "textBoxCodeElementName").Text = "area";
				Samples.Raise(Samples.Field<ToolBar>(form, "toolBar"), "OnButtonClick",
					new ToolBarButtonClickEventArgs(Samples.Field<ToolBarButton>(form, "toolBarButtonCopy")));
				// Each listed prototype goes on its own line, including a newline after the last
				// one.
				Assert.Equal("double Shapes.Circle.Area()" + Environment.NewLine + "double Shapes.IShape.Area()" + Environment.NewLine, Clipboard.GetText());
				form.Close();
			});
		}

		[Fact]
		public void SettingsRebuildTheListWithTheSavedOptions()
		{
			Samples.Jump(Samples.Connect(new Dte(Samples.File)), form => {
				// Registered before the click, because the modal Options dialog blocks the click
				// until it closes.
				Samples.WhenOpen("Options", options => {
					// The page's property grid is reached through the first tab of the dialog's
					// TabControl.
					Control page = ((TabControl)options.Controls[0]).TabPages[0].Controls[0];
					((QuickJumpProperties)Samples.Field<PropertyGrid>(page, "propertyGrid1").SelectedObject).VisibleColumns = ListViewColumns.Line;
					((Button)options.AcceptButton).PerformClick();
				});
				Samples.Raise(Samples.Field<ToolBar>(form, "toolBar"), "OnButtonClick",
					new ToolBarButtonClickEventArgs(Samples.Field<ToolBarButton>(form, "toolBarButtonSettings")));
				ListView list = Samples.Field<ListView>(form, "listViewCodeElements");
				// After OK the list is rebuilt with only the Line column, which therefore moves to
				// SubItems[1].
				Assert.Equal(new[] { "Element", "Line" }, list.Columns.Cast<ColumnHeader>().Select(c => c.Text));
				Assert.Equal("18", list.Items.Cast<ListViewItem>().First(i => i.Text == "double Circle.Area()").SubItems[1].Text);
				form.Close();
			});
		}
	}
}
