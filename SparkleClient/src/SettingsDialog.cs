/*
 * Builds a settings form by reflection over the public fields of SparkleClientConfig, so a new
 * field shows up without changes here. Each field gets its name as a label and an input beside it
 * in a two-column table. OK writes every input back into the shared config object and saves it.
 * Cancel leaves the object untouched.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace SparkleClient
{
    /// <summary>Edits MainInterface.config: a text box per text setting, a check box per switch.</summary>
    public class SettingsDialog : Form
    {
        /// <summary>
        /// Keyed by field, so the OK handler can write values back without looking controls up by
        /// name.
        /// </summary>
        private Dictionary<FieldInfo, Control> inputs = new Dictionary<FieldInfo, Control>();

        public SettingsDialog()
        {
            SparkleClientConfig config = MainInterface.config;
            Text = "Einstellungen";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(10) };
            foreach (FieldInfo field in typeof(SparkleClientConfig).GetFields())
            {
                // Only bool gets a check box. Every other field is cast to string, so each
                // non-bool field must be a string or this cast throws InvalidCastException.
                Control input = field.FieldType == typeof(bool)
                    ? (Control)new CheckBox { Checked = (bool)field.GetValue(config) }
                    : new TextBox { Text = (string)field.GetValue(config), Width = 300 };
                input.Name = field.Name;
                inputs[field] = input;
                // The table fills row by row across its two columns, so each label lands beside
                // its input. OK and Cancel then share the last row.
                table.Controls.Add(new Label { Text = field.Name, AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add(input);
            }

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
            ok.Click += (sender, e) =>
            {
                foreach (KeyValuePair<FieldInfo, Control> input in inputs)
                {
                    // A check box contributes its boxed bool. Every other input contributes its
                    // Text, which matches the string fields.
                    input.Key.SetValue(config, input.Value is CheckBox ? (object)((CheckBox)input.Value).Checked : input.Value.Text);
                }
                // The values are already in the shared MainInterface.config instance, and Save
                // writes them all to the ini file.
                config.Save();
            };
            table.Controls.Add(ok);
            table.Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(table);
        }
    }
}
