/*
 * Opens a resource embedded in the executing assembly by its manifest name, returning its stream,
 * or null when the lookup finds nothing or throws.
 */
using System.IO;
using System.Reflection;

namespace FrameworkMVC.Code
{
    public static class ResourceHelper
    {

        public static System.IO.Stream GetEmbeddedResource(string resourceName)
        {
            Stream stream;


            try
            {
                stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            }
            catch (System.Exception) { stream = null; }

            // Callers must handle null.
            return stream;
        }

    }
}
