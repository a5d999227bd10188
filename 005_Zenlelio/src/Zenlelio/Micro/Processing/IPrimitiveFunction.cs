using System.Linq;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Defines that a function is based on an image processing primitive.
    /// </summary>
    public interface IPrimitiveFunction
    {
        /// <summary>
        /// Provides the encapsulated image processing primitive.
        /// </summary>
        /// <returns>The encapsulated primitive of type <see cref="ImageProcessingPrimitive"/>.</returns>
        ImageProcessingPrimitive GetPrimitive();
    }


    /// <summary>
    /// Defines a generic <see cref="IPrimitiveFunction"/> which allows to return a specialized primitive image
    /// processing primitive. This primitive must be derived from <see cref="ImageProcessingPrimitive"/>.
    /// </summary>
    /// <typeparam name="T">A concrete <see cref="ImageProcessingPrimitive"/> type.</typeparam>
    public interface IPrimitiveFunction<out T> : IPrimitiveFunction
        where T : ImageProcessingPrimitive
    {
        /// <summary>
        /// Returns the encapsulated <see cref="ImageProcessingPrimitive"/>.
        /// </summary>
        /// <returns>The encapsulated <see cref="ImageProcessingPrimitive"/> must be derived from <see cref="ImageProcessingPrimitive"/>.</returns>
        new T GetPrimitive();
    }
}
