/*
 * Saves and loads a function's settings as XML. Both directions are handed to a persistable object
 * found when the wrapper is constructed; if there is none, each function property is handled in
 * turn. The delegate is resolved once in the constructor, so loading and saving always take the
 * same path.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Reflection
{
	/// <summary>
	/// Describes a function that persists.
	/// </summary>
	public class PersistableFunction : GeneralizedFunction, IXPersistable
	{
		private readonly IXPersistable? function;

		/// <summary>
		/// Initializes a new instance of the <see cref="PersistableFunction"/> class.
		/// </summary>
		/// <param name="coreFunction">The core function.</param>
		public PersistableFunction(FunctionBase coreFunction) : base(coreFunction)
		{
			this.function = coreFunction as IXPersistable;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PersistableFunction"/> class.
		/// </summary>
		/// <param name="generalizedFunction">The generalized function.</param>
		public PersistableFunction(GeneralizedFunction generalizedFunction) : base(generalizedFunction)
		{
			// Searches the chain of wrapped functions for a persistable one; see
			// GetPersistableFunction.
			this.function = GetPersistableFunction(generalizedFunction);
		}

		/// <summary>
		/// Loads data from a Xml storage.
		/// </summary>
		/// <param name="st">The storage.</param>
		public void LoadFromXml(IXStorage st)
		{
			if (st == null)
			{
				throw new ArgumentNullException(nameof(st));
			}

			if (this.function == null)
			{
				this.LoadFromXmlCore(st);
			}
			else
			{
				this.function.LoadFromXml(st);
			}
		}

		/// <summary>
		/// Saves data to a Xml storage.
		/// </summary>
		/// <param name="st">The storage.</param>
		public void SaveToXml(IXStorage st)
		{
			if (st == null)
			{
				throw new ArgumentNullException(nameof(st));
			}

			if (this.function == null)
			{
				this.SaveToXmlCore(st);
			}
			else
			{
				function.SaveToXml(st);
			}
		}

		/// <summary>
		/// Checks the generalized function itself first, then recurses into each wrapped
		/// generalized function. Only the innermost function, which has no wrapper, has its core
		/// function checked. The result is null when nothing along that chain is persistable.
		/// </summary>
		private static IXPersistable? GetPersistableFunction(GeneralizedFunction generalizedFunction)
		{
			IXPersistable? persistableFunction = generalizedFunction as IXPersistable;
			if (persistableFunction == null)
			{
				var wrappedGeneralizedFunction = generalizedFunction.WrappedGeneralizedFunction;
				if (wrappedGeneralizedFunction == null)
				{
					persistableFunction = generalizedFunction.CoreFunction as IXPersistable;
				}
				else
				{
					persistableFunction = GetPersistableFunction(wrappedGeneralizedFunction);
				}
			}

			return persistableFunction;
		}

		/// <summary>
		/// This is the fallback when no persistable function was found. Every entry of
		/// FunctionProperties loads from a child of the given storage, in the same way
		/// SaveToXmlCore writes them.
		/// </summary>
		private void LoadFromXmlCore(IXStorage element)
		{
			foreach (var property in this.FunctionProperties)
			{
				property.LoadFromXmlChild(element);
			}
		}

		private void SaveToXmlCore(IXStorage element)
		{
			foreach (var property in this.FunctionProperties)
			{
				property.SaveToXmlChild(element);
			}
		}
	}
}
