/*
 * Maps an objective magnification to a condenser position, with separate tables for Aperture and
 * RAC. The constructor looks for a settings file in the template subfolder of the documents
 * folder. If the file exists, it fills the tables through the LoadFromXml implementation below; if
 * not, it uses built-in values. GetNeededCondensorPosition4Aperture then reads whichever table the
 * RAC flag selects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zenlelio.Micro.Document;



namespace Zenlelio.Micro.Acquisition
{
	public class CondensorApertureHelper : IXPersistable
	{
		private Dictionary<double, int> _assignmentAperture;
		private Dictionary<double, int> _assignmentRAC;
		private string settingsFileName = "CondensorAperture_Default.xml";



		public CondensorApertureHelper()
		{
			_assignmentAperture = new Dictionary<double, int>(4);
			_assignmentRAC = new Dictionary<double, int>(4);
			string templateFolder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Documents), ScanProfileCollection.TemplateSubFolder);
			string path = templateFolder + "\\" + settingsFileName;
			
			// A missing file gives both tables five built-in entries. A present file supplies
			// every entry, with no defaults mixed in, so an empty file leaves both tables empty.
			if (!File.Exists(path))
			{
				// use default data

				// magnification, condensor positon
				_assignmentAperture.Add(2.5,3);
				_assignmentAperture.Add(5,7);
				_assignmentAperture.Add(10,7);
				_assignmentAperture.Add(20,2);
				_assignmentAperture.Add(40,6);

				_assignmentRAC.Add(2.5,5);
				_assignmentRAC.Add(5,9);
				_assignmentRAC.Add(10,9);
				_assignmentRAC.Add(20,4);
				_assignmentRAC.Add(40,8);
			}
			else
			{
				// file exists => load it
				this.LoadFromXmlFile(path);
			} 
		}

		/// <summary>
		/// Needs an exact match on the double key; any other value, such as 63, or an empty table
		/// returns position 1. With the built-in values, 2.5 gives 3 for Aperture and 5 for RAC.
		/// </summary>
		public int GetNeededCondensorPosition4Aperture(double magnification, bool RAC)
		{
			int condensorPosition = 1;
			int tempPos;
			if (RAC)
			{
				if (_assignmentRAC.TryGetValue(magnification, out tempPos))
				{
					condensorPosition = tempPos;
				}
			}
			else
			{
				if (_assignmentAperture.TryGetValue(magnification, out tempPos))
				{
					condensorPosition = tempPos;
				}
			}
			return condensorPosition;
		}



		#region IXPersistable implementation

		void IXPersistable.LoadFromXml(IXStorage st)
		{
			double magnificationTemp;
			string typeTemp;
			int condensorPosTemp;

			 
			foreach (IXStorage xScan in st.GetElements(null))
			{
				magnificationTemp = 0;
				typeTemp = string.Empty;
				condensorPosTemp = 0;

				foreach (string attrName in xScan.GetAttributeNames())
				{
					switch (attrName)
					{
						case "Type": 
							typeTemp = xScan.GetAttributeValue(attrName, string.Empty);
							break;
						case "Magnification":
							magnificationTemp = xScan.GetAttributeValue(attrName, 0d);
							break;
						default:
							break;
					}
				}

				condensorPosTemp = xScan.GetValue<int>(0);

				// An element is kept only if it has a non-empty Type, a positive Magnification and
				// a positive value. A Type other than RAC or Aperture is ignored. A repeated
				// magnification within one Type makes Dictionary.Add throw.
				if (!string.IsNullOrEmpty(typeTemp) && magnificationTemp> 0 && condensorPosTemp > 0)
				{
					// add new value
					if (typeTemp.Equals("RAC"))
					{
						_assignmentRAC.Add(magnificationTemp,condensorPosTemp);
					}
					else if (typeTemp.Equals("Aperture"))
					{
						_assignmentAperture.Add(magnificationTemp,condensorPosTemp);
					}
					
				}
			}
		}

		void IXPersistable.SaveToXml(IXStorage st)
		{
			// dummy not needed
			throw new NotImplementedException("SaveToXml of ScanProfileDefaultData");
		}

		#endregion
	}
}
