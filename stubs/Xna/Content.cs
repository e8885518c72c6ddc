// Stands in for XNA 4.0's Microsoft.Xna.Framework.Content.ContentManager (only its root
// directory), and gives the Audio and Media namespaces, which the Galsavel framework imports but
// does not use, a place to exist.
using System;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        public ContentManager(IServiceProvider serviceProvider)
        {
        }
        public string RootDirectory { get; set; }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    internal static class NamespaceHolder
    {
    }
}

namespace Microsoft.Xna.Framework.Media
{
    internal static class NamespaceHolder
    {
    }
}
