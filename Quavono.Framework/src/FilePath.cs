/*
 * Lowercases any path containing '%', replacing %mimerdir% with the QuavonoDir environment
 * variable.
 */
namespace Quavono.Framework
{
	public class FilePath
	{
		public static string Resolve(string path)
		{
			if (path.Contains("%"))
			{
				path = path.ToLower().Replace("%mimerdir%", System.Environment.GetEnvironmentVariable("QuavonoDir"));
			}
			return path;
		}
	}
}
