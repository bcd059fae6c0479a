/*
 * Looks up display strings by key, naming the component after the calling assembly's file name,
 * and the lookup hands back the supplied default.
 */
namespace RENROVEL.Localization
{
    public class Strings
    {


        static public void LocalizeForm(System.Windows.Forms.Form form)
        {
            string path = System.Reflection.Assembly.GetCallingAssembly().Location;
            path = System.IO.Path.GetFileNameWithoutExtension(path);
        }

        static public string GetString(string Key, string DefaultValue)
        {
            // The calling assembly is read here, before delegating, so the component name comes
            // from the caller's assembly and not this one; for example, Editor.dll gives Editor.
            string path = System.Reflection.Assembly.GetCallingAssembly().Location;
            path = System.IO.Path.GetFileNameWithoutExtension(path);
            return GetString(path, Key, DefaultValue);
        }

        static public string GetString(string Component, string Key, string DefaultValue)
        {
            // Component and Key are not consulted, so every call returns DefaultValue unchanged,
            // null included.
            return DefaultValue;
        }


    }
}
