/*
 * Runs a processing function directly or through a chain of wrappers, and turns its end, normal or
 * failed, into one Completed event. Each instance holds either a FunctionBase core or another
 * GeneralizedFunction. Execute and ExecuteAsync walk down the chain to the core, and each level
 * first subscribes to the Completed event of the level beneath it. When the core finishes, each
 * level unsubscribes and passes the event up through the overridable OnWrappedFunctionCompleted.
 * Function properties are read from the core once, on demand, and shared by every level of the
 * chain.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Text;

using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

#endregion

namespace Zenlelio.Micro.Processing.Reflection
{
	/// <summary>
	/// 
	/// </summary>
	public class GeneralizedFunction : IDynamicMetadata
	{
		#region Fields

		/// <summary>
		/// Always the innermost function. Wrappers copy it from the instance they wrap, so every
		/// level of a chain reports the same core.
		/// </summary>
		[NotNull]
		private readonly FunctionBase coreFunction;

		/// <summary>
		/// Null for a level that runs the core itself. Otherwise it is the next level down, which
		/// is executed and listened to instead of the core.
		/// </summary>
		[CanBeNull]
		private readonly GeneralizedFunction wrappedGeneralizedFunction;

		/// <summary>
		/// Built on first access only.
		/// </summary>
		private readonly Lazy<IList<IFunctionProperty>> functionProperties;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="GeneralizedFunction"/> class.
		/// </summary>
		/// <param name="coreFunction">The core function.</param>
		/// <exception cref="System.ArgumentNullException">
		/// coreFunction
		/// </exception>
		public GeneralizedFunction(FunctionBase coreFunction)
		{
			if (coreFunction == null)
			{
				throw new ArgumentNullException("coreFunction");
			}

			this.wrappedGeneralizedFunction = null;

			// The lambda reads the field only when Value is first requested, so it sees the core
			// assigned two lines below.
			this.functionProperties = new Lazy<IList<IFunctionProperty>>(() => GetFunctionProperties(this.coreFunction));

			this.coreFunction = coreFunction;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeneralizedFunction"/> class.
		/// </summary>
		/// <param name="generalizedFunction">The generalized function.</param>
		/// <exception cref="System.ArgumentNullException">
		/// generalizedFunction
		/// </exception>
		public GeneralizedFunction(GeneralizedFunction generalizedFunction)
		{
			if (generalizedFunction == null)
			{
				throw new ArgumentNullException("generalizedFunction");
			}

			this.coreFunction = generalizedFunction.coreFunction;
			this.wrappedGeneralizedFunction = generalizedFunction;

			// Forwards to the wrapped instance, so the whole chain shares the list built at the
			// core level.
			this.functionProperties = new Lazy<IList<IFunctionProperty>>(
				() => this.wrappedGeneralizedFunction.FunctionProperties);
		}

		#endregion

		#region Public Events

		/// <summary>
		/// Occurs when a caller receives a callback on the function's logical completion.
		/// </summary>
		public event EventHandler<FunctionCompletedEventArgs> Completed;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the core function.
		/// </summary>
		/// <value>The core function.</value>
		[NotNull]
		public Object CoreFunction
		{
			get
			{
				return this.coreFunction;
			}
		}

		/// <summary>
		/// Gets the function properties.
		/// </summary>
		/// <value>The function properties.</value>
		[NotNull]
		public virtual IList<IFunctionProperty> FunctionProperties
		{
			get
			{
				return this.functionProperties.Value;
			}
		}

		/// <summary>
		/// Gets the wrapped generalized function.
		/// </summary>
		/// <value>The wrapped generalized function.</value>
		[CanBeNull]
		public GeneralizedFunction WrappedGeneralizedFunction
		{
			get
			{
				return this.wrappedGeneralizedFunction;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Executes this instance.
		/// </summary>
		public void Execute()
		{
			this.OnStarting();

			// Subscribing before the call lets a core that completes inside Execute still reach
			// this instance.
			this.RegisterCompletedListener();

			try
			{
				if (this.wrappedGeneralizedFunction != null)
				{
					this.wrappedGeneralizedFunction.Execute();
				}
				else
				{
					this.coreFunction.Execute();
				}
			}
			catch (Exception ex)
			{
				// A synchronous throw is caught and reported as a completion carrying the
				// exception, so callers get a Completed event instead of the exception.
				var args = new FunctionCompletedEventArgs(this.coreFunction, ex, false, null);
				this.UnregisterCompletedListener();
				this.OnWrappedFunctionCompleted(args);
			}
		}

		/// <summary>
		/// Executes this instance asynchronously.
		/// </summary>
		public void ExecuteAsync()
		{
			// Collects any failure to start, so it can be reported through the same Completed path
			// as a normal end.
			Exception exception = null;

			try
			{
				this.OnStarting();

				this.RegisterCompletedListener();

				if (this.wrappedGeneralizedFunction != null)
				{
					this.wrappedGeneralizedFunction.ExecuteAsync();
				}
				else if (!this.coreFunction.ExecuteAsync())
				{
					// The core's ExecuteAsync returning false is treated as the core already
					// running.
					exception = new InvalidOperationException("The core function is already running.");
				}
			}
			catch (Exception ex)
			{
				exception = ex;
			}

			// The failure completion is posted rather than raised here, so Completed arrives after
			// ExecuteAsync has returned, as it would for a real asynchronous run. Without a
			// current context, the default SynchronizationContext queues the callback to the
			// thread pool.
			if (exception != null)
			{
				// #16753 we can't test "return codes" of our wrapper because we don't know if/when it's core will raise the completed event.
				// If the wrapper's ExecuteAsync fails subscribing eventually then we want him to raise an own completed event.
				var args = new FunctionCompletedEventArgs(this.coreFunction, exception, false, null);
				this.UnregisterCompletedListener();

				(SynchronizationContext.Current ?? new SynchronizationContext()).Post(
					param => this.OnWrappedFunctionCompleted(args),
					null);
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(this.GetType().Name).Append(" { CoreFunction = ").Append(this.CoreFunction).Append(" }");

			return sb.ToString();
		}

		/// <summary>
		/// Updates the metadata.
		/// </summary>
		public void UpdateMetadata()
		{
			// Only cores implementing IDynamicMetadata take part. For any other core the call does
			// nothing.
			var dynamicMetadata = this.coreFunction as IDynamicMetadata;
			if (dynamicMetadata != null)
			{
				dynamicMetadata.UpdateMetadata();
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Called when the function starts.
		/// </summary>
		protected virtual void OnStarting()
		{
		}

		/// <summary>
		/// Called when the wrapped function is completed.
		/// </summary>
		/// <param name="e">The <see cref="Micro.FunctionCompletedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnWrappedFunctionCompleted(FunctionCompletedEventArgs e)
		{
			this.RaiseCompleted(e);
		}

		/// <summary>
		/// Raises the completed event.
		/// </summary>
		/// <param name="e">The <see cref="FunctionCompletedEventArgs"/> instance containing the event data.</param>
		protected void RaiseCompleted(FunctionCompletedEventArgs e)
		{
			EventHandler<FunctionCompletedEventArgs> handler = this.Completed;
			if (handler != null)
			{
				// Each level raises the event with itself as sender, so subscribers see the
				// instance they subscribed to, not the core.
				this.Completed.InvokeAll(this, e);
			}
		}

		private static IList<IFunctionProperty> GetFunctionProperties(FunctionBase functionBase)
		{
			// A core that exposes its own properties gets a collection that follows its change
			// notifications. Any other core gets a one-time extraction, wrapped read-only.
			var expose = functionBase as IExposeFunctionProperties;
			IList<IFunctionProperty> fps = expose == null ? FunctionProperty.Extract(functionBase) : new FunctionPropertyCollection(expose);

			return new ReadOnlyCollection<IFunctionProperty>(fps);
		}

		/// <summary>
		/// Each subscription serves one run. The handler detaches itself from the level beneath
		/// before passing the event on, so the next Execute subscribes afresh.
		/// </summary>
		private void OnWrappedFunctionCompleted(object sender, FunctionCompletedEventArgs e)
		{
			this.UnregisterCompletedListener();

			this.OnWrappedFunctionCompleted(e);
		}

		private void UnregisterCompletedListener()
		{
			if (this.wrappedGeneralizedFunction != null)
			{
				this.wrappedGeneralizedFunction.Completed -= this.OnWrappedFunctionCompleted;
			}
			else
			{
				this.coreFunction.Completed -= this.OnWrappedFunctionCompleted;
			}
		}

		private void RegisterCompletedListener()
		{
			if (this.wrappedGeneralizedFunction != null)
			{
				this.wrappedGeneralizedFunction.Completed += this.OnWrappedFunctionCompleted;
			}
			else
			{
				this.coreFunction.Completed += this.OnWrappedFunctionCompleted;
			}
		}

		/// <summary>
		/// Mirrors the property list of an IExposeFunctionProperties core and rebuilds it whenever
		/// that core reports a change. The base class guards access with its own lock object.
		/// </summary>
		private sealed class FunctionPropertyCollection : SynchronizedCollection<IFunctionProperty>
		{
			private readonly IExposeFunctionProperties exposeFp;

			public FunctionPropertyCollection(IExposeFunctionProperties exposeFunctionProperties)
				: base(new Object(), exposeFunctionProperties.GetFunctionProperties())
			{
				exposeFp = exposeFunctionProperties;
				// The handler is attached through WeakEventHandler.Wrap, which also receives the
				// delegate that detaches it.
				exposeFunctionProperties.FunctionPropertiesChanged += WeakEventHandler.Wrap(
					Update,
					h => exposeFunctionProperties.FunctionPropertiesChanged -= h);
			}

			private void Update(Object sender, EventArgs e)
			{
				// Clear followed by Add replaces the whole contents with the set the core
				// currently reports.
				lock (this.SyncRoot)
				{
					base.Clear();

					foreach (IFunctionProperty fp in exposeFp.GetFunctionProperties())
					{
						base.Add(fp);
					}
				}
			}
		}

		#endregion
	}
}
