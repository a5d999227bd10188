/*
 * Exposes a function's generalized properties as dynamic members, so callers can read and write
 * them by name. It raises PropertyChanged only for properties whose values changed. Each update
 * request from the view model compares every property with a cache kept per function object. The
 * cache is cleared when the view model's function changes. Writes set the property directly and
 * notify the view model through Invalidate.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
	using System;
	using System.ComponentModel;
	using System.Dynamic;
	using System.Linq;
	using System.Threading;

	using Zenlelio.Micro.Diagnostics;
	using Zenlelio.Micro.Processing.Reflection;
	using Zenlelio.Micro.Reflection;

	internal class FunctionProxy : DynamicObject, INotifyPropertyChanged
	{
		#region Fields

		[NotNull]
		private readonly FunctionViewModel functionViewModel;

		/// <summary>
		/// Identifies the function the cache was built for; held weakly and compared only by
		/// identity.
		/// </summary>
		private WeakReference cachedFunction;
		private PropertyChangedEventHandler propertyChanged;

		#endregion

		#region Constructors and Destructors

		public FunctionProxy([NotNull] FunctionViewModel functionViewModel)
		{
			if (functionViewModel == null)
			{
				throw new ArgumentNullException("functionViewModel");
			}

			this.functionViewModel = functionViewModel;
			// When a function is already present, fills the cache and raises a first change event
			// for every property.
			if (Function != null)
			{
				this.OnViewModelUpdateRequested(this.functionViewModel, EventArgs.Empty);
			}

			// Subscribes through WeakEventHandler.Wrap, passing a callback that removes the
			// handler from ChildViewModelUpdateRequested.
			this.FunctionViewModel.ChildViewModelUpdateRequested += WeakEventHandler.Wrap(
				OnViewModelUpdateRequested,
				h => functionViewModel.ChildViewModelUpdateRequested -= h);

			if (ObjectObserver.Instance.TrackFunctions)
			{
				ObjectObserver.Instance.Register(this);
			}
		}

		#endregion

		#region Public Events

		public event PropertyChangedEventHandler PropertyChanged
		{
			// Lock-free add: combines with the current delegate and retries the compare-exchange
			// until no other thread replaced the field in between.
			add
			{
				PropertyChangedEventHandler oldDelegate;
				PropertyChangedEventHandler currentDelegate = this.propertyChanged;
				do
				{
					oldDelegate = currentDelegate;
					PropertyChangedEventHandler newDelegate = (PropertyChangedEventHandler)Delegate.Combine(oldDelegate, value);
					currentDelegate = Interlocked.CompareExchange(ref this.propertyChanged, newDelegate, oldDelegate);
				}
				while (currentDelegate != oldDelegate);
			}

			// Same retry loop as add, using Delegate.Remove instead of Combine.
			remove
			{
				PropertyChangedEventHandler oldDelegate;
				PropertyChangedEventHandler currentDelegate = this.propertyChanged;
				do
				{
					oldDelegate = currentDelegate;
					PropertyChangedEventHandler newDelegate = (PropertyChangedEventHandler)Delegate.Remove(oldDelegate, value);
					currentDelegate = Interlocked.CompareExchange(ref this.propertyChanged, newDelegate, oldDelegate);
				}
				while (currentDelegate != oldDelegate);
			}
		}

		#endregion

		#region Public Properties

		[CanBeNull]
		public FunctionBase Function
		{
			get
			{
				return this.functionViewModel.Function;
			}
		}

		[NotNull]
		public FunctionViewModel FunctionViewModel
		{
			get
			{
				return this.functionViewModel;
			}
		}

		#endregion

		#region Public Methods and Operators

		public void Invalidate()
		{
			this.FunctionViewModel.OnFunctionPropertyValueChanged();
		}

		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			GeneralizedFunction generalizedFunction = this.FunctionViewModel.GeneralizedFunction;
			// Names are matched exactly. Unknown names, or no generalized function, fall back to
			// DynamicObject, which returns false.
			IFunctionProperty functionProperty = generalizedFunction == null ? null : generalizedFunction.FunctionProperties.FirstOrDefault(fp => fp.Name == binder.Name);
			if (functionProperty == null)
			{
				return base.TryGetMember(binder, out result);
			}

			result = functionProperty.Value;
			return true;
		}

		public override bool TrySetMember(SetMemberBinder binder, object value)
		{
			GeneralizedFunction generalizedFunction = this.FunctionViewModel.GeneralizedFunction;
			IFunctionProperty functionProperty = generalizedFunction == null ? null : generalizedFunction.FunctionProperties.FirstOrDefault(fp => fp.Name == binder.Name);
			if (functionProperty == null)
			{
				return base.TrySetMember(binder, value);
			}

			// Returns true for any known property name, whether or not a new value was written.
			if (functionProperty.Value != value)
			{
				functionProperty.Value = value;
				Invalidate();
			}

			return true;
		}

		#endregion

		#region Methods

		private void OnPropertyChanged(string name)
		{
			if (this.propertyChanged != null)
			{
				this.propertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		private void OnViewModelUpdateRequested(object sender, EventArgs e)
		{
			// Must run first so a new function's values are never compared with the previous
			// function's cache.
			this.CheckFunctionChanged();

			GeneralizedFunction generalizedFunction = this.FunctionViewModel.GeneralizedFunction;
			if (generalizedFunction != null)
			{
				foreach (IFunctionProperty item in generalizedFunction.FunctionProperties)
				{
					this.RaisePropertyChangedIfNecessary(item);
				}
			}
		}

		private void CheckFunctionChanged()
		{
			FunctionBase function = this.Function;
			// Also true on the first call and when the old function has been collected; the cache
			// is then cleared and every property is reported on this pass.
			if (this.cachedFunction == null || this.cachedFunction.Target != function)
			{
				this.cachedFunction = function == null ? null : new WeakReference(function);
				this.functionPropertyCache.Clear();
			}
		}

		/// <summary>
		/// Last seen value per property name: value types as boxed values, reference types as weak
		/// references, or null.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<string, object>
			functionPropertyCache = new System.Collections.Generic.Dictionary<string, object>();

		/// <summary>
		/// Raises an event if the property value changed since the previous call.
		/// </summary>
		/// <param name="item">generalized function property</param>
		private void RaisePropertyChangedIfNecessary(IFunctionProperty item)
		{
			// Value types compare with Equals: a cached 5 and a current 5 raise nothing, while 5
			// then 6 raises an event.
			if (item.PropertyType.IsValueType)
			{
				object oldValue;
				bool oldValueDefined = this.functionPropertyCache.TryGetValue(item.Name, out oldValue);
				this.functionPropertyCache[item.Name] = item.Value;
				if (!oldValueDefined || !object.Equals(oldValue, item.Value))
				{
					this.OnPropertyChanged(item.Name);
				}
			}
			else
			{
				object oldValue;
				bool keyExists = this.functionPropertyCache.TryGetValue(item.Name, out oldValue);
				// Reference types compare by identity through the stored weak reference. An event
				// fires when the object differs, the name is new, or the previous object was
				// collected.
				object o = oldValue == null ? null : ((WeakReference)oldValue).Target;
				this.functionPropertyCache[item.Name] = item.Value == null ? null : new WeakReference(item.Value);
				bool changed = o != item.Value || !keyExists || (o == null && oldValue != null);

				if (changed)
				{
					this.OnPropertyChanged(item.Name);
				}
			}
		}

		#endregion

		#region Public Methods and Operators

		public override string ToString()
		{
			return this.GetType().Name + "{ " + this.Function + "}";
		}

		#endregion
	}
}
