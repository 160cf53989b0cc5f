using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using ZXing;

namespace CyveVel
{
    /// <summary>
    /// The barcodes of a document: read with ZXing.Net from its page images, sorted, each once.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [Guid("A4BFCDE3-1692-4BA6-B020-4A8EE32B28C5")]
    public class EBarCodeProcessor
    {
        private readonly List<EBarCode> mCodes = new List<EBarCode>();

        public int Count { get { return mCodes.Count; } }

        public EBarCode GetBarCode(int Idx)
        {
            return mCodes[Idx];
        }

        /// <summary>
        /// QR codes only, or, with tentaOutros ("try the others"), every format ZXing knows,
        /// looked for harder.
        /// </summary>
        internal void Process(IEnumerable<string> pageFiles, bool tentaOutros)
        {
            mCodes.Clear();
            BarcodeReader reader = new BarcodeReader { AutoRotate = true };
            reader.Options.TryHarder = tentaOutros;
            if (!tentaOutros) reader.Options.PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE };
            HashSet<string> seen = new HashSet<string>();
            foreach (string file in pageFiles)
            {
                using (Bitmap b = new Bitmap(file))
                {
                    Result[] results = reader.DecodeMultiple(b);
                    if (results == null) continue;
                    foreach (Result r in results)
                    {
                        if (seen.Add(r.BarcodeFormat + ":" + r.Text)) mCodes.Add(new EBarCode(r.BarcodeFormat.ToString(), r.Text));
                    }
                }
            }
            mCodes.Sort();
        }
    }
}
