using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ObbeRixCom
{
    /// <summary>
    /// Combo box of key:text pairs. Lista is "key:text;key:text;"; the combo shows the texts and
    /// Chave is the key of the chosen one. onSelClick reports the key whenever the choice changes,
    /// by the user or by setting Chave.
    /// </summary>
    public class eCombo : ComboBox
    {
        public delegate void onSelClickEventHandler(object Sender, string Chave);
        public event onSelClickEventHandler onSelClick;

        private string mLista = "";
        private readonly List<string> mChaves = new List<string>();

        public string Lista
        {
            get { return mLista; }
            set
            {
                mLista = value ?? "";
                mChaves.Clear();
                Items.Clear();
                foreach (string par in mLista.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int p = par.IndexOf(':');
                    mChaves.Add(p < 0 ? par : par.Substring(0, p));
                    Items.Add(p < 0 ? par : par.Substring(p + 1));
                }
            }
        }

        public string Chave
        {
            get { return SelectedIndex < 0 || SelectedIndex >= mChaves.Count ? "" : mChaves[SelectedIndex]; }
            set { SelectedIndex = mChaves.IndexOf(value ?? ""); }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            onSelClick?.Invoke(this, Chave);
        }
    }
}
