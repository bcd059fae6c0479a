/*
 * Extends component resource loading. After the base class applies resources to an object, the
 * current value of each of the object's writable string properties is recorded in an XML document.
 * That document is saved to KPL.StringResources.xml in the application's startup folder. Under a
 * Localization root it holds Control elements keyed by an ID attribute, and each Control holds
 * Property elements keyed the same way. Only the constructor that takes a type creates the
 * document; without it, ApplyResources does only the base work.
 */
using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace Velrenor
{
    class KplResourceManager : ComponentResourceManager
    {
        private string filename;
        private XmlDocument document;

        public KplResourceManager()
            : base()
        {
        }
        public KplResourceManager(Type type)
            : base(type)
        {
            // Any failure here is passed to Logging.LogError and leaves document null, which turns
            // off the XML recording.
            try
            {
                filename = Path.Combine(Application.StartupPath, "KPL.StringResources.xml");
                document = new XmlDocument();
                XmlNode root = document.CreateElement("Localization");
                document.AppendChild(root);
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
        }
        /// <summary>
        /// Shows a message box after the base class has released its resources.
        /// </summary>
        public override void ReleaseAllResources()
        {
            base.ReleaseAllResources();
            MessageBox.Show("All resources released");
        }
        public override void ApplyResources(object value, string objectName, CultureInfo culture)
        {
            try
            {
                base.ApplyResources(value, objectName, culture);
                if (document == null)
                    return;
                // we need to check to see if the document has been created for us
                // only create it for KPL.
                string assemblyname = Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // Recording happens only when the file name of the executing assembly starts with
                // KPL or Velrenor.
                if (!(assemblyname.StartsWith("KPL") || assemblyname.StartsWith("Velrenor")))
                    return;
                Type type = value.GetType();
                foreach (PropertyInfo info in type.GetProperties())
                {
                    if (info.PropertyType != typeof(string))
                        continue;
                    // Name is skipped, so an object's own name is never recorded as a string
                    // value.
                    if (info.Name == "Name")
                        continue;
                    MethodInfo set = info.GetSetMethod();
                    if (set == null)
                        continue;
                    MethodInfo get = info.GetGetMethod();
                    if (get == null)
                        continue;
                    // The node is found or created before the value is read. A property whose
                    // getter returns null therefore still leaves an empty Property element in the
                    // saved file.
                    XmlNode propertyNode = GetPropertyNode(objectName, info.Name);
                    if (propertyNode == null)
                        continue;
                    string result = get.Invoke(value, null) as string;
                    if (result == null)
                        continue;
                    propertyNode.InnerText = result;
                    string.Format("this." + objectName + "." + info.Name +
                            " = GetLocalizedProperty( \"" + objectName + "\", \"" + info.Name + "\");");
                }
                // The whole document is written after every call, so the file holds everything
                // recorded so far by this instance. Each new instance starts from an empty root.
                document.Save(filename);
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
        }

        /// <summary>
        /// Looks up the Control by ID anywhere in the document and creates it under the
        /// Localization root when it is missing. It then looks up the Property by ID among that
        /// control's direct children and creates it too if needed. Repeated calls for the same pair
        /// return the same node, so values are overwritten rather than duplicated.
        /// </summary>
        private XmlNode GetPropertyNode(string ControlName, string PropertyName)
        {
            // Search for the Control        
            XmlNode controlRoot = FindById(document.GetElementsByTagName("Control"), "Control", ControlName);
            // if not found create it
            if (controlRoot == null)
            {
                XmlNode root = document.SelectSingleNode("//Localization");
                if (root == null)
                    return null;
                controlRoot = document.CreateElement("Control");
                root.AppendChild(controlRoot);
                XmlAttribute attr = document.CreateAttribute("ID");
                attr.Value = ControlName;
                controlRoot.Attributes.Append(attr);
            }
            // search for the property
            XmlNode propRoot = FindById(controlRoot.ChildNodes, "Property", PropertyName);
            if (propRoot != null)
                return propRoot;
            propRoot = document.CreateElement("Property");
            controlRoot.AppendChild(propRoot);
            XmlAttribute attr2 = document.CreateAttribute("ID");
            attr2.Value = PropertyName;
            propRoot.Attributes.Append(attr2);
            return propRoot;
        }

        /// <summary>
        /// Returns the first node with the given element name whose ID attribute equals id exactly,
        /// or null. Nodes without attributes, such as text nodes, are skipped.
        /// </summary>
        private static XmlNode FindById(XmlNodeList nodes, string elementName, string id)
        {
            foreach (XmlNode node in nodes)
            {
                if (node.Name != elementName || node.Attributes == null)
                    continue;
                XmlAttribute idAttribute = node.Attributes["ID"];
                if (idAttribute != null && idAttribute.Value == id)
                    return node;
            }
            return null;
        }
    }
}
