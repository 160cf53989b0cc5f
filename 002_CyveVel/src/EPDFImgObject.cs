/*
 * Holds an image's position, area, file extension and temporary file path, with setters internal
 * to the assembly. Bitmap loads the image from that file, and CompareTo orders objects by PosY,
 * then PosX.
 */
using System;

using Org.BouncyCastle.X509;
using System.Runtime.InteropServices;

namespace CyveVel
{
  [ClassInterface(ClassInterfaceType.None), ComSourceInterfaces(typeof(IEPDFPage_Events)), ComVisible(true), Guid("EF7B65D7-FD24-43E9-B56B-470634F8D939")]
  public class EPDFImgObject : IEPDFImgObject, IComparable
  {

    private double n_PosX = 0;
    public double PosX
    {
      get { return n_PosX; }
      internal set { n_PosX = value; }
    }

    private double n_PosY = 0;
    public double PosY
    {
      get { return n_PosY; }
      internal set { n_PosY = value; }
    }

    private double n_Area = 0;
    public double Area
    {
      get { return n_Area; }
      internal set { n_Area = value; }
    }

    private string n_FileExt;
    public string FileExtension
    {
      get { return n_FileExt; }
      internal set { n_FileExt = value; }
    }

    private string n_TempPath;
    internal string TempPath
    {
      get { return n_TempPath; }
      set { n_TempPath = value; }
    }

    /// <summary>
    /// Each read builds a new Bitmap from the file at TempPath, which the caller should dispose; it
    /// throws if TempPath is unset or unreadable.
    /// </summary>
    public System.Drawing.Bitmap Bitmap
    {
      get { return new System.Drawing.Bitmap(TempPath); }
    }

    /// <summary>
    /// PosY decides first and PosX only breaks ties, so (PosX 5, PosY 2) sorts before (PosX 1, PosY
    /// 3).
    /// </summary>
    public int CompareTo(object obj)
    {
      int result = 0;
      try
      {
        // Any other type throws here, and null throws on other.PosY below; both reach the catch.
        EPDFImgObject other = (EPDFImgObject)obj;

        //First compare positions
        if (this.PosY == other.PosY)
        {
          if (this.PosX > other.PosX)
          {
            result = 1;
          }
          else if (this.PosX < other.PosX)
          {
            result = -1;
          }
          else
          {
            result = 0;
          }
        }
        else
        {
          if (this.PosY > other.PosY)
          {
            result = 1;
          }
          else if (this.PosY < other.PosY)
          {
            result = -1;
          }
          else
          {
            result = 0;
          }
        }
      }
      catch (Exception)
      {
        // Callers see this only as a negative result, never as an exception.
        result = -10;
      }
      return result;
    }
  }
}
