/*
 * Forwards every IFunctionProperty member to an inner property supplied at construction, so a
 * subclass can override only the members it changes and inherit the rest. Reads and writes of
 * Value go straight through to the inner property. ToString wraps the inner property's text in the
 * runtime type name.
 */
using System;
namespace Zenlelio.Micro.Processing.Reflection {
	public abstract class FunctionPropertyWrapperBase : IFunctionProperty {
		private readonly IFunctionProperty coreProperty;

		/// <summary>
		/// Rejecting a null inner property here lets every forwarded member dereference it without
		/// further checks.
		/// </summary>
		protected FunctionPropertyWrapperBase(IFunctionProperty coreProperty) {
			if (coreProperty == null) {
				throw new ArgumentNullException("coreProperty");
			}
			this.coreProperty = coreProperty;
		}

		public virtual object Value {
			get {
				return this.coreProperty.Value;
			}
			set {
				this.coreProperty.Value = value;
			}
		}

		public virtual object[] GetCustomAttributes(Type attributeType, bool inherit) {
			return this.coreProperty.GetCustomAttributes(attributeType, inherit);
		}


		public virtual Type PropertyType {
			get { return this.coreProperty.PropertyType; }
		}

		public virtual string Name {
			get { return this.coreProperty.Name; }
		}

		public virtual global::Zenlelio.Micro.FunctionPropertyMetadata Metadata {
			get { return this.coreProperty.Metadata; }
		}

		public virtual string LocalizedName {
			get { return this.coreProperty.LocalizedName; }
		}

		public virtual object FunctionInstance {
			get { return this.coreProperty.FunctionInstance; }
		}

		public virtual global::Zenlelio.Micro.Reflection.FunctionPropertyCategories Category {
			get { return this.coreProperty.Category; }
		}

		public virtual bool CanWrite {
			get { return this.coreProperty.CanWrite; }
		}

		/// <summary>
		/// Uses the runtime subclass name, so a subclass named Scaled wrapping a property whose
		/// text is P gives "Scaled { P }".
		/// </summary>
		public override string ToString() {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GetType().Name);
			sb.Append(" { ");
			sb.Append(this.coreProperty);
			sb.Append(" }");
			return sb.ToString();
		}
	}
}
