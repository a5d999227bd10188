/*
 * Holds the name, pixel type, valid bit count and size of an acquired camera image. It writes
 * these as attributes of an XML element and reads them back. Saving appends an empty Data child,
 * and loading keeps the inner XML of a Data child in xmlData.
 */
using System;
using System.Xml;
using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Cameras
{
    /// <summary>
    /// The class provides acquired image information from camera.
    /// </summary>
    public class CameraImageInformation : IXmlDomPersistable
    {
        string imageName;
        PixelType pixelType;
        int validBits;
        int sizeX;
        int sizeY;
        /// <summary>
        /// Set only by LoadFromXml from a Data child; it stays null for instances built by the
        /// constructor.
        /// </summary>
        string xmlData;

        /// <summary>
        /// Stores the values as given, without range checks; a size of 0 or a negative bit count is
        /// kept unchanged.
        /// </summary>
        public CameraImageInformation(string imageName, PixelType pixelType, int sizeX, int sizeY, int validBits)
        {
            this.imageName = imageName;
            this.pixelType = pixelType;
            this.sizeX = sizeX;
            this.sizeY = sizeY;
            this.validBits = validBits;
        }

        public string ImageName
        {
            get
            {
                return this.imageName;
            }
        }

        public PixelType PixelType
        {
            get
            {
                return this.pixelType;
            }
        }

        public int ValidBits
        {
            get
            {
                return this.validBits;
            }
        }

        public int SizeX
        {
            get
            {
                return this.sizeX;
            }
        }

        public int SizeY
        {
            get
            {
                return this.sizeY;
            }
        }

        #region IXmlDomPersistable Members

        /// <summary>
        /// Serializes through XmlDomHelper under the element name CameraImageInformation.
        /// </summary>
        public string GetXmlString()
        {
            return XmlDomHelper.GetXml(this, "CameraImageInformation");
        }

        /// <summary>
        /// Writes the pixel type by enum name, which is the form LoadFromXml parses back.
        /// </summary>
        public void SaveToXml(XmlDocument document, XmlElement element)
        {
            element.SetAttribute("ImageName", this.imageName);
            element.SetAttribute("PixelType", this.pixelType.ToString());
            element.SetAttribute("ValidBits", this.validBits.ToString());
            element.SetAttribute("SizeX", this.sizeX.ToString());
            element.SetAttribute("SizeY", this.sizeY.ToString());

            XmlElement dataElement = document.CreateElement("Data");
            element.AppendChild(dataElement);
        }

        /// <summary>
        /// Enum.Parse and int.Parse throw when an attribute is missing or malformed, so a partial
        /// element fails the load instead of giving defaults.
        /// </summary>
        public void LoadFromXml(XmlDocument document, XmlElement element)
        {
            this.imageName = element.GetAttribute("ImageName");
            this.pixelType = (PixelType)Enum.Parse(typeof(PixelType), element.GetAttribute("PixelType"));
            this.validBits = int.Parse(element.GetAttribute("ValidBits"));
            this.sizeX = int.Parse(element.GetAttribute("SizeX"));
            this.sizeY = int.Parse(element.GetAttribute("SizeY"));

            // Only element children are examined; a later Data element overwrites an earlier one's
            // inner XML, and other names are ignored.
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement)
                {
                    XmlElement childElement = (XmlElement)node;
                    switch (childElement.Name)
                    {
                        case "Data":
                            this.xmlData = childElement.InnerXml;
                            break;
                    }
                }
            }
        }
        #endregion
    }
}
