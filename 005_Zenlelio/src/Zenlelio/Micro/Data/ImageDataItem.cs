/*
 * Wraps one image file as a data item whose ImageDocument is opened on demand. GetDocumentCore
 * reopens the file named by Key whenever no document is cached or the cached one has another
 * FileName, and SaveToXmlCore tags the element with Type "Image" for FolderDataItem's loader.
 */
using Zenlelio.Micro.Document;
using CyriTix;
using System.IO;
using System;

namespace Zenlelio.Micro.Data
{
    public class ImageDataItem : DataItem
    {
        /// <summary>
        /// For an existing file, Key and ItemPath get the full path and Name just the file name; a
        /// missing file keeps the given string as both Key and Name and leaves ItemPath unset.
        /// </summary>
        public ImageDataItem(string fileName)
        {
            DataItemType = typeof (ImageDocument);
            FileInfo fi = new FileInfo(fileName);
            if (fi.Exists)
            {
                Key = fi.FullName;
                Name = fi.Name;
                ItemPath = fi.FullName;
            }
            else
            {
                Key = fileName;
                Name = fileName;
            }
        }

        public ImageDataItem(ImageDocument imageDocument)
        {
            DataItemType = typeof (ImageDocument);
            if (imageDocument != null)
            {
                Data = imageDocument;
                // Key is the document file name, which GetDocumentCore compares with FileName,
                // so the cached document is kept.
                Key = imageDocument.FileName;
                Name = imageDocument.FileName;
                ItemPath = imageDocument.FileName;
            }
        }

        public ImageDataItem(IXStorage st)
        {
            DataItemType = typeof(ImageDocument);
            LoadFromXml(st);
        }

        /// <summary>
        /// Reads Data without opening the document, so an item not yet opened reports false.
        /// </summary>
        public bool IsMultidimensional()
        {
            var document = Data as ImageDocument;
            if (document == null)
            {
                return false;
            }

            if (document.SubBlocks.Count > 1)
            {
                return true;
            }
            return false;
        }

        protected override object GetDocumentCore()
        {
            var document = Data as ImageDocument;
            // An Open failure is swallowed, leaving Data null.
            if (document == null || !document.FileName.Equals(Key))
            {
                document = new ImageDocument();
                try
                {
                    document.Open(Key);
                    Data = document;
                }
                catch (Exception)
                {
                    Data = null; 
                }
            }
            return Data;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            st.SetAttributeValue("Type", "Image");
            base.SaveToXmlCore(st);
        }
    }
}
