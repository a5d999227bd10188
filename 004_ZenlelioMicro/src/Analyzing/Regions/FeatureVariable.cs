/*
 * A named, typed variable with an optional initializing expression. Only the name and type are
 * persisted, and the initializing expression isn't saved.
 */
using System;
using System.ComponentModel;

namespace Zenlelio.Micro.Analyzing.Regions
{
	class FeatureVariable : IXPersistable
	{
		#region fields
		private string name;
		private string initializingExpression;
		private Type type;
		/// <summary>
		/// Only Touch increments this counter. The property setters raise PropertyChanged but don't
		/// count.
		/// </summary>
		private int modificationCount = 0;
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(name));
		}

		#endregion
		
		#region properties
		public FeatureVariable()
		{
			name = "edit";
			type = typeof(string);
		}
		
		public FeatureVariable(string name)
		{
			this.name = name;
			type = typeof(string);
		}

		public FeatureVariable(string name, Type type)
		{
			this.name = name;
			this.type = type;
		}

		public FeatureVariable(string name, Type type, string initializingExpression)
		{
			this.name = name;
			this.type = type;
			this.initializingExpression = initializingExpression;
		}

		public int ModificationCount
		{
			get
			{
				return modificationCount;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
				OnPropertyChanged("Name");
			}
		}

		public string InitializingExpression
		{
			get
			{
				return this.initializingExpression;
			}
			set
			{
				this.initializingExpression = value;
				OnPropertyChanged("InitializingExpression");
			}
		}

		public Type Type
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
				OnPropertyChanged("Type");
			}
		}

		/// <summary>
		/// This depends on Type not being null.
		/// </summary>
		public string TypeName
		{
			get
			{
				return this.Type.ToString();
			}
		}
		#endregion

		internal void Touch()
		{
			this.modificationCount++;
		}

		#region IXPersistable

		/// <summary>
		/// A missing Type attribute defaults to string.
		/// </summary>
		void IXPersistable.LoadFromXml(IXStorage st)
		{
			name = st.GetAttributeValue("Name", String.Empty);
			type = st.GetAttributeValueType("Type", typeof(string));
		}
		void IXPersistable.SaveToXml(IXStorage st)
		{
			st.SetAttributeValue("Name", this.Name);
			st.SetAttributeValue("Type", this.Type);
		}
		#endregion

	}
}
