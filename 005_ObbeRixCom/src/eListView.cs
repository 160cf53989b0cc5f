/*
 * Extends the WinForms ListView with columns addressed by key. AppendColumn records each column's
 * kind and value map in mColunas alongside the header. AddNewItem creates a row with an empty cell
 * per column, and setColumnValue/getColumnValue find the cell through Columns.IndexOfKey. Each
 * cell keeps the raw value in its Tag and the display text in Text. Header clicks sort by the
 * shown text when AllowSorting is on, and resizing widens the ColToFit column into the leftover
 * width.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ObbeRixCom
{
    public enum ColumnType { colString, colDateTime, colDefValues }

    /// <summary>
    /// Details list whose columns are reached by key. A colDefValues column shows the text of
    /// its "key:text;" list and keeps the key; a colDateTime column shows dates as
    /// "yyyy-MM-dd HH:mm". Each row's Name is the key given to AddNewItem.
    /// </summary>
    public class eListView : ListView
    {
        /// <summary>
        /// Per-column kind plus the key-to-text map parsed from DefValues.
        /// </summary>
        private class Coluna
        {
            public ColumnType Tipo;
            public Dictionary<string, string> Valores = new Dictionary<string, string>();
        }

        /// <summary>
        /// Keyed by the same column key passed to Columns.Add, so both lookups must agree.
        /// </summary>
        private readonly Dictionary<string, Coluna> mColunas = new Dictionary<string, Coluna>();
        private bool mAllowSorting = false;
        private bool mEnableInverte = false;
        /// <summary>
        /// -1 means no column has been sorted yet; together with mSortDesc it drives the
        /// ascending/descending toggle in OnColumnClick.
        /// </summary>
        private int mSortCol = -1;
        private bool mSortDesc = false;

        /// <summary>Key of the column that takes the width the others leave free.</summary>
        public string ColToFit { get; set; } = "";

        public bool AllowSorting
        {
            get { return mAllowSorting; }
            set { mAllowSorting = value; }
        }

        /// <summary>When set, the context menu offers to invert the checked rows.</summary>
        public bool EnableInverte
        {
            get { return mEnableInverte; }
            set
            {
                mEnableInverte = value;
                // Cleared first, so turning the option off also removes any menu set on the
                // control before.
                ContextMenuStrip = null;
                if (value)
                {
                    ContextMenuStrip = new ContextMenuStrip();
                    ContextMenuStrip.Items.Add("Inverter seleção", null, (s, e) => { foreach (ListViewItem it in Items) it.Checked = !it.Checked; });
                }
            }
        }

        public eListView()
        {
            View = View.Details;
            FullRowSelect = true;
        }

        public void AppendColumn(string Key, string Caption, int Width, HorizontalAlignment Align, ColumnType Tipo, int ImageIndex, string DefValues)
        {
            Coluna col = new Coluna { Tipo = Tipo };
            // Pairs without a colon are skipped; a repeated key keeps the last text.
            foreach (string par in (DefValues ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int p = par.IndexOf(':');
                if (p >= 0) { col.Valores[par.Substring(0, p)] = par.Substring(p + 1); }
            }
            mColunas[Key] = col;
            Columns.Add(Key, Caption, Width, Align, ImageIndex);
        }

        public void ClearItems()
        {
            Items.Clear();
        }

        /// <summary>Adds a row keyed Key, with an empty cell per column, and returns its index.</summary>
        public int AddNewItem(string Key, bool Selecciona = true)
        {
            ListViewItem it = new ListViewItem { Name = Key };
            // Starts at 1 because a new ListViewItem already owns the subitem of the first column.
            for (int i = 1; i < Columns.Count; i++) { it.SubItems.Add(""); }
            // Empty Tags let getColumnValue return "" for cells never set.
            foreach (ListViewItem.ListViewSubItem si in it.SubItems) { si.Tag = ""; }
            Items.Add(it);
            if (Selecciona) { setSelectedItem(it.Index); }
            return it.Index;
        }

        public void setColumnValue(int Row, string Key, object Value)
        {
            Coluna col = mColunas[Key];
            string chave = Value == null || Value is DBNull ? "" : Value.ToString();
            string texto = chave;
            if (col.Tipo == ColumnType.colDateTime && Value is DateTime) { texto = ((DateTime)Value).ToString("yyyy-MM-dd HH:mm"); }
            // E.g. DefValues "1:Sim;0:Não" and Value 1 give Tag "1" and text "Sim"; a key missing
            // from the map shows as itself.
            if (col.Tipo == ColumnType.colDefValues && col.Valores.ContainsKey(chave)) { texto = col.Valores[chave]; }
            ListViewItem.ListViewSubItem si = Items[Row].SubItems[Columns.IndexOfKey(Key)];
            si.Text = texto;
            si.Tag = chave;
        }

        /// <summary>The stored value of the cell when Chave is true, else the text shown.</summary>
        public string getColumnValue(int Row, string Key, bool Chave)
        {
            ListViewItem.ListViewSubItem si = Items[Row].SubItems[Columns.IndexOfKey(Key)];
            return Chave ? (si.Tag ?? "").ToString() : si.Text;
        }

        public void setSelectedItem(int Row)
        {
            SelectedItems.Clear();
            Items[Row].Selected = true;
            Items[Row].Focused = true;
            Items[Row].EnsureVisible();
        }

        public int getCheckedCount()
        {
            return CheckedItems.Count;
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            if (!mAllowSorting) { return; }
            // Clicking the sorted column again flips the direction; a different column starts
            // ascending.
            mSortDesc = mSortCol == e.Column && !mSortDesc;
            mSortCol = e.Column;
            // Copied to locals so the comparer keeps this click's column and direction.
            int c = e.Column;
            bool desc = mSortDesc;
            ListViewItemSorter = Comparer<ListViewItem>.Create((a, b) =>
            {
                // Compares the displayed text, so numbers sort as text ("10" before "9"), while
                // dates shown as yyyy-MM-dd HH:mm sort correctly.
                int r = string.Compare(a.SubItems[c].Text, b.SubItems[c].Text, StringComparison.CurrentCulture);
                return desc ? -r : r;
            }) as System.Collections.IComparer;
            Sort();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            int i = Columns.IndexOfKey(ColToFit ?? "");
            if (i < 0) { return; }
            int livre = ClientSize.Width;
            foreach (ColumnHeader ch in Columns) { if (ch.Index != i) { livre -= ch.Width; } }
            // Only applied when space is left; an unknown ColToFit key has already returned.
            if (livre > 0) { Columns[i].Width = livre; }
        }
    }
}
