using System;
using System.Collections.Generic;
using System.Resources;

using RENROVEL.Localization;

namespace Velrenor.HelperClasses
{
    /// <summary>
    /// The IDE's texts, over RENROVEL's localized strings. A form's captions default to the
    /// designer's own text, kept in the form's resources under "control.Property" ("$this" for the
    /// form itself), so a caption with no translation keeps its text.
    /// </summary>
    static class Localization
    {
        private static Dictionary<string, ResourceManager> designerResources = new Dictionary<string, ResourceManager>();

        /// <summary>
        /// The localized text for the section and key, or the default text, with the arguments
        /// put in.
        /// </summary>
        public static string Localize(string section, string key, string defaultText, params object[] args)
        {
            string text = Strings.GetString(section, key, defaultText);
            if (args == null || args.Length == 0)
            {
                return text;
            }
            return string.Format(text, args);
        }

        public static string GetLocalizedProperty(string form, string control, string property)
        {
            return GetLocalizedProperty(form, control, property, GetDesignerText(form, control, property));
        }

        public static string GetLocalizedProperty(string form, string control, string property, string defaultText)
        {
            return Strings.GetString(form, control + "." + property, defaultText);
        }

        /// <summary>
        /// The text that the designer gave the property: the form's resources, found by the form's
        /// class name ("IDE" reads Velrenor.IDE.resources).
        /// </summary>
        private static string GetDesignerText(string form, string control, string property)
        {
            ResourceManager resources;
            lock (designerResources)
            {
                if (!designerResources.TryGetValue(form, out resources))
                {
                    foreach (string name in typeof(Localization).Assembly.GetManifestResourceNames())
                    {
                        if (name.EndsWith("." + form + ".resources"))
                        {
                            resources = new ResourceManager(name.Substring(0, name.Length - ".resources".Length), typeof(Localization).Assembly);
                        }
                    }
                    designerResources[form] = resources;
                }
            }
            if (resources == null)
            {
                return null;
            }
            return resources.GetString((control == "Form" ? "$this" : control) + "." + property);
        }
    }
}
