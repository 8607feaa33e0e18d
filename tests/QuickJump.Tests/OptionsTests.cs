/*
 * Checks the add-in's options page against the registry and its property editors. Defaults load
 * when the page key has no values, and edits made through the properties object are written on
 * OnOK and read back by a new page. Every property is edited with Design.FlagsEditor as a
 * drop-down checked list, driven here by a fake editor service. Class registration adds a Control
 * subkey, and unregistration removes it together with CodeBase.
 */
namespace SeldeVex.QuickJump.Tests
{
	using System;
	using System.ComponentModel;
	using System.Drawing.Design;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;
	using Microsoft.Win32;
	using Xunit;

	public class OptionsTests
	{
		[Fact]
		public void PageLoadsDefaultsAndSavesOnOK()
		{
			// The key is emptied so that GetProperties has to fall back to the defaults.
			Registry.LocalMachine.DeleteSubKeyTree(Samples.PageKey, false);
			Registry.LocalMachine.CreateSubKey(Samples.PageKey).Close();
			object values = null;
			new QuickJumpOptionPage().GetProperties(ref values);
			QuickJumpProperties properties = (QuickJumpProperties)values;
			Assert.Equal(PrototypeFormat.ClassName, properties.CopyPrototypeFormat);
			// Defaults that combine several flags are compared as raw values.
			Assert.Equal((PrototypeFormat)0x1BC, properties.ListViewPrototypeFormat);
			Assert.Equal((VisibleAccess)0x7F, properties.VisibleAccess);
			Assert.Equal(ListViewColumns.Line | ListViewColumns.Type, properties.VisibleColumns);
			Assert.Equal((VisibleElements)0x3F, properties.VisibleElements);

			// A second page instance: edits reach the registry only through its OnOK.
			QuickJumpOptionPage page = new QuickJumpOptionPage();
			page.GetProperties(ref values);
			properties = (QuickJumpProperties)values;
			properties.CopyPrototypeFormat = PrototypeFormat.FullName;
			properties.ListViewPrototypeFormat = PrototypeFormat.ParamNames;
			properties.VisibleAccess = VisibleAccess.Private;
			properties.VisibleColumns = ListViewColumns.Type;
			properties.VisibleElements = VisibleElements.Event;
			page.OnOK();

			// A third, fresh page proves the values were read back from the registry, not kept by
			// an instance.
			new QuickJumpOptionPage().GetProperties(ref values);
			properties = (QuickJumpProperties)values;
			Assert.Equal(PrototypeFormat.FullName, properties.CopyPrototypeFormat);
			Assert.Equal(PrototypeFormat.ParamNames, properties.ListViewPrototypeFormat);
			Assert.Equal(VisibleAccess.Private, properties.VisibleAccess);
			Assert.Equal(ListViewColumns.Type, properties.VisibleColumns);
			Assert.Equal(VisibleElements.Event, properties.VisibleElements);
		}

		[Fact]
		public void EachSettingIsEditedAsCheckedFlags()
		{
			QuickJumpProperties properties = new QuickJumpProperties();
			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(properties))
				Assert.IsType<Design.FlagsEditor>(property.GetEditor(typeof(UITypeEditor)));

			UITypeEditor editor = (UITypeEditor)TypeDescriptor.GetProperties(properties)["VisibleElements"].GetEditor(typeof(UITypeEditor));
			Assert.Equal(UITypeEditorEditStyle.DropDown, editor.GetEditStyle(null));
			DropDown dropDown = new DropDown();
			// The fake service unchecks Function and checks Delegate, so Function|Event comes back
			// as Event|Delegate.
			object value = editor.EditValue(null, dropDown, VisibleElements.Function | VisibleElements.Event);
			Assert.Equal(new[] { "Function", "Event" }, dropDown.Checked);
			Assert.Equal("Show the code delegate element.", dropDown.Description);
			Assert.Equal(VisibleElements.Event | VisibleElements.Delegate, value);
		}

		// The property grid's drop-down service: in the list, unchecks Function and checks Delegate.
		private class DropDown : IServiceProvider, IWindowsFormsEditorService
		{
			public string[] Checked;
			public string Description;

			public object GetService(Type serviceType)
			{
				// Any requested service type returns this object, so the editor finds
				// IWindowsFormsEditorService here.
				return this;
			}

			public void DropDownControl(Control control)
			{
				// Relies on the editor's control order: the checked list first, then the
				// description control.
				CheckedListBox list = (CheckedListBox)control.Controls[0];
				this.Checked = new string[list.CheckedItems.Count];
				list.CheckedItems.CopyTo(this.Checked, 0);
				// Unchecking item 0 removes Function, as the asserted result shows.
				list.SetItemChecked(0, false);
				list.SelectedItem = "Delegate";
				list.SetItemChecked(list.SelectedIndex, true);
				// Read after selecting Delegate, so the description follows the selected item.
				this.Description = control.Controls[1].Text;
			}

			public void CloseDropDown()
			{
			}

			public DialogResult ShowDialog(Form dialog)
			{
				return DialogResult.None;
			}
		}

		[Fact]
		public void RegistrationMarksThePageAsAControl()
		{
			string key = @"CLSID\{463D7D30-3721-4E6C-8AAC-D409C904D90C}";
			Registry.ClassesRoot.DeleteSubKeyTree(key, false);
			// The CLSID key is recreated empty so the register function starts from a bare key.
			Registry.ClassesRoot.CreateSubKey(key).Close();
			QuickJumpOptionPage.RegisterClass(@"HKEY_CLASSES_ROOT\" + key);
			Assert.NotNull(Registry.ClassesRoot.OpenSubKey(key + @"\Control"));

			// Unregistering must remove Control and CodeBase, yet leave the CLSID key itself in
			// place.
			Registry.ClassesRoot.CreateSubKey(key + @"\CodeBase").Close();
			QuickJumpOptionPage.UnregisterClass(@"HKEY_CLASSES_ROOT\" + key);
			Assert.Null(Registry.ClassesRoot.OpenSubKey(key + @"\Control"));
			Assert.Null(Registry.ClassesRoot.OpenSubKey(key + @"\CodeBase"));
			Assert.NotNull(Registry.ClassesRoot.OpenSubKey(key));
		}
	}
}
