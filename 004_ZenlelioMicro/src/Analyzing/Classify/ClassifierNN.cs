/*
 * Keeps one ClassifierSampleCollection per class ID, each sized to the feature count given at
 * construction. Add(classid) returns the existing collection for an ID or appends a new one, so
 * IDs stay unique. GeneratePythonCode writes a script that recreates the same classes and samples.
 * Add raises no event; listeners hear of changes only when RaiseCollectionChanged is called.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using Zenlelio.Micro.Analyzing.Mathematics;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Classify
{
	/// <summary>
	/// Klasse für Nearest-Neighbor-Klassifikator.
	/// </summary>
	internal class ClassifierNN : System.Collections.Generic.List<ClassifierSampleCollection>, INotifyCollectionChanged
	{
		private	int featCount;


		public ClassifierNN(int featCount) : base()
		{
			this.featCount = featCount;
		}


		public event NotifyCollectionChangedEventHandler CollectionChanged;


		public int FeatCount
		{
			get
			{
				return featCount;
			}
		}


		/// <summary>
		/// Linear search by ClassID. Calling Add(3) twice returns the same collection, and the list
		/// grows only once.
		/// </summary>
		public ClassifierSampleCollection Add(int classid)
		{
			ClassifierSampleCollection css = null;
			bool found = false;

			foreach(ClassifierSampleCollection existing in this)
			{
				if (existing.ClassID == classid)
				{
					css = existing;
					found = true;
					break;
				}
			}

			if (!found)
			{
				css = new ClassifierSampleCollection(featCount, classid);
				base.Add(css);
			}

			return css;
		}


		public int Classify(object[] features)
		{
			return 0;
		}


		/// <summary>
		/// Emits a line "clnn = ClassifierNN(n)", then per class "css=clnn.Add(id)", and per sample
		/// "cs=css.Add()" followed by one "cs[i]=value" line for each feature.
		/// </summary>
		public string GeneratePythonCode()
		{
			string cs = "\r\n";
			cs += String.Format("clnn = ClassifierNN({0})\r\n", FeatCount);

			foreach(ClassifierSampleCollection css in this)
			{
				cs += String.Format("css=clnn.Add({0})\r\n", css.ClassID);

				foreach (ClassifierSample cs2 in css)
				{
					cs += String.Format("cs=css.Add()\r\n");
					for (int i=0; i<css.FeatCount; i++)
						cs += String.Format("cs[{0}]={1}\r\n", i, Convert.ToString(cs2[i], CultureInfo.InvariantCulture));
				}
			}
			cs += "\r\n";
			return cs;
		}


		/// <summary>
		/// Always reports Reset, so listeners must reread the whole list.
		/// </summary>
		public void RaiseCollectionChanged()
		{
			if (CollectionChanged != null)
			{
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}
	}
}
