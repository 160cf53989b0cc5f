/*
 * Wraps a barcode's type and content as a read-only COM-visible value and orders barcodes by
 * comparing their combined "type:content" strings.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveVel
{
   [ClassInterface(ClassInterfaceType.None)]
   [Guid("DFB1DA9A-5DFA-4C9E-ADAE-56C6CA84E715")]
   [ComSourceInterfaces(typeof(IEBarCode_Events))]
   [ComVisible(true)]
   public class EBarCode : IEBarCode, IComparable
    {
       private string mBarcodeType = "";
       private string mBarcodeContent = "";

       public string BarCodeType
       {
           get
           {
               return mBarcodeType;
           }
       }
       public string BarcodeContent
       {
           get
           {
               return mBarcodeContent;

           }
       }

       /// <summary>
       /// Internal, so only code in this assembly can create one; neither value changes afterwards.
       /// </summary>
       internal EBarCode(string iType, string iContent)
       {
           mBarcodeType = iType;
           mBarcodeContent = iContent;
       }

       public int CompareTo(object obj)
       {
        // Stays -1 when the comparison throws, for example when obj is null or not an EBarCode.
        int retCode = -1;
         try
         {
            EBarCode next = (EBarCode)obj;
            string nextCompareString = string.Format("{0}:{1}", next.BarCodeType , next.BarcodeContent);
            string curCompareString = string.Format("{0}:{1}", mBarcodeType, mBarcodeContent);
            // Compares with the current culture, so "QR:abc" sorts before "QR:abd".
            retCode =  curCompareString.CompareTo(nextCompareString);
         }
         catch
         {
         }

            return retCode;
       
       }



    }
}
