/*
 * Returns the app resource with that key as a string, or null if it is missing or not a string.
 */
using System.Windows;

namespace ZwUpdateHost.Model
{
    public static class ZwUpdateResourceManager
    {
        public static string GetLanguageResource(string id)
        {
            return Application.Current.Resources[id] as string;
        }
    }
}
