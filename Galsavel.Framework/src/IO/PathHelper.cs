using System;
using System.IO;

namespace Galsavel.Framework.IO
{
    public static class PathHelper
    {
        public static string MakeRelativePath( string fromPath, string toPath )
        {
            if ( string.IsNullOrEmpty( fromPath ) ) throw new ArgumentNullException( "fromPath" );
            if ( string.IsNullOrEmpty( toPath ) ) throw new ArgumentNullException( "toPath" );
            var fromUri = new Uri( fromPath );
            var toUri = new Uri( toPath );
            
            var relativeUri = fromUri.MakeRelativeUri( toUri );
            var relativePath = Uri.UnescapeDataString( relativeUri.ToString() );

            return relativePath.Replace( '/', Path.DirectorySeparatorChar );
        }


        /// <summary>
        /// Gets the full path and collapses it to its full path.
        /// </summary>
        /// <param name="fromPath">From path.</param>
        /// <param name="relPath">The rel path.</param>
        /// <param name="collapsePath">If set to <c>true</c> [collapse path].</param>
        public static string GetFullPath(string fromPath, string relPath, bool collapsePath = true)
        {
            var local = Path.Combine(fromPath, relPath);
            if (collapsePath)
                local = Path.GetFullPath( new Uri( Path.Combine( fromPath, relPath ) ).LocalPath );
            return local.Replace( '/', Path.DirectorySeparatorChar );
        }
    }
}
