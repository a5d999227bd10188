/*
 * Keeps an ordered, observable list of interactive parameters and forwards their property changes
 * as one ItemChanged event. Loading resolves each stored Parameter element to a type through the
 * registered attribute whose key equals the element's Source; elements with no matching type are
 * kept in a private storage, and storagePositions records, in document order, either the item's
 * Key or UndefinedKey. Saving replays those positions to write kept elements back where they were,
 * unless the known items have been reordered, added or removed since loading, in which case only
 * the current items are written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;

using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Analyzing.Parameters
{
	/// <summary>
	/// Collection of AnalysisInteractiveParameterBase
	/// </summary>
	public class AnalysisInteractiveParameterCollection : ObservableCollection<AnalysisInteractiveParameterBase>, ICloneable, IXPersistable
	{
		#region members
		// storage positions
        private IXStorage storage = new XStorage("tmp");

        /// <summary>
        /// One entry per loaded Parameter element in document order; null until the first load,
        /// which also decides how SaveToXml writes.
        /// </summary>
        private List<string> storagePositions;
        private const string UndefinedKey = "undefined";
		#endregion

        public event EventHandler<PropertyChangedEventArgs> ItemChanged;

		public int ModificationCount
		{
			get
			{
				int cnt = 0;
				foreach(AnalysisInteractiveParameterBase p in this)
				{
					cnt += p.ModificationCount;
				}
				return cnt;
			}
		}

		/// <summary>
		/// Linear search returning the first item with an equal Key, or null when none matches.
		/// </summary>
		public AnalysisInteractiveParameterBase this[string key]
		{
			get
			{
				foreach (AnalysisInteractiveParameterBase com in this)
				{
                    if( com.Key == key )
                    {
                        return com;
                    }
				}
				return null;
			}
        }

		public void Copy(AnalysisInteractiveParameterCollection src)
		{
            foreach(AnalysisInteractiveParameterBase item in src)
            {
                var item2 = item.Clone() as AnalysisInteractiveParameterBase;
                base.Add(item2);
            }
		}

		public object Clone()
		{
			var dst = new AnalysisInteractiveParameterCollection();
			dst.Copy(this);

			return dst;
		}

		void IXPersistable.LoadFromXml( IXStorage st )
		{
			this.Clear();

			if( storagePositions == null )
			{
				storagePositions = new List<string>();
			}
			else
			{
				storagePositions.Clear();
				storage = new XStorage("tmp");
			}

			var params1 = st.GetElements("Parameter");

			AnalysisInteractiveParameterCollection paraCollection = new AnalysisInteractiveParameterCollection();

			// items
			if( params1.Length > 0 )
			{
				// Gets the reflected types marked as interactive parameters; their attribute Key
				// is compared with each element's Source.
				var list = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(AnalysisInteractiveParameterAttribute)).Values;

				for( int i = 0; i < params1.Length; i++ )
				{
					var item = params1[i];
					var source = item.GetElementValue("Source", string.Empty);
					var itemKey = item.GetAttributeValue("Key", string.Empty);

					AnalysisInteractiveParameterAttribute paraAttr = null;
					bool found = false;
					TypeInformation typeInfo = null;
					foreach( TypeInformation ti in list )
					{
						typeInfo = ti;

						paraAttr = ti.Attribute as AnalysisInteractiveParameterAttribute;
						if( source == paraAttr.Key )
						{
							found = true;
							break;
						}
					}

					// An unknown element keeps its slot as UndefinedKey and goes into storage in
					// the same order, which SaveToXml relies on when it takes kept elements back
					// one by one.
					if( !found )
					{
						// 読み込めなかったデータは、最後のストレッジにセットする。
						this.storagePositions.Add( UndefinedKey );
						this.storage.AddElement( item );
					}
					else
					{                        
						// 読み込んだKeyを保存しておく。
						this.storagePositions.Add( itemKey );

						// インスタンスを作ってから、読み込む
						AnalysisInteractiveParameterBase para = (AnalysisInteractiveParameterBase)typeInfo.CreateInstance();
						para.Key = itemKey;
						para.Source = source;
						params1[i].LoadElementData(para);

						// 順序に注意
						paraCollection.Add( para );
					}
				}
			}

			// Items join the collection only after every element is read, each Add subscribing to
			// the item's PropertyChanged.
			foreach(AnalysisInteractiveParameterBase item in paraCollection)
			{
				base.Add( item );
			}
		}

		void IXPersistable.SaveToXml( IXStorage st )
		{
            st.RemoveNodes();

			var structureChanged = ParameterStructureChanged();
			// With no load yet, or a changed structure, every current item is written in list
			// order and the kept unknown elements are not written.
			if( storagePositions == null || structureChanged)
			{
				// ポジションが消えた場合はすべて保存する。

				foreach( AnalysisInteractiveParameterBase item in this )
				{
					st.SaveAddElementData( "Parameter", item );
				}
			}
			else
			{
				// 読み込んだノードをそのまま使う
				var oldNodes = new List<IXStorage>();

				foreach(var storageOld in this.storage.GetElements())
				{
					oldNodes.Add(storageOld);
				}

				// 実行中のノードはポジションを守りながら書く。
				int subPos = 0;
				// Positions are replayed in order: a Key writes the current item with that key,
				// UndefinedKey writes the next kept element. Positions [A, undefined, B] write A,
				// the first kept element, then B.
				for( int i = 0; i < storagePositions.Count; i++ )
				{
					var itemKey = storagePositions[i];
                    var item = this[itemKey];

					if( item != null )
					{
						st.SaveAddElementData( "Parameter", item );						
					}
					else 
					{
						// 読み込めなかった場合はポジションも変わらない。
						st.AddElement( oldNodes[subPos++] );						
					}
				}
			}

		}

		protected virtual void OnItemChanged(PropertyChangedEventArgs e)
		{
			if( ItemChanged != null )
				ItemChanged(this, e );
		}

		private void OnItemPropertyChanged(object item, PropertyChangedEventArgs e)
		{
			if(ItemChanged != null)
				ItemChanged( item, e );
		}
		#region ObservableCollection
		/// <summary>
		/// Each item is subscribed on insert and replace and unsubscribed on remove and clear, so
		/// only current members raise ItemChanged.
		/// </summary>
		protected override void InsertItem( int index, AnalysisInteractiveParameterBase item )
		{
			base.InsertItem( index, item );

			var notifyItem = item as INotifyPropertyChanged;
			if( notifyItem != null )
			{
				notifyItem.PropertyChanged += ItemPropertyChanged;
			}
		}

		protected override void RemoveItem( int index )
		{
			var item = this[index];
			var notifyItem = item as INotifyPropertyChanged;
			if( notifyItem != null )
			{
				notifyItem.PropertyChanged -= ItemPropertyChanged;
			}
			base.RemoveItem( index );
		}

		protected override void ClearItems()
		{
			foreach( var item in this )
			{
				var notifyItem = item as INotifyPropertyChanged;
				if( notifyItem != null )
				{
					notifyItem.PropertyChanged -= ItemPropertyChanged;
				}
			}

			base.ClearItems();
		}

		protected override void SetItem( int index, AnalysisInteractiveParameterBase item )
		{
			var oldItem = this[index];
			var notifyItem = oldItem as INotifyPropertyChanged;
			if( notifyItem != null )
			{
				notifyItem.PropertyChanged -= ItemPropertyChanged;
			}

			var notifyItem2 = item as INotifyPropertyChanged;
			if( notifyItem2 != null )
			{
				notifyItem2.PropertyChanged += ItemPropertyChanged;
			}

			base.SetItem( index, item );
		}
		#endregion

		#region NotifyItem
		/// <summary>
		/// Changes to the listed properties are dropped; every other name is passed on as a new
		/// event with the item, not the collection, as sender.
		/// </summary>
		private void ItemPropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// スピードを上げる為に汚い。
			switch(e.PropertyName)
			{
				case "Name1":
				case "Name2":
				case "Name3":
				case "Histogram":
				case "TableIndex":
				case "MustExecute":
					return; 
			}
			OnItemPropertyChanged(sender, new PropertyChangedEventArgs(e.PropertyName));
		}

		#endregion

		/// <summary>
		/// Skips UndefinedKey entries and compares the remaining saved keys with the current items
		/// by index. With positions [A, undefined, B], items [A, B] count as unchanged, [B, A] as
		/// changed at the first compare, and [A, B, C] as changed because 3 items differ from 2
		/// matched keys. Before any load it reports false.
		/// </summary>
		private bool ParameterStructureChanged()
		{
			if( storagePositions == null )
				return false;

			int actualIndex = 0;

			int actualCount = 0;

			for(int i = 0;i < storagePositions.Count;i++)
			{
				var savedKey = storagePositions[i];
				if( savedKey == UndefinedKey )
					continue;

				if( actualIndex >= this.Count )
					return true;

				var curParam = this[actualIndex++];
				if( curParam.Key != savedKey )
					return true;

				actualCount++;
			}
			// 数が変わった
			if( this.Count != actualCount )
				return true;

			return false;
		}
	}
}
