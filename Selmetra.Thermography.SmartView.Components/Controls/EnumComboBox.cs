using System;
using System.Linq;
using System.Windows.Forms;
using Selmetra.Thermography.IRAccess.Language;

namespace Selmetra.Thermography.SmartView.Components
{
    /// <summary>
    /// A drop-down list of the values of an enum (EnumeratedType), each shown by its phrase in the
    /// language table (the value's name when there is none). SelectedValue is the chosen value, as a
    /// value of EnumeratedType; a value of another enum selects the entry with the same number, so
    /// one unit enum can be shown through another.
    /// </summary>
    public class EnumComboBox : ComboBox
    {
        private Type enumeratedType;

        /// <summary>Raised when another value is chosen (by the user or through SelectedValue).</summary>
        public new event EventHandler SelectedValueChanged;

        public EnumComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        private class Entry
        {
            public long Number;
            public object Value;
            public string Text;
            public override string ToString() { return Text; }
        }

        /// <summary>Setting it lists every value of the enum again, in declaration order.</summary>
        public Type EnumeratedType
        {
            get { return enumeratedType; }
            set
            {
                enumeratedType = value;
                BeginUpdate();
                Items.Clear();
                if (value != null && value.IsEnum)
                {
                    foreach (string name in Enum.GetNames(value))
                    {
                        object enumValue = Enum.Parse(value, name);
                        Items.Add(new Entry { Number = Convert.ToInt64(enumValue), Value = enumValue, Text = LanguageLookup.GetString(name) ?? name });
                    }
                }
                EndUpdate();
            }
        }

        /// <summary>The chosen value (null when none is); setting a value that is not listed chooses none.</summary>
        public new object SelectedValue
        {
            get
            {
                Entry entry = SelectedItem as Entry;
                return entry != null ? entry.Value : null;
            }
            set
            {
                int index = -1;
                if (value != null)
                {
                    long number = Convert.ToInt64(value);
                    index = Items.Cast<Entry>().ToList().FindIndex(e => e.Number == number);
                }
                SelectedIndex = index;
            }
        }

        /// <summary>Takes the value (by number) off the list.</summary>
        public void RemoveValue(object value)
        {
            long number = Convert.ToInt64(value);
            Entry entry = Items.Cast<Entry>().FirstOrDefault(e => e.Number == number);
            if (entry != null)
                Items.Remove(entry);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectedValueChanged?.Invoke(this, e);
        }
    }
}
