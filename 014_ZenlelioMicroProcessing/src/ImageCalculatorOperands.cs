/*
 * Calculator operands wrap either a double or an image and overload the arithmetic operators by
 * dispatching to virtual operation methods. DoubleOperand computes double-with-double results
 * directly. When the right operand is an image, it forwards the work to that image operand or runs
 * an Inversion function on the image. Each operation reports progress through a DelegatingProgress
 * that can point at a child's progress, and image functions run through Execute, which checks the
 * cancel handle before and after. CalcOperatorDescription supplies a localized, multi-line
 * description of a calculator operator.
 */
using System;
using System.Text;

using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
	#region BaseOperend class

	/// <summary>
	/// Every operation method here returns null, so an operator that a subclass does not override
	/// yields null rather than throwing.
	/// </summary>
	public abstract class BaseOperand
	{
		private DelegatingProgress operationProgress = new DelegatingProgress();

		object value;			// Operand value double or image
		bool justCheckValidity;		// If true only the validity of the operand is checked, else the actual operation is performed

		#region Get Set Methods

		public bool JustCheckValidity
		{
			set
			{
				this.justCheckValidity = value;
			}
			get
			{
				return this.justCheckValidity;
			}
		}

		public virtual IGetProgressInfo OperationProgress
		{
			get
			{
				return this.operationProgress;
			}
		}

		#endregion

		#region Class methods
		/// <summary>
		/// Operators dispatch on the left operand; a null left operand throws
		/// NullReferenceException.
		/// </summary>
		public static BaseOperand operator +(BaseOperand obj1, BaseOperand obj2)
		{
			return obj1.AddOperation(obj2);
		}

		public static BaseOperand operator +(BaseOperand obj)
		{
			return obj.UnaryPlusOperation();
		}

		public static BaseOperand operator -(BaseOperand obj1, BaseOperand obj2)
		{
			return obj1.SubOperation(obj2);
		}

		public static BaseOperand operator -(BaseOperand obj)
		{
			return obj.UnaryMinusOperation();
		}

		public static BaseOperand operator *(BaseOperand obj1, BaseOperand obj2)
		{
			return obj1.MultiOperation(obj2);
		}

		public static BaseOperand operator /(BaseOperand obj1, BaseOperand obj2)
		{
			return obj1.DivOperation(obj2);
		}

		/// <summary>
		/// A string counts as numeric when the converter returns a value other than NaN.
		/// </summary>
		public static bool IsNumeric(string stringToTest, out double newVal)
		{
			newVal = ObjectToConverters.ObjectToDouble(stringToTest, true);
			return double.IsNaN(newVal) ? false : true;
		}

		/// <summary>
		/// The numeric test runs first, on obj.ToString(), so anything whose text converts becomes
		/// a DoubleOperand. Otherwise only an ImageDocument is wrapped, other objects give null,
		/// and a null obj throws NullReferenceException.
		/// </summary>
		public static BaseOperand CreateInstance(object obj)
		{
			double val = 0;
			if (IsNumeric(obj.ToString(), out val))
			{
				return new DoubleOperand(val);
			}
			else if (obj is ImageDocument)
			{
				return new ImageOperand((ImageDocument)obj);
			}
			return null;
		}

		public virtual BaseOperand AddOperation(BaseOperand obj)
		{
			return null;
		}

		public virtual BaseOperand AddLeftOperation(BaseOperand obj)
		{
			return null;
		}

		public virtual BaseOperand UnaryPlusOperation()
		{
			return null;
		}

		public virtual BaseOperand SubOperation(BaseOperand obj)
		{
			return null;
		}

		public virtual BaseOperand SubLeftOperation(BaseOperand obj)
		{
			return null;
		}

		public virtual BaseOperand UnaryMinusOperation()
		{
			return null;
		}

		public virtual BaseOperand MultiOperation(BaseOperand obj)
		{
			return null;
		}

		public virtual BaseOperand DivOperation(BaseOperand obj)
		{
			return null;
		}

		public virtual BaseOperand DivLeftOperation(BaseOperand obj)
		{
			return null;
		}

		public object GetValue()
		{
			return this.value;
		}

		public virtual BaseOperand CreateCopy()
		{
			return null;
		}

		public override string ToString()
		{
			// Throws NullReferenceException while no value is set.
			return this.value.ToString();
		}

		public void SetValue(object value)
		{
			this.value = value;
		}

		/// <summary>
		/// Runs func with its progress linked as a child at progressWeight, which must lie in 0..1,
		/// and sets progress to 100 even when func throws. An error recorded in LastError is
		/// rethrown as ImageProcessingException, and cancellation is checked both before and after
		/// the run.
		/// </summary>
		public void Execute(FunctionBase func, double progressWeight = 1.0, double baseProgress = 0.0)
		{
			func.IsJobmanagerVisible = false;
			SetProgress(0.0, func, progressWeight);
			CheckCancel();
			try
			{
				func.Execute();
			}
			finally
			{
				SetProgress(100.0, null, 0.0);
			}
			Exception executionException = func.LastError;
			if (executionException != null)
			{
				throw new ImageProcessingException("ImageOperand", executionException.Message, executionException);
			}
			CheckCancel();
		}

		internal void SetProgress(double baseProgress, IGetProgressInfo childProgress, double childProgressWeight)
		{
			this.operationProgress.State = new DelegatingProgressState(baseProgress, childProgress, childProgressWeight);
		}

		protected void CheckCancel()
		{
			// WaitOne(0) only polls the handle; it never blocks.
			var canceler = this.CancelHandle;
			if (canceler != null && canceler.WaitOne(0))
			{
				throw new OperationCanceledException();
			}
		}

		internal System.Threading.EventWaitHandle CancelHandle { get; set; }

		#endregion
	}
	#endregion

	#region DoubleOperand
	public class DoubleOperand : BaseOperand
	{
		public DoubleOperand() { }

		public DoubleOperand(double value)
		{
			SetValue(value);
		}

		/// <summary>
		/// Double plus double returns a new operand (2 + 3 gives 5) and leaves both inputs
		/// unchanged. With an image on the right, progress follows the image operand, and its
		/// AddLeftOperation computes the sum.
		/// </summary>
		public override BaseOperand AddOperation(BaseOperand obj)
		{
			try
			{
				if ((obj as DoubleOperand) != null)
				{
					this.SetProgress(0, null, 0);
					DoubleOperand result = new DoubleOperand((double)GetValue());
					DoubleOperand doubleObj = (DoubleOperand)obj;
					result.SetValue((double)GetValue() + (double)doubleObj.GetValue());

					return result;
				}
				else if ((obj as ImageOperand) != null)
				{
					this.SetProgress(0, obj.OperationProgress, 1.0);
					return obj.AddLeftOperation(this);
				}
				else
				{
					throw new ParserException("Undefined '+' operation for right operand " + obj.GetValue());
				}
			}
			finally
			{
				// Progress ends at 100 on every path, including the exception path.
				SetProgress(100.0, null, 0);
			}
		}

		public override BaseOperand UnaryPlusOperation()
		{
			this.SetProgress(0, null, 0);
			DoubleOperand result = new DoubleOperand((double)GetValue());
			SetProgress(100.0, null, 0);
			return result;
		}

		public override BaseOperand SubOperation(BaseOperand obj)
		{
			try
			{
				if ((obj as DoubleOperand) != null)
				{
					this.SetProgress(0, null, 0);
					DoubleOperand result = new DoubleOperand((double)GetValue());
					DoubleOperand doubleObj = (DoubleOperand)obj;
					result.SetValue((double)this.GetValue() - (double)doubleObj.GetValue());

					return result;
				}
				else if ((obj as ImageOperand) != null)
				{
					this.SetProgress(0, obj.OperationProgress, 1.0);
					return obj.SubLeftOperation(this);
				}
				else
				{
					throw new ParserException("Undefined '-' operation for right operand " + obj.GetValue());
				}
			}
			finally
			{
				SetProgress(100.0, null, 0);
			}
		}

		public override BaseOperand UnaryMinusOperation()
		{
			this.SetProgress(0, null, 0);
			DoubleOperand result = new DoubleOperand(-(double)GetValue());
			SetProgress(100.0, null, 0);
			return result;
		}

		/// <summary>
		/// With an image on the right the operands are swapped, and the image operand's
		/// MultiOperation computes the product.
		/// </summary>
		public override BaseOperand MultiOperation(BaseOperand obj)
		{
			try
			{
				if ((obj as DoubleOperand) != null)
				{
					this.SetProgress(0, null, 0);
					DoubleOperand result = new DoubleOperand((double)GetValue());
					DoubleOperand doubleObj = (DoubleOperand)obj;
					result.SetValue((double)GetValue() * (double)doubleObj.GetValue());
					return result;
				}
				else if ((obj as ImageOperand) != null)
				{
					this.SetProgress(0, obj.OperationProgress, 1.0);
					return obj.MultiOperation(this);
				}
				else
				{
					throw new ParserException("Undefined '*' operation for right operand " + obj.GetValue());
				}
			}
			finally
			{
				SetProgress(100.0, null, 0);
			}
		}

		/// <summary>
		/// With an image on the right, Inversion writes its result into that same image, so the
		/// right operand itself is returned with its image changed.
		/// </summary>
		public override BaseOperand DivOperation(BaseOperand obj)
		{
			try
			{
				if ((obj as DoubleOperand) != null)
				{
					this.SetProgress(0, null, 0);
					DoubleOperand result = new DoubleOperand((double)GetValue());
					DoubleOperand doubleObj = (DoubleOperand)obj;
					// Division by 0.0 follows IEEE rules and gives infinity or NaN, not an
					// exception.
					result.SetValue((double)GetValue() / (double)doubleObj.GetValue());
					return result;
				}
				else if ((obj as ImageOperand) != null)
				{
					var func = new Inversion();
					func.Input = (IImage)obj.GetValue();
					func.Operand = (double)GetValue();
					func.Output = func.Input;

					Execute(func);

					return obj;
				}
				else
				{
					throw new ParserException("Undefined '/' operation for right operand " + obj.GetValue());
				}
			}
			finally
			{
				SetProgress(100.0, null, 0);
			}
		}

		public double GetDoubleValue()
		{
			return (double)this.GetValue();
		}

		public override BaseOperand CreateCopy()
		{
			return new DoubleOperand(this.GetDoubleValue());
		}
	}
	#endregion

	public class CalcOperatorDescription
	{
		private string name;
		private string description;
		private string paramCount;

		#region Constructors

		public CalcOperatorDescription(string name, int paramCount)
		{
			this.name = name;
			// -1 stands for a variable parameter count and is shown as "n".
			this.paramCount = ((paramCount == -1) ? "n" : paramCount.ToString());
			string st = 
                Zenlelio.Micro.Localizer.Instance.GetString("ImageCalculatorOperatorDescription_" + name, name + " description");
			// Each "|"-separated part becomes a line ending in a newline, so "a|b" gives "a", a
			// newline, "b" and a newline.
			string[] lines = st.Split('|');
			foreach (string oneLine in lines)
			{
				this.description += oneLine + Environment.NewLine;
			}
		}
		#endregion

		#region Get Set methods

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public string ParamCount
		{
			get
			{
				return this.paramCount;
			}
		}

		public string Description
		{
			get
			{
				return this.description;
			}
		}
		#endregion
	}
}
