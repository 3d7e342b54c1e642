/*
 * Builds the settings dialog by reflection: the secure ApiKey field comes first, then each general
 * setting in generalFields, each with a label and an editor chosen by the field's type. fields()
 * gives the one order that both building and saving walk. save() finds each editor again by the
 * field's name, so that name links the two. Only OK writes values back, straight into the objects
 * that options holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MemoQ.MTInterfaces;
using DSTransPlugin.Helper;

namespace DSTransPlugin
{
	/// <summary>
	/// The options dialog, built in code: a row a setting, its editor named after the setting's
	/// field. OK writes the values back into the options; Cancel leaves them as they were.
	/// </summary>
	public class FlyMTOptionsForm : Form
	{
		/// <summary>
		/// Each name must be a public field of DSMTGeneralSettings, since GetField gives null for
		/// any other and building the form then fails. The same name is the label's text key, and a
		/// key missing from LocalizationHelper's table shows as the raw name.
		/// </summary>
		private static readonly string[] generalFields = { "Endpoint", "Model", "Temperature", "Prompt", "FormattingAndTagUsage", "NormalizeWhitespaceAroundTags", "EnableStatsAndLog", "DataDir", "EnableCustomRequestLimit", "MaxRequestsHold", "MaxRequestsPerWindow", "WindowSizeMs", "RequestSmoothness", "FailedTimeoutMs", "RetryWaitingMs", "NumberOfRetries", "FailedTimeoutSec" };

		/// <summary>
		/// No copy is made: save() sets fields on the very objects this holds, so the caller sees
		/// OK's changes through them.
		/// </summary>
		private readonly DSMTOptions options;

		private readonly TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true };

		/// <summary>
		/// The texts follow the UI language of the environment that LocalizationHelper was given.
		/// </summary>
		public FlyMTOptionsForm(IEnvironment environment, DSMTOptions options)
		{
			this.options = options;
			Text = LocalizationHelper.Instance.GetResourceString("OptionsTitle");
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			foreach (var (target, field) in fields())
			{
				table.Controls.Add(new Label { Text = LocalizationHelper.Instance.GetResourceString(field.Name), AutoSize = true, Anchor = AnchorStyles.Left });
				Control editor = createEditor(field.FieldType, field.GetValue(target), field.Name == "Prompt");
				editor.Name = field.Name;
				table.Controls.Add(editor);
			}
			Button ok = new Button { Text = LocalizationHelper.Instance.GetResourceString("OK"), DialogResult = DialogResult.OK };
			Button cancel = new Button { Text = LocalizationHelper.Instance.GetResourceString("Cancel"), DialogResult = DialogResult.Cancel };
			ok.Click += (sender, e) => save();
			// ApiKey fills row 0 and the 17 general settings fill rows 1 to 17, so the buttons go
			// to column 1 of row 18, under the editors.
			table.Controls.Add(new FlowLayoutPanel { AutoSize = true, Controls = { ok, cancel } }, 1, generalFields.Length + 1);
			AcceptButton = ok;
			CancelButton = cancel;
			Controls.Add(table);
			((TextBox)table.Controls["ApiKey"]).UseSystemPasswordChar = true;
		}

		private IEnumerable<(object Target, FieldInfo Field)> fields()
		{
			yield return (options.SecureSettings, typeof(DSMTSecureSetting).GetField("ApiKey"));
			foreach (string name in generalFields)
			{
				yield return (options.GeneralSettings, typeof(DSMTGeneralSettings).GetField(name));
			}
		}

		/// <summary>
		/// bool, enum and string have editors of their own, and every other type gets a
		/// NumericUpDown, so such a field must convert to decimal. A double shows two decimals and
		/// steps by 0.1; the rest step by whole numbers.
		/// </summary>
		private static Control createEditor(Type type, object value, bool multiline)
		{
			if (type == typeof(bool))
			{
				return new CheckBox { Checked = (bool)value };
			}
			if (type.IsEnum)
			{
				ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 400 };
				combo.Items.AddRange(Enum.GetNames(type).Select(LocalizationHelper.Instance.GetResourceString).ToArray());
				// Enum.GetValues and Enum.GetNames list members in the same order, so item i is
				// member i; OnlyFormatting, for one, selects item 1, and save() maps the index
				// back through that order.
				combo.SelectedIndex = Array.IndexOf(Enum.GetValues(type), value);
				return combo;
			}
			if (type == typeof(string))
			{
				return new TextBox { Text = (string)value, Width = 400, Multiline = multiline, AcceptsReturn = multiline, Height = multiline ? 80 : 20, ScrollBars = ScrollBars.Vertical };
			}
			bool fraction = type == typeof(double);
			return new NumericUpDown { DecimalPlaces = fraction ? 2 : 0, Increment = fraction ? 0.1m : 1, Maximum = int.MaxValue, Value = Convert.ToDecimal(value) };
		}

		private void save()
		{
			foreach (var (target, field) in fields())
			{
				Control editor = table.Controls[field.Name];
				switch (editor)
				{
					case CheckBox check:
						field.SetValue(target, check.Checked);
						break;
					case ComboBox combo:
						field.SetValue(target, Enum.GetValues(field.FieldType).GetValue(combo.SelectedIndex));
						break;
					case NumericUpDown number:
						// NumericUpDown holds a decimal, so it is converted to the field's own
						// type, such as 0.3m to the double 0.3 or 90000m to an int.
						field.SetValue(target, Convert.ChangeType(number.Value, field.FieldType));
						break;
					default:
						field.SetValue(target, editor.Text);
						break;
				}
			}
		}
	}
}
