namespace Galsavel.Framework.IO
{
  /// <summary>
  /// Represents the type of log messages to be used.
  /// </summary>
  public enum LogType : int
  {
    None = 0,
    Warning = 1,
    Error = 2
  }
}
