/*
 * Settings of the manual region-editing step: the edit method and whether a shape selection is
 * kept. The attribute key "RegionEdit" is what the collection matches against a stored element's
 * Source, and the constructor passes the same text as Source, so saved items reload as this type.
 */
using System.Windows;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Apl;
using CyriTix;
using Zenlelio.Micro.Analyzing;

namespace Zenlelio.Micro.Analyzing.Parameters
{
	/// <summary>
	/// Parameter class for region editing
	/// </summary>
    [AnalysisInteractiveParameter("RegionEdit", typeof(AnalysisInteractiveParameterEdit))]
	public class AnalysisInteractiveParameterEdit : AnalysisInteractiveParameterBase
	{

		private IXStorage storage = new XStorage("tmp");


		private EditMethod editMethod = Parameters.EditMethod.Draw;
  
        private bool isShapeSelectionKept = false;

		// ctor
		public AnalysisInteractiveParameterEdit()
			: this(string.Empty)
		{
		}

		public AnalysisInteractiveParameterEdit(string key)
            : base(key, "RegionEdit")
		{
		}

		/// <summary>
		/// 図形選択をキープする
		/// </summary>
		public bool IsShapeSelectionKept
		{
			// Raises PropertyChanged but does not Touch, so it does not count as a change to the
			// parameter set.
			set
			{
				this.isShapeSelectionKept = value;
				OnPropertyChanged("IsShapeSelectionKept");
			}
			get
			{
				return this.isShapeSelectionKept;
			}
		}

		// properties

		public EditMethod EditMethod
		{
			// Touch runs only when the method really changes, while PropertyChanged is raised on
			// every assignment, same value included.
			set
			{
				if (this.editMethod != value)
				{
					this.editMethod = value;
					Touch();
				}

				OnPropertyChanged("EditMethod");
			}
			get { return this.editMethod; }
		}

		// operators

		public void Copy(AnalysisInteractiveParameterEdit src)
		{
            base.Copy(src);

			// Copies the edit method on top of the base values; IsShapeSelectionKept is not
			// copied.
			this.editMethod = src.EditMethod;
		}

		public override object Clone()
		{
			var dst = new AnalysisInteractiveParameterEdit();
			dst.Copy(this);

			return dst;
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
            base.LoadFromXmlCore(st);

			this.editMethod = st.GetConvertedElementValue<EditMethod>("EditMethod", Parameters.EditMethod.Draw);

			// Every element other than the base ones is also placed in the private storage,
			// EditMethod included.
			foreach(var item in st.GetElements())
			{
				switch(item.Name)
				{
					case "Name":					
					case "Source":
					case "MustExecute":
					case "IsInteractive":
						break;

					default:
						this.storage.SetElement(item);
						break;
				}
			}
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
            base.SaveToXmlCore(st);

			st.SetConvertedElementValue<EditMethod>("EditMethod", this.EditMethod);
		}
	}
}
