/*
 * Edits a flags enum value in a drop-down of check boxes, one per enum name, with a label below
 * that shows the selected name's Description. The checks start from the bits set in the current
 * value, and once the drop-down closes, the OR of the checked names becomes the new value.
 */
namespace SeldeVex.QuickJump.Design
{
	using System;
	using System.ComponentModel;
	using System.Drawing.Design;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;

	// Edits a [Flags] enum property as a drop-down checked list of its members.
	public class FlagsEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			Type type = value.GetType();
			int current = Convert.ToInt32(value);

			CheckedListBox list = new CheckedListBox();
			list.CheckOnClick = true;
			list.Dock = DockStyle.Fill;
			Label description = new Label();
			description.Dock = DockStyle.Bottom;
			description.Height = 40;
			foreach (string name in Enum.GetNames(type))
			{
				int flag = Convert.ToInt32(Enum.Parse(type, name));
				// A name is checked only when all of its bits are set: a combined member of 3
				// needs both bits 1 and 2, and a zero member is always checked.
				list.Items.Add(name, (current & flag) == flag);
			}
			list.SelectedIndexChanged += delegate
			{
				DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(
					type.GetField((string)list.SelectedItem, BindingFlags.Public | BindingFlags.Static), typeof(DescriptionAttribute));
				description.Text = (attribute != null) ? attribute.Description : "";
			};
			Panel panel = new Panel();
			panel.Controls.AddRange(new Control[] { list, description });
			// Blocks until the drop-down closes, so the checked items read below are the final
			// choice.
			service.DropDownControl(panel);

			int result = 0;
			foreach (string name in list.CheckedItems)
				result |= Convert.ToInt32(Enum.Parse(type, name));
			return Enum.ToObject(type, result);
		}
	}
}
