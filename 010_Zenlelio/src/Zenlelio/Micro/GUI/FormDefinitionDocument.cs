/*
 * Loads and saves an input form layout through XML storage. Opening a file goes through
 * LoadFromXmlFile and saving goes through SaveToXmlFile, both under the "FormDefinition" name that
 * is also passed to the base class. LoadFromXml and SaveToXml move the whole InputForm in and out
 * of a storage node. The static pair LoadTreeFromXml and SaveTreeFromXml work on a flat list of
 * form items instead. They map each item to an element named "Group", "Column", "Field" or
 * "Separator" and back.
 */
namespace Zenlelio.Micro.GUI
{
    using System.Collections.Generic;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.ViewModels;

    /// <summary>
    /// Handles loading and saving Form definition.
    /// </summary>
    public sealed class FormDefinitionDocument : DocumentBase, IXPersistable
    {
        /// <summary>
        /// Form definition extension(".config").
        /// </summary>
        public const string Extension = ".config";

        /// <summary>
        /// Instance of form.
        /// </summary>
        private InputForm inputForm;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormDefinitionDocument"/> class.
        /// </summary>
        public FormDefinitionDocument()
            : base("FormDefinition")
        {
        }

        /// <summary>
        /// Gets the instance of the loaded input form.
        /// </summary>
        public InputForm InputForm
        {
            // Stays null until LoadFromXml has run, and SaveToXml checks for that null.
            get { return this.inputForm; }
        }

        /// <summary>
        /// Loads from XmlStorage.
        /// </summary>
        /// <param name="st">xml storage.</param>
        public void LoadFromXml(IXStorage st)
        {
            // A new InputForm is created on every load, so nothing from an earlier load carries
            // over before the storage fills it.
            this.inputForm = new InputForm();
            st.LoadElementData(this.InputForm);
        }

        /// <summary>
        /// Saves to XmlStorage.
        /// </summary>
        /// <param name="st">xml storage.</param>
        public void SaveToXml(IXStorage st)
        {
            // Before any load there is no form, and the storage is left without form data instead
            // of being written with a null.
            if (this.InputForm != null)
            {
                st.SaveElementData(this.InputForm);
            }
        }

        /// <summary>
        /// Load data tree from xml storage.
        /// </summary>
        /// <param name="st">xml storage.</param>
        /// <returns>returns data nodes.</returns>
        public static List<IInputFormItem> LoadTreeFromXml(IXStorage st)
        {
            List<IInputFormItem> list = new List<IInputFormItem>();

            // Item order in the returned list follows the order of the child storages returned
            // here.
            IXStorage[] data = st.GetElements(null);

            foreach (IXStorage item in data)
            {
                // Matching is on the exact element name, so a differently cased or unknown name is
                // dropped.
                switch (item.Name)
                {
                    case "Group":
                        InputFormGroup group = new InputFormGroup();
                        item.LoadElementData(group);
                        list.Add(group);
                        break;
                    case "Column":
                        InputFormColumn column = new InputFormColumn();
                        item.LoadElementData(column);
                        list.Add(column);
                        break;
                    case "Field":
                        InputFormFieldReference field = new InputFormFieldReference();
                        item.LoadElementData(field);
                        list.Add(field);
                        break;

                    // The separator is built fresh and its element data is never read, so only its
                    // position in the list is restored.
                    case "Separator":
                        InputFormSeparator spliter = new InputFormSeparator();
                        list.Add(spliter);
                        break;

                    // Unrecognised elements are skipped silently, so the list can be shorter than
                    // the element count.
                    default:
                        break;
                }
            }
            return list;
        }
        
        /// <summary>
        /// Save into data tree to xml storage.
        /// </summary>
        /// <param name="list">list of nodes.</param>
        /// <param name="st">xml storage.</param>
        public static void SaveTreeFromXml(List<IInputFormItem> list, IXStorage st)
        {
            foreach (IInputFormItem item in list)
            {
                IXStorage data = null;
                // The switch uses the runtime class name, not the declared type. A subclass of one
                // of these classes has a different name, falls to default and is not written.
                switch (item.GetType().Name.ToString())
                {
                    case "InputFormGroup":
                        data = st.AddElement("Group");
                        data.SaveElementData(item as IXPersistable);
                        break;
                    case "InputFormColumn":
                        data = st.AddElement("Column");
                        data.SaveElementData(item as IXPersistable);
                        break;
                    case "InputFormFieldReference":
                        data = st.AddElement("Field");
                        data.SaveElementData(item as IXPersistable);
                        break;
                    // LoadTreeFromXml recreates a separator without reading this data, so only the
                    // "Separator" element and its position matter on reload.
                    case "InputFormSeparator":
                        data = st.AddElement("Separator");
                        data.SaveElementData(item as IXPersistable);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Loads a XML form definition.
        /// </summary>
        /// <param name="fileName">Xml file name.</param>
        /// <param name="readOnly">If <c>true</c> opens file read only.</param>
        /// <param name="loadOnDemand">If <c>true</c> loading it on demand.</param>
        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            // The readOnly and loadOnDemand flags have no effect here; the whole file is always
            // read.
            this.LoadFromXmlFile(fileName);
        }

        /// <summary>
        /// Saves form definition to Xml.
        /// </summary>
        /// <param name="fileName"> The file name where to save the Xml.</param>
        /// <param name="saveCopy"><c>true</c> to save a copy of the document and remain connected to the
        ///                        current document; <c>false</c> to save the file and connect to that file.</param>
        protected override void SaveCore(string fileName, bool saveCopy)
        {
            // The root name matches the one given to the base constructor. The saveCopy flag is
            // not used, so a copy and a normal save write the same way.
            this.SaveToXmlFile("FormDefinition", fileName);
        }
    }
}
