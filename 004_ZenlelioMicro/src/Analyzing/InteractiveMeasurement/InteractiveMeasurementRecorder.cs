/*
 * Keeps a cache of measurement records for shapes, one record per shape unique name and image
 * region, and decides on each request whether to reuse a stored result or measure again. The
 * public MakeMeasurement overloads for layers, lists and single shapes all end in the
 * four-argument single-element overload, which looks up the record, asks the helper whether the
 * shape or its selection differs from it, and then measures, updates or reuses. Results move both
 * ways: FeatureMeasurer puts them on the element and the record copies them, or a stored list is
 * written back onto the element. Validity flags on records mark which ones may be reused, and one
 * private lock guards record scans and edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
	/// <summary>
	/// 点击交互测量的数据记录器。
	/// 类似于SparseRegionCommonRecorder(交互图像标注的数据记录器）
	/// </summary>
	public class InteractiveMeasurementRecorder
	{
		/// <summary>
		/// Shared record store; every lookup and update in this class reads or writes its Records
		/// collection, so recorders built over the same storage object see each other's records.
		/// </summary>
		private InteractiveMeasurementStorage interactiveMeasurementStorage;
		/// <summary>
		/// Serialises record scans and edits for this recorder only; C# locks are reentrant, so
		/// public overloads that lock and then call other locking overloads on the same thread do
		/// not block themselves.
		/// </summary>
		readonly object syncObject = new object();

		/// <summary>
		/// 点击交互测量的数据记录器构造函数。
		/// </summary>
		/// <param name="interactiveMeasurementStorage">单点交互测量结果的存储对象</param>
		public InteractiveMeasurementRecorder(InteractiveMeasurementStorage interactiveMeasurementStorage)
		{
			// The storage is kept exactly as given, with no null check.
			this.interactiveMeasurementStorage = interactiveMeasurementStorage;
		}

		/// <summary>
		/// 测量交互记录的存储对象
		/// </summary>
		public InteractiveMeasurementStorage InteractiveMeasurementStorage
		{
			get { return this.interactiveMeasurementStorage; }
		}

		/// <summary>
		/// 创建交互测量记录器
		/// </summary>
		/// <param name="imageDocument">用于交互测量结果存储的文档对象</param>
		/// <param name="affectData">true:需要保存交互测量结果；  false:不需要保存</param>
		/// <param name="storageName">存储对象的名称</param>
		/// <returns>单点交互测量记录器(InteractiveMeasurementRecorder)的实例对象</returns>
		public static InteractiveMeasurementRecorder CreateMeasurementRecorder(ImageDocument imageDocument, bool affectData, string storageName = null)
		{
			// A null or empty name falls back to the default storage name, so callers that pass
			// nothing share one storage per document.
			string name = string.IsNullOrEmpty(storageName) ? "InteractiveMeasurementStorage" : storageName;
			//先查看文档对象里是否存在指定的存储对象
			InteractiveMeasurementStorage storage = imageDocument != null ?
				imageDocument.CustomStorage.StorageItems.Find(name) as InteractiveMeasurementStorage : null;
			// A storage found in the document is reused as it is and is not initialised again;
			// only a newly built one goes through InitializeFrom.
			if (storage == null)//不存在时则新建一个
			{
				storage = new InteractiveMeasurementStorage(name);
				// When affectData is false, or there is no document, the new storage is never
				// added to the document, so a later call with the same name finds nothing and
				// builds a fresh, empty storage.
				if (affectData && imageDocument != null)//需要保存交互测量结果时，把新建的存储对象加入到文档对象的存储集合中。
				{
					imageDocument.CustomStorage.StorageItems.Add(storage);
				}
				try
				{
					// Runs after the storage has been added to the document, and imageDocument may
					// be null here.
					storage.InitializeFrom(imageDocument);
				}
				catch (Exception ex)
				{
					// Any exception from initialisation is caught and only its message read; the
					// recorder is still returned over the storage in whatever state initialisation
					// left it.
					string errorText = ex.Message;
				}
			}
			return new InteractiveMeasurementRecorder(storage);
		}

		/// <summary>
		/// 更新测量结果
		/// </summary>
		/// <param name="imageAccessor">存取数字图像数据的对象。注:不能为空</param>
		/// <param name="layers">图层集合。注:不能为空</param>
		/// <param name="featureHierarchy">测量特征的分层结构。注:不能为空</param>
		public void UpdateMeasurements(ImageAccessor imageAccessor, GraphicLayerCollection layers, FeatureHierarchy featureHierarchy)
		{
			// featureHierarchy is not checked here and is passed straight to the measurer.
			if (imageAccessor == null || layers == null)
				return;
			bool measured = false;
			// The scan stops at the first element whose measurement is visible; when none is,
			// nothing is measured or recorded, so layers with all measurements hidden cost only
			// this loop.
			List<GraphicElement> elements = layers.GetAllElements();
			foreach(GraphicElement ele in elements)
			{
				if(ele.IsMeasurementVisible)
				{
					measured = true;
					break;
				}
			}
			if(!measured)
				return;

			//对图层集合里的所有对象进行测量
			FeatureMeasurer.Measure(imageAccessor, layers, featureHierarchy);
			//记录单点测量结果
			SubsetBounds subsetBounds = imageAccessor.Bounds;
			// All layers were measured in one call above, so each element's record is now
			// refreshed from the results the measurer left on that element; elements with no
			// results are skipped inside UpdateMeasurementRecord.
			this.UpdateMeasurementRecord(elements, subsetBounds);
		}

		/// <summary>
		/// Same flow as the hierarchy overload, but only the single named feature is measured over
		/// the flat element list; an empty name returns before any scan.
		/// </summary>
		public void UpdateMeasurements(ImageAccessor imageAccessor, GraphicLayerCollection layers, string selectedFeatureName)
		{
			if (imageAccessor == null || layers == null || string.IsNullOrEmpty(selectedFeatureName))
				return;
			bool measured = false;
			List<GraphicElement> elements = layers.GetAllElements();
			foreach (GraphicElement ele in elements)
			{
				if (ele.IsMeasurementVisible)
				{
					measured = true;
					break;
				}
			}
			if (!measured)
				return;

			//对图层集合里的所有对象进行测量
			FeatureMeasurer.Measure(imageAccessor, elements, selectedFeatureName);

			//记录单点测量结果
			SubsetBounds subsetBounds = imageAccessor.Bounds;
			this.UpdateMeasurementRecord(elements, subsetBounds);
		}

		/// <summary>
		/// 特征选择发生改变时的处理
		/// </summary>
		public void OnFeatureSelectionChanged(ImageAccessor imageAccessor, GraphicElement element)
		{
			// Reacts to a change in one element's feature selection while trying not to measure
			// again features that already have results in the record for this region.
			if (imageAccessor != null && element != null)
			{
				//查找出记录的测量结果
				InteractiveMeasurementRecord record = this.GetLastMeasurementRecord(element, imageAccessor.Bounds);
				// With no record for this element and region there is nothing to reuse, so the
				// element is measured in full, its results reordered and a new record added.
				if (record == null)
				{
					//进行测量
					FeatureMeasurer.Measure(imageAccessor, element);

					//记录新添加的特征的选中顺序
					InteractiveMeasurementHelper.ReorderMeasurements(element);

					this.AddNewMeasurementRecord(element, imageAccessor.Bounds);
				}
				else
				{
					// A record exists, so the current selection is compared against the selection
					// saved in that record.
					SelectedFeatures selectedFeatures = InteractiveMeasurementHelper.GetSelectedFeatures(element);
					// With no selected features the element's results are cleared and the method
					// returns; the record keeps its old measurements and validity flag.
					if (selectedFeatures == null || selectedFeatures.Features.Count == 0)
					{
						FeatureMeasurer.SetMeasurements(element, null);
						return;	// 不进行测量
					}

					//获取测量记录中保存的测量结果
					IList<MeasureResult> measurements = FeatureMeasurer.GetMeasurements(element);
					if (measurements == null)
						measurements = record.Measurements;
					// A null list becomes an empty one so the partial measure below has a list to
					// add the new results to.
					if (measurements == null)
						measurements = new List<MeasureResult>();
					//计算特征选择集合里发生改变的特征节点（ 与记录的特征选择集合里相比，新增的特征节点或者参数改变的特征节点的集合）
					MeasurementFeatureInfoCollection newFeatures = InteractiveMeasurementHelper.FindNewSelectedFeatures(selectedFeatures, record.SelectedFeatures);
					// Only features new to the selection or with changed parameters are measured.
					// For example, if the record saved features A and B and the element now
					// selects A, B and C, only C is measured and added to the existing list.
					if (newFeatures != null && newFeatures.Count > 0)
					{
						// Invalidates every record of this element in all regions, since their
						// saved selections no longer match; only the record for the current region
						// is marked valid again below.
						this.SetMeasurementRecordValidity(element, false);//置记录为不合法
						FeatureMeasurer.Measure(imageAccessor, element, newFeatures, measurements);//只对发生改变的特征进行测量
					}
					//根据特征选择结果调整测量结果的顺序，调整完成后，测量结果集合的个数与特征选择结果的特征节点的个数相等。
					measurements = InteractiveMeasurementHelper.SynchronizeMeasurementsWithFeatures(selectedFeatures, measurements);

					//更新记录
					record.IsValid = true;
					// A clone is stored so later edits to the element's selection do not change
					// the record's copy, which must keep the old state for the next comparison.
					record.SelectedFeatures = selectedFeatures.Clone() as SelectedFeatures;
					record.Measurements = measurements;

					// The element and the record end up holding the same list instance.
					FeatureMeasurer.SetMeasurements(element, measurements);
				}
			}
		}

		/// <summary>
		/// 对指定的图像对象集合的中的图像对象进行测量。
		/// </summary>
		/// <param name="imageAccessor">存取图像数据的对象。注:不能为空</param>
		/// <param name="elements">要测量的图像对象的集合。注:不能为空</param>
		/// <param name="graphicEditMode">图形对象是否处在编辑模式，True:在编辑模式下, False:不在编辑模式下。
		/// 如果不在编辑状态则使用缓存器中保存的收缩矩阵，如果在编辑状态下则不使用缓存器中的收缩矩阵。</param>
		/// <param name="updateEnforced">是否强制更新，True:强制测量，False:不强制测量</param>
		public void MakeMeasurement(ImageAccessor imageAccessor, IList elements, GraphicEditFlags graphicEditMode, bool updateEnforced)
		{
			// Entries that are not GraphicElement become null through the cast and are then
			// ignored by the single-element overload's null check.
			if (imageAccessor != null && elements != null)
			{
				for (int index = 0; index < elements.Count; index++)
				{
					this.MakeMeasurement(imageAccessor, elements[index] as GraphicElement, graphicEditMode, updateEnforced);
				}
			}
		}

		/// <summary>
		/// 对指定的图像对象集合的中的图像对象进行测量。
		/// </summary>
		/// <param name="imageAccessor">存取图像数据的对象。注:不能为空</param>
		/// <param name="elements">要测量的图像对象的集合。注:不能为空</param>
		/// <param name="graphicEditMode">图形对象是否处在编辑模式，True:在编辑模式下, False:不在编辑模式下。
		/// 如果不在编辑状态则使用缓存器中保存的收缩矩阵，如果在编辑状态下则不使用缓存器中的收缩矩阵。</param>
		public void MakeMeasurement(ImageAccessor imageAccessor, IList elements, GraphicEditFlags graphicEditMode)
		{
			// Not forced, so stored records are reused where the helper finds nothing changed.
			this.MakeMeasurement(imageAccessor, elements, graphicEditMode, false);
		}

		/// <summary>
		/// 对指定的图像对象集合的中的图像对象进行测量。
		/// </summary>
		/// <param name="imageAccessor">存取图像数据的对象。注:不能为空</param>
		/// <param name="elements">要测量的图像对象的集合。注:不能为空</param>
		/// <param name="selectionEnforced">图像对象是否选中，True:图像对象被选中, False:图像对象没有被选中。</param>
		public void MakeMeasurement(ImageAccessor imageAccessor, IList elements, bool selectionEnforced)
		{
			// imageAccessor is not checked here; a null accessor is rejected further down, per
			// element.
			if (elements == null)
				return;
			// The lock is held across the whole batch, so no other call on this recorder can edit
			// records between elements of the list.
			lock (syncObject)
			{
				// True sends each element through the private overload, which forces a fresh
				// measure when the element has no selected features; false uses the list overload
				// with fixed flags and no forcing.
				if (selectionEnforced)
				{
					for (int index = 0; index < elements.Count; index++)
					{
						this.MakeMeasurement(imageAccessor, elements[index] as GraphicElement);
					}
				}
				else
					this.MakeMeasurement(imageAccessor, elements, GraphicEditFlags.NoBoundingRectsDisplay | GraphicEditFlags.NoQuickList);
			}
		}

		/// <summary>
		/// 对指定的图像对象集合的中的图像对象进行测量。
		/// </summary>
		/// <param name="imageAccessor">存取图像数据的对象。注:不能为空</param>
		/// <param name="elements">要测量的图像对象的集合。注:不能为空</param>
		public void MakeMeasurement(ImageAccessor imageAccessor, IList elements)
		{
			this.MakeMeasurement(imageAccessor, elements, true);
		}

		/// <summary>
		/// 对指定图层集合中的图像对象进行测量。
		/// </summary>
		/// <param name="imageAccessor">存取图像数据的对象。注:不能为空</param>
		/// <param name="layers">图层集合。注:不能为空</param>
		/// <param name="selectionEnforced">图像对象是否选中，True:图像对象被选中, False:图像对象没有被选中。</param>
		public void MakeMeasurement(ImageAccessor imageAccessor, GraphicLayerCollection layers, bool selectionEnforced)
		{
			// Same split as the list overload, but no batch lock is taken, so locking happens per
			// element.
			if (layers == null)
				return;
			if (selectionEnforced)
			{
				List<GraphicElement> elements = layers.GetAllElements();
				for (int index = 0; index < elements.Count; index++)
				{
					// Elements are typed GraphicElement here, so this resolves to the private
					// two-argument overload.
					this.MakeMeasurement(imageAccessor, elements[index]);
				}
			}
			else
				this.MakeMeasurement(imageAccessor, layers, GraphicEditFlags.NoBoundingRectsDisplay | GraphicEditFlags.NoQuickList);
		}

		/// <summary>
		/// 对指定图层集合中的图像对象进行测量。
		/// </summary>
		/// <param name="imageAccessor">存取图像数据的对象。注:不能为空</param>
		/// <param name="layers">图层集合。注:不能为空</param>
		public void MakeMeasurement(ImageAccessor imageAccessor, GraphicLayerCollection layers)
		{
			this.MakeMeasurement(imageAccessor, layers, true);
		}

		/// <summary>
		/// 对指定的所有图层中的图像对象进行测量。
		/// 每一次都会重新执行测量，要是感觉当前的测量结果是正确的，可以使用其他带有updateEnforced参数的一些重载版本，将目前的测量结果使用原来记录上的测量结果。
		/// </summary>
		/// <param name="imageAccessor">存取图像数据的对象。注:不能为空</param>
		/// <param name="layers">图层集合。注:不能为空</param>
		/// <param name="graphicEditMode">图形对象是否处在编辑模式，True:在编辑模式下, False:不在编辑模式下。
		/// 如果不在编辑状态则使用缓存器中保存的收缩矩阵，如果在编辑状态下则不使用缓存器中的收缩矩阵。</param>
		/// <param name="updateEnforced">是否强制更新:true强制更新,fasle属性
		/// 没有更新之前，不会再做更新
		/// </param>
		public void MakeMeasurement(ImageAccessor imageAccessor, GraphicLayerCollection layers, GraphicEditFlags graphicEditMode, bool updateEnforced)
		{
			// The layers are flattened and each element is handled on its own, taking the lock per
			// element.
			if (layers == null)
				return;
			List<GraphicElement> elements = layers.GetAllElements();
			for (int index = 0; index < elements.Count; index++)
			{
				this.MakeMeasurement(imageAccessor, elements[index], graphicEditMode, updateEnforced);
			}
		}

		public void MakeMeasurement(ImageAccessor imageAccessor, GraphicLayerCollection layers, GraphicEditFlags graphicEditMode)
		{
			this.MakeMeasurement(imageAccessor, layers, graphicEditMode, false);
		}

		/// <summary>
		/// 对指定的图形元素进行测量。
		/// </summary>
		/// <param name="imageAccessor">存取图像数据的对象。注:不能为空</param>
		/// <param name="element">图形元素。</param>
		/// <param name="measureEnabled">是否进行测量，True:进行测量, False:不进行测量。</param>
		/// <param name="graphicEditMode">图形对象是否处在编辑模式，True:在编辑模式下, False:不在编辑模式下。
		/// 如果不在编辑状态则使用缓存器中保存的收缩矩阵，如果在编辑状态下则不使用缓存器中的收缩矩阵。</param>
		public void MakeMeasurement(ImageAccessor imageAccessor, GraphicElement element, bool measureEnabled, GraphicEditFlags graphicEditMode)
		{
			// With measurement disabled the element's results are cleared and all its records,
			// across every region, are marked invalid but kept in storage.
			if (imageAccessor != null && element != null)
			{
				if (measureEnabled)
					this.MakeMeasurement(imageAccessor, element, graphicEditMode);
				else
				{
					FeatureMeasurer.SetMeasurements(element, null);
					this.SetMeasurementRecordValidity(element, false);
				}
			}
		}

		/// <summary>
		/// Walks one layer's own Elements collection and never forces a fresh measure.
		/// </summary>
		public void MakeMeasurement(ImageAccessor imageAccessor, GraphicLayer layer, GraphicEditFlags graphicEditMode)
		{
			if (layer != null)
			{
				foreach (GraphicElement element in layer.Elements)
				{
					this.MakeMeasurement(imageAccessor, element, graphicEditMode);
				}
			}
		}

		/// <summary>
		/// 对指定的图形元素进行测量。
		/// </summary>
		/// <param name="imageAccessor">存取图像数据的对象。注:不能为空</param>
		/// <param name="element">图形元素</param>
		/// <param name="graphicEditMode">图形对象是否处在编辑模式，True:在编辑模式下, False:不在编辑模式下。
		/// 如果不在编辑状态则使用缓存器中保存的收缩矩阵，如果在编辑状态下则不使用缓存器中的收缩矩阵。</param>
		public void MakeMeasurement(ImageAccessor imageAccessor, GraphicElement element, GraphicEditFlags graphicEditMode)
		{
			// Not forced, so a matching unchanged record is reused.
			this.MakeMeasurement(imageAccessor, element, graphicEditMode, false);
		}

		public void MakeMeasurement(ImageAccessor imageAccessor, GraphicElement element, GraphicEditFlags graphicEditMode, bool updateEnforced)
		{
			// Main decision point: elements with measurement hidden or drawing unfinished are left
			// untouched, and so are images whose bounds are invalid on either axis.
			if (imageAccessor != null && element != null && element.IsMeasurementVisible && element.IsDrawingFinished)
			{
				//查看图像是否有效，如果无效则不进行测量
				if (!imageAccessor.Bounds.ValidX || !imageAccessor.Bounds.ValidY)
					return;

				// Timing runs only when measurement tracing is switched on, and the section is
				// stopped after the lock is released.
				TimingSection timingSection = null;
				//以下代码，用于测时
				if (TraceSettings.Measurement)
					timingSection = new TimingSection(this, TimingSectionIndexesMicroBox.Measurement_MakeMeasurement, "MakeMeasurement");
				lock (syncObject)
				{
					// Forced: all records of the element are invalidated, the element is cleared
					// and measured again, and the record for this region is updated or added from
					// the new results.
					if (updateEnforced)
					{
						this.SetMeasurementRecordValidity(element, false);
						InteractiveMeasurementRecorder.UpdateMeasurement(imageAccessor, element, graphicEditMode);
						this.UpdateMeasurementRecord(element, imageAccessor.Bounds);
					}
					else
					{
						//获取该图像对象的, 而且其SubsetBounds与当前图像对象一致的测量结果记录
						InteractiveMeasurementRecord record = this.GetLastMeasurementRecord(element, imageAccessor.Bounds);
						// First measure of this element in this region.
						if (record == null)//测量记录不存在
						{
							InteractiveMeasurementRecorder.UpdateMeasurement(imageAccessor, element, graphicEditMode);
							this.AddNewMeasurementRecord(element, imageAccessor.Bounds);
						}
						else if (InteractiveMeasurementHelper.IsRecordChanged(element, record))//测量的前提条件有所改变，则需要重新计算测量记录
						{
							// The helper reports that the element differs from what the record
							// saved, so every record of the element is invalidated and this
							// region's record is rebuilt.
							this.SetMeasurementRecordValidity(element, false);
							InteractiveMeasurementRecorder.UpdateMeasurement(imageAccessor, element, graphicEditMode);
							this.UpdateMeasurementRecord(element, imageAccessor.Bounds);
						}
						else//测量记录存在，而且测量的前提条件也未改变
						{
							// Reuse path: the record counts as valid only when it holds
							// measurements; its list is reshaped to the current selection and
							// written back onto the element.
							record.IsValid = record.Measurements != null;
							record.Measurements = InteractiveMeasurementHelper.SynchronizeMeasurementsWithFeatures(
								InteractiveMeasurementHelper.GetSelectedFeatures(element), record.Measurements);
							FeatureMeasurer.SetMeasurements(element, record.Measurements);
						}
					}
				}
				if (timingSection != null)
					timingSection.Stop();
			}
		}

		/// <summary>
		/// 对指定的图形元素进行测量, 并且不改变该图形元素, 而外部对象需要使用该返回值。
		/// </summary>
		/// <param name="imageAccessor">存取图像数据的对象。注:不能为空</param>
		/// <param name="element">图形元素。</param>
		/// <param name="graphicEditMode">图形对象是否处在编辑模式，True:在编辑模式下, False:不在编辑模式下。
		/// 如果不在编辑状态则使用缓存器中保存的收缩矩阵，如果在编辑状态下则不使用缓存器中的收缩矩阵。</param>
		/// <returns>测量的结果集合。指定的图形元素为空时则返回空值。</returns>
		public IList<MeasureResult> MakeMeasurementWithoutElementChange(ImageAccessor imageAccessor, GraphicElement element, GraphicEditFlags graphicEditMode)
		{
			// Not forced, so a matching unchanged record is returned as is.
			return this.MakeMeasurementWithoutElementChange(imageAccessor, element, graphicEditMode, false);
		}

		/// <summary>
		/// 对指定的图形元素进行测量, 并且不改变该图形元素, 而外部对象需要使用该返回值。
		/// </summary>
		/// <param name="imageAccessor">存取图像数据的对象。注:不能为空</param>
		/// <param name="element">图形元素。</param>
		/// <param name="graphicEditMode">图形对象是否处在编辑模式，True:在编辑模式下, False:不在编辑模式下。
		/// 如果不在编辑状态则使用缓存器中保存的收缩矩阵，如果在编辑状态下则不使用缓存器中的收缩矩阵。</param>
		/// <param name="updateEnforced">是否强制更新:true强制更新,fasle属性
		/// 没有更新之前，不会再做更新
		/// </param>
		/// <returns>测量的结果集合。指定的图形元素为空时则返回空值。</returns>
		public IList<MeasureResult> MakeMeasurementWithoutElementChange(ImageAccessor imageAccessor, GraphicElement element, GraphicEditFlags graphicEditMode, bool updateEnforced)
		{
			// Stays null when any precondition fails, which is what callers receive in that case.
			IList<MeasureResult> measurements = null;
			// Same gates as the element-changing overload, joined into a single condition instead
			// of an early return.
			if (imageAccessor != null && element != null && element.IsMeasurementVisible && imageAccessor.Bounds.ValidX && imageAccessor.Bounds.ValidY && element.IsDrawingFinished)
			{
				// Unlike MakeMeasurement, timing here does not depend on the trace setting.
				TimingSection timingSection = new TimingSection(this, TimingSectionIndexesMicroBox.Measurement_MakeMeasurementWithoutElementChange, "MakeMeasurementWithoutElementChange");

				lock (syncObject)
				{
					if (updateEnforced)
					{
						this.SetMeasurementRecordValidity(element, false);
						// The list returned by the measurer, reshaped to the selection, is what
						// gets stored; the record is not filled from the element's results.
						measurements = FeatureMeasurer.Measure(element, graphicEditMode, imageAccessor);
						measurements = InteractiveMeasurementHelper.SynchronizeMeasurementsWithFeatures(
							InteractiveMeasurementHelper.GetSelectedFeatures(element), measurements);
						// Updates the record for this region, or adds one if none exists, with the
						// returned list.
						this.UpdateMeasurementRecord(element, imageAccessor.Bounds, measurements);
					}
					else
					{
						//获取该图像对象的, 而且其SubsetBounds与当前图像对象一致的测量结果记录
						InteractiveMeasurementRecord record = this.GetLastMeasurementRecord(element, imageAccessor.Bounds);
						if (record == null)//测量记录不存在
						{
							measurements = FeatureMeasurer.Measure(element, graphicEditMode, imageAccessor);
							measurements = InteractiveMeasurementHelper.SynchronizeMeasurementsWithFeatures(
								InteractiveMeasurementHelper.GetSelectedFeatures(element), measurements);
							this.AddNewMeasurementRecord(element, imageAccessor.Bounds, measurements);
						}
						else if (InteractiveMeasurementHelper.IsRecordChanged(element, record))//测量的前提条件有所改变，则需要重新计算测量记录
						{
							this.SetMeasurementRecordValidity(element, false);
							measurements = FeatureMeasurer.Measure(element, graphicEditMode, imageAccessor);
							measurements = InteractiveMeasurementHelper.SynchronizeMeasurementsWithFeatures(
								InteractiveMeasurementHelper.GetSelectedFeatures(element), measurements);
							this.UpdateMeasurementRecord(element, imageAccessor.Bounds, measurements);
						}
						else//测量记录存在，而且测量的前提条件也未改变
						{
							record.IsValid = record.Measurements != null;
							record.Measurements = InteractiveMeasurementHelper.SynchronizeMeasurementsWithFeatures(
								InteractiveMeasurementHelper.GetSelectedFeatures(element), record.Measurements);
							// The caller receives the record's own list instance, so changing it
							// changes the cached record.
							measurements = record.Measurements;
						}
					}
				}
				timingSection.Stop();
			}
			return measurements;
		}

		/// <summary>
		/// 对指定的图形元素进行测量, 并且不改变该图形元素和测量记录集合中的测量记录。
		/// </summary>
		/// <param name="imageAccessor">存取图像数据的对象。注:不能为空</param>
		/// <param name="element">图形元素。</param>
		/// <param name="graphicEditMode">图形对象是否处在编辑模式，True:在编辑模式下, False:不在编辑模式下。
		/// 如果不在编辑状态则使用缓存器中保存的收缩矩阵，如果在编辑状态下则不使用缓存器中的收缩矩阵。</param>
		/// <param name="updateEnforced">是否强制更新:true强制更新,fasle属性
		/// 没有更新之前，不会再做更新
		/// </param>
		/// <returns>测量的结果集合。指定的图形元素为空时则返回空值。</returns>
		public IList<MeasureResult> MakeMeasurementWithoutRecordsChange(ImageAccessor imageAccessor, GraphicElement element, GraphicEditFlags graphicEditMode, bool updateEnforced)
		{
			// Follows the same steps as MakeMeasurementWithoutElementChange, except that it never
			// calls SetMeasurementRecordValidity, so records of this element in other regions keep
			// their flags.
			IList<MeasureResult> measurements = null;
			if (imageAccessor != null && element != null && element.IsMeasurementVisible && imageAccessor.Bounds.ValidX && imageAccessor.Bounds.ValidY && element.IsDrawingFinished)
			{
				TimingSection timingSection = new TimingSection(this, TimingSectionIndexesMicroBox.Measurement_MakeMeasurementWithoutRecordsChange, "MakeMeasurementWithoutRecordsChange");

				lock (syncObject)
				{
					if (updateEnforced)
					{
						measurements = FeatureMeasurer.Measure(element, graphicEditMode, imageAccessor);
						//元素应该同测量算法绑定
						measurements = InteractiveMeasurementHelper.SynchronizeMeasurementsWithFeatures(
							InteractiveMeasurementHelper.GetSelectedFeatures(element), measurements);
						// Stores the new list in this region's record, adding the record when none
						// exists.
						this.UpdateMeasurementRecord(element, imageAccessor.Bounds, measurements);
					}
					else
					{
						//获取该图像对象的, 而且其SubsetBounds与当前图像对象一致的测量结果记录
						InteractiveMeasurementRecord record = this.GetLastMeasurementRecord(element, imageAccessor.Bounds);
						if (record == null)//测量记录不存在
						{
							measurements = FeatureMeasurer.Measure(element, graphicEditMode, imageAccessor);
							//元素应该同测量算法绑定
							measurements = InteractiveMeasurementHelper.SynchronizeMeasurementsWithFeatures(
								InteractiveMeasurementHelper.GetSelectedFeatures(element), measurements);
							// First measure in this region, so a record is added holding the
							// returned list.
							this.AddNewMeasurementRecord(element, imageAccessor.Bounds, measurements);
						}
						else if (InteractiveMeasurementHelper.IsRecordChanged(element, record))//测量的前提条件有所改变，则需要重新计算测量记录
						{
							measurements = FeatureMeasurer.Measure(element, graphicEditMode, imageAccessor);
							//元素应该同测量算法绑定
							measurements = InteractiveMeasurementHelper.SynchronizeMeasurementsWithFeatures(
								InteractiveMeasurementHelper.GetSelectedFeatures(element), measurements);
							// The helper found the element changed, so this region's record is
							// overwritten with the new list.
							this.UpdateMeasurementRecord(element, imageAccessor.Bounds, measurements);
						}
						else//测量记录存在，而且测量的前提条件也未改变
						{
							record.IsValid = record.Measurements != null;
							record.Measurements = InteractiveMeasurementHelper.SynchronizeMeasurementsWithFeatures(
								InteractiveMeasurementHelper.GetSelectedFeatures(element), record.Measurements);
							measurements = record.Measurements;
						}
					}
				}
				timingSection.Stop();
			}
			return measurements;
		}

		/// <summary>
		/// 按照指定的条件获取最近记录的的交互测量结果。
		/// 返回的实例是目前正在保存的记录的一个引用, 所以只能用作符合查询条件, 而不能对所属的测量结果进行更改。
		/// </summary>
		/// <param name="element">图形元素</param>
		/// <param name="subsetBounds">子集范围</param>
		/// <returns>单点交互测量的结果。还没有进行过测量时则返回空值。</returns>
		public InteractiveMeasurementRecord GetLastMeasurementRecord(GraphicElement element, SubsetBounds subsetBounds)
		{
			// A linear scan that returns the first record whose element name and region both
			// match; records are appended in AddNewMeasurementRecord, so the earliest added wins
			// when two match.
			if (element != null && this.InteractiveMeasurementStorage.Records != null)
			{
				lock (syncObject)
				{
					for (int index = 0; index < this.InteractiveMeasurementStorage.Records.Count; index++)
					{
						InteractiveMeasurementRecord record = this.InteractiveMeasurementStorage.Records[index];
						// Names are compared as strings; the region test is delegated to
						// SubsetBounds.Matches.
						if (record != null && element.UniqueName == record.ElementUniqueName && subsetBounds.Matches(record.SubsetBounds))
						{
							return record;
						}
					}
				}
			}

			// Null means no record yet, and callers treat it as the cue to measure and add one.
			return null;
		}

		/// <summary>
		/// 设置测量结果的合法性。
		/// </summary>
		/// <param name="elements">元素集合</param>
		/// <param name="valid">合法性:true代表合法，false代表不合法</param>
		public void SetMeasurementRecordValidity(IList elements, bool valid)
		{
			// A null list returns at once.
			if (elements == null)
				return;
			lock (syncObject)
			{
				// Non-GraphicElement entries become null; GetMeasurementRecords returns null for
				// them and the static setter ignores a null collection, so they change nothing.
				for (int index = 0; elements != null && index < elements.Count; index++)
				{
					GraphicElement element = elements[index] as GraphicElement;
					this.SetMeasurementRecordValidity(element, valid);
				}
			}
		}

		/// <summary>
		/// 设置测量结果的合法性。
		/// </summary>
		public void SetMeasurementRecordValidity(IList elements, bool valid, int classId)
		{
			if (elements == null)
				return;
			lock (syncObject)
			{
				for (int index = 0; elements != null && index < elements.Count; index++)
				{
					GraphicElement element = elements[index] as GraphicElement;
					// Only elements whose ClassId equals classId have their records changed.
					if (element.ClassId == classId)
						this.SetMeasurementRecordValidity(element, valid);
				}
			}
		}

		#region private method

		#region 静态方式

		/// <summary>
		/// 更新测量结果
		/// </summary>
		/// <param name="imageAccessor">存取数字图像数据的对象。注:不能为空</param>
		/// <param name="element">要测量的图层对象。注:不能为空</param>
		/// <param name="graphicEditMode">图形对象是否处在编辑模式，True:在编辑模式下, False:不在编辑模式下。
		/// 如果不在编辑状态则使用缓存器中保存的收缩矩阵，如果在编辑状态下则不使用缓存器中的收缩矩阵。</param>
		private static void UpdateMeasurement(ImageAccessor imageAccessor, GraphicElement element, GraphicEditFlags graphicEditMode)
		{
			//清除上次的测量结果
			FeatureMeasurer.SetMeasurements(element, null, false);//清除测量算法产生的中间结果
			//测量
			FeatureMeasurer.Measure(imageAccessor, element, graphicEditMode);
			//记录新添加的特征的选中顺序
			InteractiveMeasurementHelper.ReorderMeasurements(element);
		}

		/// <summary>
		/// 设置测量记录集合中所有测量记录的合法性
		/// </summary>
		/// <param name="records">测量记录集合</param>
		/// <param name="valid">合法性:true代表合法，false代表不合法</param>
		private static void SetMeasurementRecordValidity(InteractiveMeasurementRecordCollection records, bool valid)
		{
			//纠正存储里的无效的记录
			if (records != null && records.Count > 0)
			{
				// Sets the same flag on every record in the collection, whatever region it belongs
				// to.
				for (int index = 0; records != null && index < records.Count; index++)
				{
					InteractiveMeasurementRecord record = records[index];
					if (record != null)
						record.IsValid = valid;
				}
			}
		}
		#endregion

		/// <summary>
		/// 对指定的图形元素进行测量。
		/// </summary>
		/// <param name="imageAccessor">存取图像数据的对象。注:不能为空</param>
		/// <param name="element">图形元素</param>
		private void MakeMeasurement(ImageAccessor imageAccessor, GraphicElement element)
		{
			// A null element is ignored.
			if (element != null)
			{
				//未选取特征时，系统默认选择"标准的特征选择集合标记"。
				//检查缓存中的记录是否为"标准的特征选择集合标记"
				SelectedFeatures selectedFeatures = InteractiveMeasurementHelper.GetSelectedFeatures(element);
				if (selectedFeatures == null)
				{
					// With no selection the element is measured with updateEnforced set, so its
					// records are invalidated and rebuilt instead of reused.
					this.MakeMeasurement(imageAccessor, element, GraphicEditFlags.NoBoundingRectsDisplay | GraphicEditFlags.NoQuickList, true);
					return;
				}

				// With a selection the cached path is taken, reusing the record when nothing has
				// changed.
				this.MakeMeasurement(imageAccessor, element, GraphicEditFlags.NoBoundingRectsDisplay | GraphicEditFlags.NoQuickList);
			}
		}

		/// <summary>
		/// 设置单点交互测量结果的合法性
		/// </summary>
		/// <param name="element">测量对象</param>
		/// <param name="subsetBounds">子集范围</param>
		/// <param name="valid">合法性:true代表合法，false代表不合法</param>
		private void SetMeasurementRecordValidity(GraphicElement element, SubsetBounds subsetBounds, bool valid)
		{
			// The lookup takes the lock itself and runs before this method takes it.
			InteractiveMeasurementRecord measurementRecord = this.GetLastMeasurementRecord(element, subsetBounds);
			lock (syncObject)
			{
				if (measurementRecord != null)
					measurementRecord.IsValid = valid;
			}
		}

		/// <summary>
		/// 设置测量结果的合法性。
		/// </summary>
		/// <param name="element">元素</param>
		/// <param name="valid">合法性:true代表合法，false代表不合法</param>
		private void SetMeasurementRecordValidity(GraphicElement element, bool valid)
		{
			// The collection is new but holds the same record objects as storage, so flags set on
			// them reach the stored records.
			InteractiveMeasurementRecordCollection records = this.GetMeasurementRecords(element);
			lock (syncObject)
			{
				SetMeasurementRecordValidity(records, valid);
			}
		}

		/// <summary>
		/// 将指定的图形元素的所有测量记录组成一个集合
		/// </summary>
		/// <param name="element">元素</param>
		/// <returns>指定元素的所有测量记录组成的集合</returns>
		private InteractiveMeasurementRecordCollection GetMeasurementRecords(GraphicElement element)
		{
			// Returns null for a null element or missing Records, and an empty collection when
			// nothing matches.
			if (element != null && this.InteractiveMeasurementStorage.Records != null)
			{
				InteractiveMeasurementRecordCollection records = new InteractiveMeasurementRecordCollection();
				lock (syncObject)
				{
					for (int index = 0; this.InteractiveMeasurementStorage != null && index < this.InteractiveMeasurementStorage.Records.Count; index++)
					{
						InteractiveMeasurementRecord record = this.InteractiveMeasurementStorage.Records[index];
						if (record != null && record.ElementUniqueName == element.UniqueName)
						{
							records.Add(record);
						}
					}
				}
				return records;
			}
			return null;
		}

		/// <summary>
		/// 添加单点交互测量的记录。
		/// </summary>
		/// <param name="element">测量的对象</param>
		/// <param name="subsetBounds">子集范围</param>
		private void AddNewMeasurementRecord(GraphicElement element, SubsetBounds subsetBounds)
		{
			// Builds the record from the results currently on the element.
			this.AddNewMeasurementRecord(element, subsetBounds, FeatureMeasurer.GetMeasurements(element));
		}

		/// <summary>
		/// 添加单点交互测量的记录。
		/// </summary>
		/// <param name="element">测量的元素</param>
		/// <param name="subsetBounds">子集范围</param>
		/// <param name="measurements">测量记录</param>
		private void AddNewMeasurementRecord(GraphicElement element, SubsetBounds subsetBounds, IList<MeasureResult> measurements)
		{
			//查看参数是否合法
			if (element == null || subsetBounds == null)
				return;

			// An unnamed element is given a GUID name so this record and later lookups share a
			// stable key; this changes the element itself.
			if (string.IsNullOrEmpty(element.UniqueName))
				element.UniqueName = Guid.NewGuid().ToString();
			// The geometry and a clone of the bounds are captured so later changes to the element
			// or the accessor do not change the record's key; a null list makes the record
			// invalid.
			InteractiveMeasurementRecord record = new InteractiveMeasurementRecord() { ElementUniqueName = element.UniqueName, 
				ElementGeometry = InteractiveMeasurementHelper.GetRenderGeometry(element), SubsetBounds = subsetBounds.Clone(), 
				Measurements = measurements, IsValid = measurements != null };
			// The selection is copied only when present; otherwise the record's SelectedFeatures
			// stays unset.
			SelectedFeatures tmpList = InteractiveMeasurementHelper.GetSelectedFeatures(element);
			if (tmpList != null)
				record.SelectedFeatures = tmpList.Clone() as SelectedFeatures;

			//将记录加入集合里
			lock (this.InteractiveMeasurementStorage.Records.SyncRoot)
			{
				// Adding locks the collection's SyncRoot rather than syncObject.
				this.InteractiveMeasurementStorage.Records.Add(record);
			}
		}

		/// <summary>
		/// 更新单点交互测量的记录
		/// </summary>
		/// <param name="elements">元素的集合</param>
		/// 更新记录
		/// <param name="subsetBounds">子集范围</param>
		private void UpdateMeasurementRecord(IList<GraphicElement> elements, SubsetBounds subsetBounds)
		{
			// Only elements holding at least one result are touched; elements with a null or empty
			// list keep their old records.
			if (elements != null)
			{
				foreach (GraphicElement element in elements)
				{
					IList<MeasureResult> measurements = FeatureMeasurer.GetMeasurements(element);
					if (measurements != null && measurements.Count >= 1)
					{
						//记录新添加的特征的选中顺序
						InteractiveMeasurementHelper.ReorderMeasurements(element);
						//更新记录
						this.SetMeasurementRecordValidity(element, false);
						// All records of the element were just invalidated; this one is rebuilt
						// for the given region and becomes valid when measurements is not null.
						this.UpdateMeasurementRecord(element, subsetBounds);
					}
				}
			}
		}

		/// <summary>
		/// 更新单点交互测量的记录
		/// </summary>
		/// <param name="element">元素</param>
		/// <param name="subsetBounds">子集范围</param>
		private void UpdateMeasurementRecord(GraphicElement element, SubsetBounds subsetBounds)
		{
			// Takes the results currently on the element.
			this.UpdateMeasurementRecord(element, subsetBounds, FeatureMeasurer.GetMeasurements(element));
		}

		/// <summary>
		/// 更新单点交互测量的记录
		/// </summary>
		/// <param name="element">元素</param>
		/// <param name="subsetBounds">子集范围</param>
		/// <param name="measurements">测量记录</param>
		private void UpdateMeasurementRecord(GraphicElement element, SubsetBounds subsetBounds, IList<MeasureResult> measurements)
		{
			// The matching record is updated in place: new measurements, fresh geometry, validity
			// from whether the list is null, and a new selection copy only when one exists,
			// otherwise the old one stays.
			InteractiveMeasurementRecord record = this.GetLastMeasurementRecord(element, subsetBounds);
			//找到则直接进行处理
			if (record != null)
			{
				record.Measurements = measurements;
				record.ElementGeometry = InteractiveMeasurementHelper.GetRenderGeometry(element);
				record.IsValid = measurements != null;
				SelectedFeatures tmpList = InteractiveMeasurementHelper.GetSelectedFeatures(element);
				if (tmpList != null)
					record.SelectedFeatures = tmpList.Clone() as SelectedFeatures;
			}
			//未定位到记录则添加新的记录
			else
			{
				// No record for this element and region yet, so one is added.
				this.AddNewMeasurementRecord(element, subsetBounds, measurements);
			}
		}

		#endregion
	}
}
