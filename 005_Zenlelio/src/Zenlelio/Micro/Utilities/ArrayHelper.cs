using System;
using System.Security;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Provides members to assist in the use of <see cref="Array"/>s.
    /// </summary>
    public static class ArrayHelper
    {
        /// <summary>
        /// Validates the specified <paramref name="buffer"/> and returns information about the buffer.
        /// </summary>
        /// <param name="buffer">
        /// The array to validate.
        /// </param>
        /// <param name="elementSize">
        /// Returns the size in bytes of an individual array element.
        /// </param>
        /// <param name="bufferSize">
        /// Returns the size in bytes of the specified <paramref name="buffer"/>.
        /// </param>
        /// <param name="elementType">
        /// Returns the <see cref="Type"/> of the elements in the <paramref name="buffer"/>.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="buffer"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="buffer"/> has more than two dimensions.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="buffer"/> contains non-primitive base types.
        /// </exception>
        [SecurityCritical]
        public static void ValidateArrayAndGetInfo(Array buffer, out int elementSize, out int bufferSize, out Type elementType)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            if (buffer.Rank == 1)
            {
                // An empty array has no first element to measure, so size and type cannot be
                // derived and zero bytes is reported.
                if (buffer.GetLength(0) <= 0)
                {
                    // if the length 0 (or less) then just return defaults
                    elementSize = 1;
                    bufferSize = 0;
                    elementType = null;
                    return;
                }

                // The size is taken from the first element alone, so every element is assumed to
                // have the same size as it.
                object first = buffer.GetValue(0);

                elementSize = GetElementSize(first);
                // For example ten int elements give 10 * 4 = 40 bytes.
                bufferSize = buffer.GetLength(0) * elementSize;
                elementType = first.GetType();
                return;
            }

            // Ranks above two are rejected; a one-dimensional array has already returned.
            if (buffer.Rank != 2)
            {
                throw new ArgumentException("Collection_BadRank", nameof(buffer));
            }

            if (buffer.GetLength(0) <= 0 || buffer.GetLength(1) <= 0)
            {
                // if the length 0 (or less) then just return defaults
                elementSize = 1;
                bufferSize = 0;
                elementType = null;
                return;
            }

            // A 3 by 4 array of doubles gives 3 * 4 * 8 = 96 bytes.
            object everythingElse = buffer.GetValue(0, 0);

            elementSize = GetElementSize(everythingElse);
            bufferSize = buffer.GetLength(0) * buffer.GetLength(1) * elementSize;
            elementType = everythingElse.GetType();
        }

        /// <summary>
        /// The size of an element in the pinned array: bool and char their size in memory, other
        /// types their marshalled size.
        /// </summary>
        private static int GetElementSize(object element)
        {
            return element is bool ? sizeof(bool) : element is char ? sizeof(char) : System.Runtime.InteropServices.Marshal.SizeOf(element);
        }

        /// <summary>
        /// Performs an operation on the <paramref name="array"/> in a pinned state.
        /// </summary>
        /// <param name="array">The array on which to perform the operation.</param>
        /// <param name="offset">The offset from the base address at which the operation is to begin.</param>
        /// <param name="operation">The operation to perform.</param>
        /// <param name="parameter">An optional parameter to pass to the operation.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="array"/> is null.
        /// </exception>
        /// <exception cref="IndexOutOfRangeException">
        /// The <paramref name="offset"/> is less than 0.
        /// -or-
        /// <paramref name="offset"/> falls outside the range of valid indexes for <paramref name="array"/>.
        /// </exception>
        public static void DoPinnedOperation(Array array, int offset, MemoryOperation operation, object parameter)
        {
            DoPinnedOperation(array, offset, operation, parameter, -1);
        }

        /// <summary>
        /// Performs an operation on the <paramref name="array"/> in a pinned state.
        /// </summary>
        /// <param name="array">The array on which to perform the operation.</param>
        /// <param name="offset">The offset from the base address at which the operation is to begin.</param>
        /// <param name="operation">The operation to perform.</param>
        /// <param name="parameter">An optional parameter to pass to the operation.</param>
        /// <param name="count">The number of bytes to pass to the <paramref name="operation"/>.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="array"/> is null.
        /// </exception>
        /// <exception cref="IndexOutOfRangeException">
        /// The <paramref name="offset"/> is less than 0.
        /// -or-
        /// <paramref name="offset"/> falls outside the range of valid indexes for <paramref name="array"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="offset"/> is negative.
        /// -or-
        /// <paramref name="offset"/> is greater than or equal to the length of <paramref name="array"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="count"/> is zero.
        /// -or-
        /// <paramref name="count"/> specifies an element that is not within <paramref name="array"/>.
        /// </exception>
        public static bool DoPinnedOperation(Array array, int offset, MemoryOperation operation, object parameter, int count)
        {
            return DoPinnedOperation(array, offset, operation, parameter, count, count, false);
        }

        /// <summary>
        /// Performs an operation on the <paramref name="array"/> in a pinned state.
        /// </summary>
        /// <param name="array">The array on which to perform the operation.</param>
        /// <param name="offset">The offset from the base address at which the operation is to begin.</param>
        /// <param name="operation">The operation to perform.</param>
        /// <param name="parameter">An optional parameter to pass to the operation.</param>
        /// <param name="count">The number of bytes to pass to the <paramref name="operation"/>.</param>
        /// <param name="chunkSize">The number of bytes of the total <paramref name="array"/> to pass to the <paramref name="operation"/>.</param>
        /// <param name="offsetIsInBytes">
        /// Indicates whether or not the <paramref name="offset"/> is a byte-based offset
        /// (<c>true</c>) or an element-based offset (<c>false</c>).
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="array"/> is null.
        /// </exception>
        /// <exception cref="IndexOutOfRangeException">
        /// The <paramref name="offset"/> is less than 0.
        /// -or-
        /// <paramref name="offset"/> falls outside the range of valid indexes for <paramref name="array"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="offset"/> is negative.
        /// -or-
        /// <paramref name="offset"/> is greater than or equal to the length of <paramref name="array"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="count"/> is zero.
        /// -or-
        /// <paramref name="count"/> specifies an element that is not within <paramref name="array"/>.
        /// </exception>
        public static unsafe bool DoPinnedOperation(Array array, int offset, MemoryOperation operation, object parameter, int count, int chunkSize, bool offsetIsInBytes)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            // Empty arrays do nothing and report false, before ValidateArrayAndGetInfo is reached.
            if (array.GetLength(0) == 0)
            {
                return false;
            }

            int basicElementSize;
            int elementSize;
            Type ignore;
            // The second out value is the total byte size of the array, not a size per element,
            // despite the local name.
            ValidateArrayAndGetInfo(array, out basicElementSize, out elementSize, out ignore);

            // An element offset is scaled to bytes, for example offset 3 on an int array becomes
            // byte 12.
            int actualOffset = offsetIsInBytes ? offset : offset * basicElementSize;

            if (count <= 0)
            {
                // A non-positive count means everything from the offset to the end, for example 40
                // - 12 = 28 bytes.
                count = elementSize - actualOffset;
            }

            // A non-positive chunk size makes the whole count go to the operation in one call.
            if (chunkSize <= 0)
            {
                // if the chunk size was not specified then read in the entire thing
                chunkSize = count;
            }

            // The requested range must end within the array's bytes.
            if (count > elementSize - actualOffset)
            {
                throw new IndexOutOfRangeException();
            }

            // Pinning keeps the array from moving while the operation works on a raw pointer; the
            // handle is freed in finally even if the operation throws.
            System.Runtime.InteropServices.GCHandle pinnedBuffer = System.Runtime.InteropServices.GCHandle.Alloc(array, System.Runtime.InteropServices.GCHandleType.Pinned);

            try
            {
                bool result = false;
                IntPtr addr = pinnedBuffer.AddrOfPinnedObject();
                byte* ptr = (byte*)addr;

                while (count > 0)
                {
                    int bytesToProcess = Math.Min(chunkSize, count);
                    // The last chunk is clipped to the bytes left, for example 28 bytes in chunks
                    // of 10 gives calls of 10, 10 and 8.
                    bytesToProcess = Math.Min(bytesToProcess, elementSize - actualOffset);

                    if (bytesToProcess>0)
                    {
                        operation(parameter, new IntPtr(ptr + actualOffset), bytesToProcess);
                        // The result is true only if the operation was called at least once.
                        result = true;
                    }
                    // Both values move by the full chunk size, so the loop ends once count reaches
                    // zero or below.
                    actualOffset += chunkSize;
                    count -= chunkSize;
                }

                return result;
            }
            finally
            {
                pinnedBuffer.Free();
            }
        }

        /// <summary>
        /// Helper method to get the Length from the array.
        /// </summary>
        /// <param name="array">The Array to query</param>
        /// <returns>Returns the Length of the array.</returns>
        public static int GetLengthSafe(this Array array)
        {
            // Gives 0 for null instead of throwing.
            return array == null ? 0 : array.Length;
        }
    }
}
