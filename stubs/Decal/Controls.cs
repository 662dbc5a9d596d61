// Stand-in for Decal's control wrappers (namespace Decal.Adapter.Wrappers), not Decal itself: controls that keep
// their state, fire the events the host's clicks stand for, and tell their state for the host's `show`.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Decal.Adapter.Wrappers
{
    public class ControlWrapper
    {
        public string Name { get; set; }

        public event EventHandler<ControlEventArgs> Click;

        public virtual void DoClick()
        {
            if (Click != null) Click(this, new ControlEventArgs(Name));
        }

        public virtual string State()
        {
            return "";
        }
    }

    public class ButtonWrapper : ControlWrapper
    {
        public int Background { get; set; }
        public int Image { get; private set; }
        public int PressedImage { get; private set; }
        public Color Matte { get; set; }

        public void SetImages(int image, int pressed)
        {
            Image = image;
            PressedImage = pressed;
        }

        public override string State()
        {
            return "background=" + Background + " image=" + Image + " pressed=" + PressedImage + " matte=" + Matte.Name;
        }
    }

    public class PushButtonWrapper : ControlWrapper
    {
    }

    public class CheckBoxWrapper : ControlWrapper
    {
        public bool Checked { get; set; }

        public event EventHandler<CheckBoxChangeEventArgs> Change;

        public override void DoClick()
        {
            Checked = !Checked;
            if (Change != null) Change(this, new CheckBoxChangeEventArgs(Name, Checked));
            base.DoClick();
        }

        public override string State()
        {
            return "checked=" + Checked;
        }
    }

    public class TextBoxWrapper : ControlWrapper
    {
        public TextBoxWrapper()
        {
            Text = "";
        }

        public string Text { get; set; }

        public override string State()
        {
            return "text=" + Text;
        }
    }

    public class NotebookWrapper : ControlWrapper
    {
        public int ActiveTab { get; set; }

        public event EventHandler<ControlEventArgs> Change;

        public override void DoClick()
        {
            if (Change != null) Change(this, new ControlEventArgs(Name));
        }

        public override string State()
        {
            return "tab=" + ActiveTab;
        }
    }

    // A cell: [0] its text or value, [1] its icon.
    public class ListColumn
    {
        private readonly object[] data = { "", null };

        public object this[int index]
        {
            get { return data[index]; }
            set { data[index] = value; }
        }

        public Color Color { get; set; }

        public override string ToString()
        {
            return data[0] + (data[1] == null ? "" : "|" + data[1]) + (Color.IsEmpty ? "" : " {" + Color.Name + "}");
        }
    }

    public class ListRow
    {
        private readonly ListColumn[] cells;

        public ListRow(int columns)
        {
            cells = Enumerable.Range(0, columns).Select(c => new ListColumn()).ToArray();
        }

        public ListColumn this[int column]
        {
            get { return cells[column]; }
        }

        public override string ToString()
        {
            return string.Join(" ; ", cells.Select(c => c.ToString()));
        }
    }

    public class ListWrapper : ControlWrapper
    {
        private readonly List<ListRow> rows = new List<ListRow>();

        public ListWrapper(int columns)
        {
            Columns = columns;
        }

        public int Columns { get; private set; }

        public int RowCount
        {
            get { return rows.Count; }
        }

        public ListRow this[int row]
        {
            get { return rows[row]; }
        }

        public event EventHandler<ListSelectEventArgs> Selected;

        public ListRow Insert(int row)
        {
            ListRow added = new ListRow(Columns);
            rows.Insert(row, added);
            return added;
        }

        public void Delete(int row)
        {
            rows.RemoveAt(row);
        }

        public void Pick(int row, int column)
        {
            if (Selected != null) Selected(this, new ListSelectEventArgs(Name, row, column));
        }

        public override string State()
        {
            return "rows=" + RowCount + string.Concat(rows.Select((r, i) => Environment.NewLine + "  " + i + ": " + r));
        }
    }
}
