/*
 * Holds one image object of any supported kind and gives typed access to it through as-casts. Its
 * arithmetic operators pass the wrapped objects, and any scalar, to ScalarArithmetic.Execute and
 * wrap the result in a new FlexImage.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
	internal class FlexImage
	{
		/// <summary>
		/// A property whose type does not match the stored object returns null.
		/// </summary>
		private object image;
		public IImage IImage
		{
			get
			{
				return this.image as IImage;
			}
		}
		public ImageDocument ImageDocument
		{
			get
			{
				return this.image as ImageDocument;
			}
		}
		public ImageAccessor ImageAccessor
		{
			get
			{
				return this.image as ImageAccessor;
			}
		}
		public Image2d Image2d
		{
			get
			{
				return this.image as Image2d;
			}
		}
		public FlexImage(IImage image)
		{
			this.image = image;
		}
		public FlexImage(Image2d image)
		{
			this.image = image;
		}
		/// <summary>
		/// Used by Arithmetic, because the result of ScalarArithmetic.Execute is an object of
		/// unknown kind.
		/// </summary>
		private FlexImage(object image)
		{
			this.image = image;
		}
		public static FlexImage Instance(IImage image)
		{
			return new FlexImage(image);
		}
		public static FlexImage Instance(Image2d image)
		{
			return new FlexImage(image);
		}
		public static FlexImage operator +(FlexImage a, FlexImage b)
		{
			// Operators that combine two images reach ScalarArithmetic with an operand of 0.0. A
			// null FlexImage argument throws when its image field is read.
			return FlexImage.Arithmetic(Operation.Addition, new object[]
			{
				a.image,
				b.image
			});
		}
		public static FlexImage operator +(FlexImage a, double b)
		{
			return FlexImage.Arithmetic(Operation.Addition, b, new object[]
			{
				a.image
			});
		}
		public static FlexImage operator +(double a, FlexImage b)
		{
			return FlexImage.Arithmetic(Operation.Addition, a, new object[]
			{
				b.image
			});
		}
		public static FlexImage operator -(FlexImage a, FlexImage b)
		{
			return FlexImage.Arithmetic(Operation.Subtraction, new object[]
			{
				a.image,
				b.image
			});
		}
		public static FlexImage operator -(FlexImage a, double b)
		{
			// Subtracting a scalar is done as adding its negative, so image - 5 is an addition
			// with operand -5.
			return FlexImage.Arithmetic(Operation.Addition, -b, new object[]
			{
				a.image
			});
		}
		public static FlexImage operator -(double a, FlexImage b)
		{
			// Here Subtraction is kept, and the scalar is passed as the operand.
			return FlexImage.Arithmetic(Operation.Subtraction, a, new object[]
			{
				b.image
			});
		}
		public static FlexImage operator *(FlexImage a, FlexImage b)
		{
			return FlexImage.Arithmetic(Operation.Multiplication, new object[]
			{
				a.image,
				b.image
			});
		}
		public static FlexImage operator *(FlexImage a, double b)
		{
			return FlexImage.Arithmetic(Operation.Multiplication, b, new object[]
			{
				a.image
			});
		}
		public static FlexImage operator *(double a, FlexImage b)
		{
			return FlexImage.Arithmetic(Operation.Multiplication, a, new object[]
			{
				b.image
			});
		}
		public static FlexImage operator /(FlexImage a, FlexImage b)
		{
			return FlexImage.Arithmetic(Operation.Division, new object[]
			{
				a.image,
				b.image
			});
		}
		public static FlexImage operator /(FlexImage a, double b)
		{
			// Dividing by a scalar is done as multiplying by its reciprocal, so image / 4 is a
			// multiplication by 0.25.
			return FlexImage.Arithmetic(Operation.Multiplication, 1.0 / b, new object[]
			{
				a.image
			});
		}
		public static FlexImage operator /(double a, FlexImage b)
		{
			return FlexImage.Arithmetic(Operation.Division, a, new object[]
			{
				b.image
			});
		}
		/// <summary>
		/// Used by the image-with-image operators, with 0.0 as the operand.
		/// </summary>
		private static FlexImage Arithmetic(Operation operation, params object[] inputs)
		{
			return FlexImage.Arithmetic(operation, 0.0, inputs);
		}
		private static FlexImage Arithmetic(Operation operation, double operand, params object[] inputs)
		{
			return new FlexImage(ScalarArithmetic.Execute(operation, operand, inputs));
		}
	}
}
