// Stand-in for the host program's resource service (ICSharpCode.Core): the texts come from
// StringResources.resx beside this file.
using System.Resources;

namespace ICSharpCode.Core
{
    public static class ResourceService
    {
        static readonly ResourceManager Strings = new ResourceManager("Stubs.StringResources", typeof(ResourceService).Assembly);

        /// <summary>
        /// The text of that key; an unknown key gives the key.
        /// </summary>
        public static string GetString(string key)
        {
            return Strings.GetString(key) ?? key;
        }
    }
}
