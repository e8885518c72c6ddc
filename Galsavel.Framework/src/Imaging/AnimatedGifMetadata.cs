/*
 * Names the values read from GIF metadata: frame disposal methods, extension block labels,
 * single-bit masks for the graphics control, image descriptor and logical screen flag bytes, and
 * the format version, plus a parameterless callback delegate.
 */
using System.Drawing;

namespace Galsavel.Framework.Imaging
{
  public enum GifDisposalMethod : int
  {
    None = 0,
    DoNotDispose = 1,
    RestoreBackground = 2,
    RestorePrevious = 3,
    DontCare = 65535
  }

  public enum GifExtensionType : int
  {
    Graphics = 0xf9,
    PlainText = 1,
    Application = 0xff,
    Comment = 0xfe
  }

  public enum GifGraphicsControlFlags : int
  {
    TransparentColor = 1,
    UserInput = 2
  }

  public enum GifImageFlags : int
  {
    LocalColorTable = 0x80,
    Interlaced = 0x40,
    Sorted = 0x20
  }

  public enum GifScreenFlags : int
  {
    GlobalColorTable = 0x80,
    Sorted = 8
  }

  public enum GifVersion : int
  {
    GIF89a = 0,
    GIF87a = 1
  }

  public delegate void IdleDelegate();
}
