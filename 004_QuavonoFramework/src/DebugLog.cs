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
			string FFileName;
			if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["DebugLog"]))
				FFileName = ConfigurationManager.AppSettings["DebugLog"];
			else
				FFileName = System.IO.Path.Combine(System.Web.HttpContext.Current.Server.MapPath("/"), "DebugLog.txt");
			StreamWriter FWriter = new StreamWriter(FFileName, true, System.Text.Encoding.Unicode);
			FWriter.Write("#" + DateTime.Now.ToString() + "# ");
			FWriter.WriteLine(AItem);
			FWriter.Flush();
			FWriter.Close();
		}
		catch
		{
			return;
		}
	}
}
