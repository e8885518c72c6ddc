/*
 * Writes an item to the console, then appends it as UTF-16 with a #timestamp# prefix to the file
 * named by the DebugLog app setting, else DebugLog.txt at the web root; any failure, such as no
 * current HttpContext, is silently ignored.
 */
using System;
using System.Text;
using System.Web;
using System.IO;
using System.Configuration;

public class DebugLog
{
	public static bool Disabled = false;

	public static void Log(object AItem)
	{
		if (Disabled)
			return;
		try
		{
			System.Console.WriteLine(AItem);
			string OFileName;
			if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["DebugLog"]))
				OFileName = ConfigurationManager.AppSettings["DebugLog"];
			else
				OFileName = System.IO.Path.Combine(System.Web.HttpContext.Current.Server.MapPath("/"), "DebugLog.txt");
			StreamWriter OWriter = new StreamWriter(OFileName, true, System.Text.Encoding.Unicode);
			OWriter.Write("#" + DateTime.Now.ToString() + "# ");
			OWriter.WriteLine(AItem);
			OWriter.Flush();
			OWriter.Close();
		}
		catch
		{
			return;
		}
	}
}
