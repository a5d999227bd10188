using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Helper methods.
    /// </summary>
    public static partial class Helpers
    {
        #region Private OS and Framework Methods

        /// <summary>
        /// A logger for this class only
        /// </summary>
        private static readonly ILogger Logger = new Logger(typeof(Helpers));

        /// <summary>
        /// The <see cref="FieldInfo"/> of the private <see cref="FileInfo"/> object's flag field
        /// <b>_dataInitialised</b>, which is used to cause the <see cref="FileInfo"/> to reload <b>varying</b> file
        /// information when it is acquired from the object. This member is not used and not accessible directly.
        /// </summary>
        private static readonly Lazy<FieldInfo> FileInfoDataInitialised =
            new Lazy<FieldInfo>(() => typeof(FileInfo).GetField(@"_dataInitialised",
                                                                BindingFlags.Instance | BindingFlags.NonPublic));

        /// <summary>
        /// Copies count bytes from source to destination, four bytes at a time with a byte-wise
        /// tail, e.g. count 10 copies two ints then two bytes.
        /// </summary>
        internal static unsafe void Copy([DisallowNull] byte[] source, int sourceIndex, byte[] destination,
            int destinationIndex, int count)
        {
            Contract.Requires<ArgumentNullException>(source != null);
            Contract.Requires<ArgumentException>(sourceIndex >= 0);
            Contract.Requires<ArgumentNullException>(destination != null);
            Contract.Requires<ArgumentException>(destinationIndex >= 0);
            Contract.Requires<ArgumentException>(count >= 0);

            var sourceLength = source.Length;
            var destinationLength = destination.Length;

            // Written as a subtraction so a large index plus count cannot overflow the check.
            Contract.Requires<ArgumentException>(sourceLength - sourceIndex >= count);
            Contract.Requires<ArgumentException>(destinationLength - destinationIndex >= count);

            fixed (byte* pSource = source, pDestination = destination)
            {
                var ps = pSource + sourceIndex;
                var pd = pDestination + destinationIndex;

                // Loop over the count in blocks of 4 bytes, copying an integer (4 bytes) at a time
                for (var i = 0; i < count / 4; i++)
                {
                    *(int*) pd = *(int*) ps;
                    pd += 4;
                    ps += 4;
                }

                // Complete the copy by moving any bytes that weren't moved in blocks of 4
                for (var i = 0; i < count % 4; i++)
                {
                    *pd = *ps;
                    pd++;
                    ps++;
                }
            }
        }

        #endregion

        #region Static methods and properties

        /// <summary>
        /// Creates an object specified from a string.
        /// </summary>
        /// <param name="source">The string that must consist of
        /// the assembly reference name, a semicolon and the
        /// full type name of the referenced object.
        /// ObjectFromString("PresentationFramework.Luna,
        /// ;System.Windows.Shapes.Rectangle")
        /// will be an instance of
        /// PresentationFramework.Luna.Shapes.Rectangle object.
        /// </param>
        /// <returns>
        /// The object or null if the specified type does not exist.
        /// </returns>
        public static object ObjectFromSource(string source)
        {
            if (source == null)
            {
                return null;
            }

            // Expects "assembly;type"; a string without a semicolon gives null, and parts after
            // the second are ignored.
            var s = source.Split(';');
            object co = null;
            if (s != null && s.Length > 1)
            {
                co = ObjectFromString(s[0], s[1]);
            }

            return co;
        }

        #region GetLastWordOf

        /// <summary>
        /// Gets the last word of.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="delim">The delimiter.</param>
        /// <returns></returns>
        public static string GetLastWordOf(object input, char delim = '.')
        {
            // Non-string input and blank strings both give null.
            if (!(input is string s) || string.IsNullOrWhiteSpace(s))
            {
                return null;
            }

            var separator = s.LastIndexOf(delim);
            // A delimiter at position 0 or absent keeps the whole string, e.g. "a.b.c" gives "c"
            // and ".x" gives ".x".
            var result = s.Substring(separator is > 0 ? separator + 1 : 0);

            // Name shortener: It's a bit hacky
            if (result == "MultiChannelFunctionPropertiesControl")
            {
                result = "MulChnlFuncProps";
            }

            return result;
        }

        #endregion


        /// <summary>
        /// Converts blank strings to nulls
        /// </summary>
        /// <param name="input">String</param>
        /// <returns>Null if string is blank</returns>
        public static string NullIfWS(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }

            return input;
        }

        /// <summary>
        /// This hacky function is required to extract the bit of relevant text from the full name
        /// of options edit controls. Example:
        /// This converts the full string od the control name to a string with only Name of control
        ///  BlackLevelControl to Black level
        ///  Name of the the objective used in object editor tooltip.
        /// </summary>
        /// <param name="input">The name of the control.</param>
        /// <returns>The short name from the full control name.</returns>
        public static string GetShortControlName(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }

            input = GetLastWordOf(input);
            // Removes every occurrence of "Control", not only a trailing one.
            input = input.Replace("Control", string.Empty); // Only applicable for options edit controls

            return input;
        }

        /// <summary>
        /// Gets the bit count.
        /// </summary>
        /// <param name="flags">The flags.</param>
        /// <returns>The count of bits set within <paramref name="flags"/>.</returns>
        public static int GetBitCount(Enum flags)
        {
            // Flag values that do not fit in an int make Convert.ToInt32 throw.
            var mask = Convert.ToInt32(flags, CultureInfo.InvariantCulture);
            return mask.BitCount();
        }

        /// <summary>
        /// The object from string with cursor.
        /// </summary>
        /// <param name="assemblyReference">The assembly reference name.</param>
        /// <param name="typeName">The type name.</param>
        /// <param name="owner">The cursor owner.</param>
        /// <returns>The object in the given assemby.</returns>
        public static object ObjectFromString(string assemblyReference, string typeName, FrameworkElement owner)
        {
            Cursor oldCursor = null;

            // The previous cursor is kept so the finally block can restore it even when creation
            // fails.
            if (owner is not null)
            {
                oldCursor = owner.Cursor;
            }

            object returnValue = null;
            try
            {
                if (owner is not null)
                {
                    owner.Cursor = Cursors.Wait;
                }

                returnValue = ObjectFromString(assemblyReference, typeName);
            }
            finally
            {
                if (owner is not null)
                {
                    owner.Cursor = oldCursor;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Creates an object specified from an assembly reference
        /// and the full object name.
        /// </summary>
        /// <param name="assemblyReference">The assembly reference name.</param>
        /// <param name="typeName">The type name.</param>
        /// <returns>
        /// The object or null if the specified type does not exist.
        /// </returns>
        public static object ObjectFromString(string assemblyReference, string typeName)
        {
            object returnValue = null;

            // The assembly name is mapped before lookup, so logs show the mapped name rather than
            // the one passed in.
            assemblyReference = AssemblyNameCompatibilityMapper.MapAssemblyName(assemblyReference, typeName);

            try
            {
                // under normal conditions, the assembly references are the only ones in the AppDomain
                // first check that these are loaded for performance (Assembly.Load is expensive if called/queried frequently)
                var existingAssemblyInAppDomain = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyReference);
                if (existingAssemblyInAppDomain is not null)
                {
                    // Only public constructors are bound, and no arguments are passed, so the type
                    // needs a public parameterless constructor.
                    returnValue = existingAssemblyInAppDomain.CreateInstance(
                        typeName,
                        false,
                        BindingFlags.Instance | BindingFlags.Public,
                        null,
                        null,
                        null,
                        null
                    );
                }
                else
                {
                    var compatibleAssemblyRef = Assembly.Load(assemblyReference);
                    if (compatibleAssemblyRef is not null)
                    {
                        returnValue = compatibleAssemblyRef.CreateInstance(
                            typeName,
                            false,
                            BindingFlags.Instance | BindingFlags.Public,
                            null,
                            null,
                            null,
                            null);
                    }
                }

                // A missing type is logged as a warning and null is returned; load failures below
                // go to the error log instead.
                if (returnValue == null)
                {
                    Logger.WarnFormat("Type '{0}' - '{1}' not found.",
                                                    assemblyReference,
                                                    typeName);
                }
            }
            catch (Exception ex)
            {
                var fullMessage = string.Format(CultureInfo.InvariantCulture, "ObjectFromString(): Loading '{0}' - '{1}' failed: {2}", assemblyReference, typeName, ex);
                Logger.Error(fullMessage);
            }

            return returnValue;
        }

        /// <summary>
        /// Creates an object specified from an assembly
        /// reference and the full object name.
        /// </summary>
        /// <param name="assemblyReference">The assembly reference name.</param>
        /// <param name="typeName">The type name.</param>
        /// <param name="arguments">The arguments.</param>
        /// <returns>
        /// The object or null if the specified type does not exist.
        /// </returns>
        public static object ObjectFromString(string assemblyReference, string typeName, object[] arguments)
        {
            assemblyReference = AssemblyNameCompatibilityMapper.MapAssemblyName(assemblyReference, typeName);

            object returnValue = null;
            try
            {
                // Unlike the two-argument overload, this always calls Assembly.Load without
                // checking the loaded assemblies first.
                var compatibleAssemblyRef = Assembly.Load(assemblyReference);

                if (compatibleAssemblyRef is not null)
                {
                    returnValue = compatibleAssemblyRef.CreateInstance(
                        typeName,
                        false,
                        BindingFlags.Instance | BindingFlags.Public,
                        null,
                        arguments,
                        null,
                        null);
                }
            }
            catch (Exception ex)
            {
                var fullMessage = string.Format(CultureInfo.InvariantCulture, "ObjectFromString(): Loading '{0}' - '{1}' failed: {2}", assemblyReference, typeName, ex);
                Logger.Error(fullMessage);
            }

            return returnValue;
        }

        /// <summary>
        /// Invokes a private method
        /// Do not change Bind Flags (Is needed in the Interaction Firm so it probably works with points/paths
        /// as well, may have to be changed then.)
        /// </summary>
        /// <param name="obj">The object to invoke the method on.</param>
        /// <param name="useBaseType">Whether to use the base type.</param>
        /// <param name="name">The method's name.</param>
        /// <param name="parameters">The method's parameters.</param>
        /// <returns>The result of the method.</returns>
        public static object InvokePrivateMethod(object obj, bool useBaseType, string name, object[] parameters)
        {
            if (obj == null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            Type type;
            if (useBaseType)
            {
                // With useBaseType only the immediate base type is searched, which reaches private
                // members declared there.
                type = obj.GetType().BaseType;
            }
            else
            {
                type = obj.GetType();
            }

            if (type == null)
            {
                return null;
            }

            // Parameter types come from the runtime types of the values, so a null parameter
            // throws, and a null array throws as well.
            var paramTypes = Array.CreateInstance(typeof(Type), parameters.Length) as Type[];

            for (var i = 0; i < parameters.Length; i++)
            {
                paramTypes![i] = parameters[i].GetType();
            }

            var mi = type.GetMethod(name,
                                    BindingFlags.Instance | BindingFlags.NonPublic,
                                    null,
                                    paramTypes!,
                                    null);
            if (mi == null)
            {
                // The static fallback looks up by name only, so an overloaded static method makes
                // GetMethod throw ambiguity.
                mi = type.GetMethod(name,
                                    BindingFlags.Static | BindingFlags.NonPublic);

                if (mi == null)
                {
                    return null;
                }
            }

            return mi.Invoke(obj, parameters);
        }

        /// <summary>
        /// Sets a private field.
        /// </summary>
        /// <param name="obj">The object to set the field on.</param>
        /// <param name="useBaseType">Whether to use the base type.</param>
        /// <param name="name">The field's name.</param>
        /// <param name="value">The field's new value.</param>
        public static void SetPrivateField(object obj, bool useBaseType, string name, object value)
        {
            var fi = ReflectPrivateField(obj, useBaseType, name);
            if (fi == null)
            {
                return;
            }

            fi.SetValue(obj, value);
        }

        /// <summary>
        /// Gets a private fields value.
        /// </summary>
        /// <param name="obj">The object to get the field of.</param>
        /// <param name="useBaseType">Whether to use the base type.</param>
        /// <param name="name">The field's name.</param>
        /// <returns>The fields value.</returns>
        public static object GetPrivateField(object obj, bool useBaseType, string name)
        {
            var fi = ReflectPrivateField(obj, useBaseType, name);
            if (fi == null)
            {
                return null;
            }

            return fi.GetValue(obj);
        }

        /// <summary>
        /// Moves a window rectangle so that at least <paramref name="margin"/> of it lies on the
        /// virtual screen and its top edge (the title bar) can be reached.
        /// </summary>
        public static Rect ValidateWindowRectangle(Rect rectangle, double margin)
        {
            double left = SystemParameters.VirtualScreenLeft;
            double top = SystemParameters.VirtualScreenTop;
            double right = left + SystemParameters.VirtualScreenWidth;
            double bottom = top + SystemParameters.VirtualScreenHeight;

            if (rectangle.Right < left + margin)
            {
                rectangle.X = left + margin - rectangle.Width;
            }
            else if (rectangle.Left > right - margin)
            {
                rectangle.X = right - margin;
            }

            if (rectangle.Top < top)
            {
                rectangle.Y = top;
            }
            else if (rectangle.Top > bottom - margin)
            {
                rectangle.Y = bottom - margin;
            }

            return rectangle;
        }

        /// <summary>
        /// Gets the display string for a path.
        /// </summary>
        /// <param name="fullPathName">Full pathname to compress</param>
        /// <param name="maxChars">Maximum characters in the result</param>
        /// <returns>
        /// A function displayed eithe rfully or replacing middel folders by ellipsis
        /// Paths are parsed from the drive end
        /// </returns>
        public static string GetPathDisplayName(string fullPathName, int maxChars)
        {
            if (string.IsNullOrWhiteSpace(fullPathName))
            {
                return string.Empty;
            }

            // maxChars below 1 disables shortening and returns the full path.
            return maxChars is >= 1 && fullPathName.Length > maxChars
                ? AbbreviateName(fullPathName, maxChars, true)
                : fullPathName;
        }

        /// <summary>
        /// Converts an <see cref="IntPtr"/> to an integer, truncating it to 32 bits.
        /// </summary>
        /// <param name="intPtr">The intPtr.</param>
        /// <returns>An integer from an intPtr (unchecked).</returns>
        public static int IntPtrToInt32(IntPtr intPtr)
        {
            // On 64-bit the upper 32 bits are dropped without an overflow check.
            return (int)intPtr.ToInt64();
        }

        /// <summary>
        /// Signed HIWORD
        /// </summary>
        /// <param name="n">The n.</param>
        /// <returns>A signed short.</returns>
        public static int SignedHIWORD(int n)
        {
            // The high word is sign-extended, e.g. 0xFFFF0000 gives -1, whereas HIWORD gives
            // 65535.
            return unchecked((short)((n >> 16) & 0xFFFF));
        }

        /// <summary>
        /// Signed HIWORD
        /// We use Int32 (and unchecked where needed) because some API calls expect Int16 but are
        /// incorrectly implemented
        /// </summary>
        /// <param name="intPtr">The intPtr.</param>
        /// <returns>A signed short.</returns>
        public static int SignedHIWORD(IntPtr intPtr)
        {
            return SignedHIWORD(IntPtrToInt32(intPtr));
        }

        /// <summary>
        /// Signed LOWORD
        /// </summary>
        /// <param name="n">The n.</param>
        /// <returns>A signed short.</returns>
        public static int SignedLOWORD(int n)
        {
            return unchecked((short)(n & 0xFFFF));
        }

        /// <summary>
        /// Signed LOWORD
        /// We use Int32 (and unchecked where needed) because some API calls expect Int16 but are
        /// incorrectly implemented
        /// </summary>
        /// <param name="intPtr">The intPtr.</param>
        /// <returns>A signed short.</returns>
        public static int SignedLOWORD(IntPtr intPtr)
        {
            return SignedLOWORD(IntPtrToInt32(intPtr));
        }

        /// <summary>
        /// The HIWORD macro retrieves the high-order word from the specified 32-bit value.
        /// </summary>
        /// <param name="pointer"><see cref="IntPtr"/> to convert</param>
        /// <returns>HiWord</returns>
        public static int HIWORD(IntPtr pointer)
        {
            // ToInt32 throws on 64-bit when the value does not fit in 32 bits, unlike
            // IntPtrToInt32 which truncates.
            var l = pointer.ToInt32();
            return (l >> 16) & 0xffff;
        }

        /// <summary>
        /// The LOWORD macro returns the low-order word from the specified value.
        /// </summary>
        /// <param name="pointer"><see cref="IntPtr"/> to convert</param>
        /// <returns>LoWord</returns>
        public static int LOWORD(IntPtr pointer)
        {
            var l = pointer.ToInt32();
            return l & 0xffff;
        }

        /// <summary>
        /// The MAKELONG macro creates an unsigned integer value by concatenating the specified values.
        /// </summary>
        /// <param name="lowWORD">The low-order word of the new value.</param>
        /// <param name="highWORD">The high-order word of the new value.</param>
        /// <returns>Returns the unsigned integer value.</returns>
        public static int MAKELONG(int lowWORD, int highWORD)
        {
            // Only the low word is masked; high bits beyond 16 in highWORD are shifted out, e.g.
            // MAKELONG(1, 2) is 0x00020001.
            return (highWORD << 16) | (lowWORD & 0xffff);
        }

        /// <summary>
        /// Reflects a private field.
        /// </summary>
        /// <param name="obj">The object to reflect a field of.</param>
        /// <param name="useBaseType">Whether to use the base type.</param>
        /// <param name="name">The fields name.</param>
        /// <returns>The reflected field.</returns>
        public static FieldInfo ReflectPrivateField(object obj, bool useBaseType, string name)
        {
            if (obj == null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            Type type;
            if (useBaseType)
            {
                type = obj.GetType().BaseType;
            }
            else
            {
                type = obj.GetType();
            }

            if (type == null)
            {
                return null;
            }

            return type.GetField(name,
                                 BindingFlags.Instance | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Disposes an instance if it is an <see cref="IDisposable"/> object otherwise does nothing.
        /// </summary>
        /// <param name="instance">The instance.</param>
        public static void CheckedDispose<T>([MaybeNull] ref T instance) where T : class
        {
            // The reference is cleared before disposing, so the caller's field is null even if
            // Dispose throws.
            var tmpInstance = instance;
            instance = null!;

            CheckedDispose(tmpInstance);
        }

        /// <summary>
        /// Disposes an instance if it is an <see cref="IDisposable"/> object otherwise does nothing.
        /// </summary>
        /// <param name="instance">The instance.</param>
        public static T CheckedDispose<T>([MaybeNull] T instance) where T : class
        {
            switch (instance)
            {
                case IDisposable disposable:
                    disposable.Dispose();
                    break;
            }

            // Returns null so a caller can write field = CheckedDispose(field).
            return null!;
        }

        /// <summary>
        /// Disposes each element that is an <see cref="IDisposable"/> object and then the enumerable itself if it is one.
        /// </summary>
        /// <param name="enumerable">The enumerable.</param>
        public static IEnumerable<T> CheckedDisposeList<T>([MaybeNull] IEnumerable<T> enumerable)
        {
            if (enumerable is not null)
            {
                // Elements are disposed before the collection itself, so the collection is still
                // usable while they are disposed.
                foreach (var element in enumerable.OfType<IDisposable>())
                {
                    element.Dispose();
                }

                switch (enumerable)
                {
                    case IDisposable dictDisposable:
                        dictDisposable.Dispose();
                        break;
                }
            }

            return null!;
        }

        /// <summary>
        /// The current data bind engine of WPF, acquired via reflection.
        /// </summary>
        private static object currentDataBindEngine;

        /// <summary>
        /// The cleanup method of the data bind engine, acquired via reflection.
        /// </summary>
        private static MethodInfo cleanupMethod;

        /// <summary>
        /// Keeps track of calls to <see cref="CleanupWeakReferencesFromBinding"/>
        /// </summary>
        private static int weakReferencesCounter;

        /// <summary>
        /// WPF memory leak work around, memory fix tip in the WPF SDK. This workaround needs
        /// some care.
        /// </summary>
        /// <param name="force">Force cleanup if <c>true</c></param>
        public static void CleanupWeakReferencesFromBinding(bool force = false)
        {
            // The counter is not synchronised, so it is only exact when called from one thread.
            weakReferencesCounter++;

            // The engine and its Cleanup method are looked up once and cached.
            if (cleanupMethod == null)
            {
                //must use reflection as DataBindEngine is internal class in .net >= 3.0
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                var presAssembly = assemblies.FirstOrDefault(assembly => assembly.GetName().Name == "PresentationFramework");

                if (presAssembly != null)
                {
                    var dataBindEngine = presAssembly.GetType("MS.Internal.Data.DataBindEngine");
                    var currentDataBindEngineProperty = dataBindEngine.GetProperty("CurrentDataBindEngine", BindingFlags.Static | BindingFlags.NonPublic);
                    currentDataBindEngine = currentDataBindEngineProperty.GetValue(null, null);
                    cleanupMethod = dataBindEngine.GetMethod("Cleanup", BindingFlags.NonPublic | BindingFlags.Instance);
                }
            }

            // Cleanup runs only when forced or after more than 5000 calls, because it is costly.
            if (force || weakReferencesCounter > 5000)
            {
                if (cleanupMethod != null)
                {
                    weakReferencesCounter = 0;

                    // Cleanup runs synchronously on the dispatcher's thread; with no dispatcher
                    // nothing happens and the counter still resets.
                    DispatchedAction.Dispatcher?.Invoke(delegate
                    {
                        cleanupMethod.Invoke(currentDataBindEngine, null);
                    });
                }
            }
        }

        /// <summary>
        /// This helper method forgets about the provided task, but ensures that any exceptions thrown from the task are
        /// properly logged instead of being ignored. This means we get consistent behaviour in regards to exceptions
        /// thrown regardless of whether we are in Debug or Release build.
        /// </summary>
        /// <remarks>
        /// Even when we are using "fire and forget" we still solve the following issues commonly associated with this
        /// pattern: a) The compiler still knows this code might be asynchronous (due to return type), which means it
        /// rewrites the code for us in most cases, so that we get correct behaviour even if the compiler can't figure
        /// out that the code path leads to a asynchronous completion, b) we ensure that any exceptions thrown from the
        /// task, and are not handled within the task are handled by this code, c) we further ensure that compile-time
        /// warnings from the compiler are not generated, which would prevent accidental use of the wrong overload.
        /// </remarks>
        /// <param name="fireAndForgetTask">The <see cref="Task"/> to forget about</param>
        /// <param name="logger">The logger to log any captured exceptions. If this parameter is <c>null</c>, it is ignored</param>
        public static void Forget(Task fireAndForgetTask, ILogger logger = null,
            [CallerFilePath] string callerFilePath = null,
            [CallerLineNumber] int callerLineNumber = 0)
        {
            // The caller location is captured now, because the exception handler may run much
            // later on another thread.
            var messageBuilder = new ForgetExceptionLogMessageBuilder(fireAndForgetTask, callerFilePath, callerLineNumber);

            if (logger is null)
            {
                // ReSharper disable RedundantAssignment
                logger = Logger;
                // ReSharper restore RedundantAssignment
            }

            // The message is passed as the format string, so braces in exception text may upset
            // formatting.
            fireAndForgetTask.HandleExceptions(exception =>
                logger.ErrorFormat(messageBuilder.GetMessage(exception)));
        }

        private class ForgetExceptionLogMessageBuilder
        {
            private readonly Task fireAndForgetTask;
            private readonly string CallerFilePath;
            private readonly int CallerLineNumber;

            public ForgetExceptionLogMessageBuilder(Task Task, string CallerFilePath, int CallerLineNumber)
            {
                fireAndForgetTask = Task;
                this.CallerFilePath = CallerFilePath;
                this.CallerLineNumber = CallerLineNumber;
            }

            public string GetMessage(Exception ex)
            {
                var stringBuilder = new StringBuilder();

                stringBuilder.AppendFormat("Fire-and-forget-task {0} must not throw exceptions!",
                    fireAndForgetTask.Id);
                stringBuilder.AppendLine();

                stringBuilder.Append("The task passed to ").Append(nameof(Helpers))
                    .Append('.').Append(nameof(Forget))
                    .AppendLine(" threw an exception: ");

                stringBuilder.Append("Source code location: ").Append(CallerFilePath).Append(" , line ")
                    .Append(CallerLineNumber).AppendLine();

                stringBuilder.Append("Task: ").Append(fireAndForgetTask).AppendLine();
                stringBuilder.Append("Exception: ").Append(ex).AppendLine();

                return stringBuilder.ToString();
            }
        }

        #region Dispatching Helpers

        /// <summary>
        /// Invokes the specified <paramref name="action"/> on the specified <paramref name="dispatcher"/> if it exists and
        /// the current thread does not have access to it. Otherwise, directly invokes the specified <paramref name="action"/>.
        /// </summary>
        /// <param name="dispatcher">The <see cref="Dispatcher"/>.</param>
        /// <param name="action">The <see cref="Action"/>.</param>
        public static void Invoke([MaybeNull] Dispatcher dispatcher, Action action)
        {
            // With no dispatcher, or when already on its thread, the action runs directly to avoid
            // a blocking dispatch.
            if ((dispatcher is null) || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        #endregion

        /// <summary>
        /// Attempts to force the <see cref="FileInfo"/> object to reload <b>varying</b> file information the next time
        /// it is acquired.
        /// </summary>
        /// <param name="fileInfo">The <see cref="FileInfo"/> object.</param>
        /// <returns><c>true</c> if successful, otherwise <c>false</c>.</returns>
        public static bool TryResetFileInfo(FileInfo fileInfo)
        {
            // Returns false when the private field cannot be found on this runtime.
            if (FileInfoDataInitialised.Value != null)
            {
                // Setting the private flag to -1 makes FileInfo refresh its data on the next
                // access.
                FileInfoDataInitialised.Value.SetValue(fileInfo, -1);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Abbreviates name specified from start.
        /// </summary>
        /// <param name="canon">Path to abbreviate.</param>
        /// <param name="maxChars">Maximum characters.</param>
        /// <param name="returnAtLeastName">Whether to return the name in all cases.</param>
        /// <returns>Abbreviated name or path.</returns>
        private static string AbbreviateName(string canon, int maxChars, bool returnAtLeastName)
        {
            // for example,
            // AbbreviateName (@"\\Common\Owner\ProcPC_Projects", 20) -> @"\\Common\...\ProcPC_Projects"
            // AbbreviateName (@"\\Common\Owner\ProcPC_Projects\VC_CAD.dwg", 20) -> @"\\Common\...\VC_CAD.dwg"
            // AbbreviateName (@"\\Common\Owner\ProcPC_Projects\VC_CAD.dwg", 30) -> @"\\Common\Owner\...\VC_CAD.dwg"
            // AbbreviateName (@"\\Common\Owner\ProcPC_Projects\VC_CAD.dwg", 53) -> @"\\Common\Owner\ProcPC_Projects\VC_CAD.dwg"

            if (maxChars >= canon.Length)
            {
                return canon;
            }

            // The file name is always kept; when it alone is too long it replaces the whole
            // result.
            var displayName = Path.GetFileName(canon);
            if (maxChars < displayName.Length)
            {
                return returnAtLeastName ? displayName : string.Empty;
            }

            // Skips the first two characters, which for a UNC path are the leading backslashes,
            // and for a drive path "C:".
            var cur = canon.Substring(2);
            if (string.Compare(canon, 0, @"\\", 0, 2, StringComparison.Ordinal) == 0)
            {
                var index = cur.IndexOf('\\'); // Searches from start
                if (index > -1)
                {
                    cur = cur.Substring(index);
                }

                Trace.Assert(cur.Length > 0, @"cur.Length > 0");
            }

            Trace.Assert(string.Compare(cur, 0, @"\", 0, 1, StringComparison.Ordinal) == 0,
                         @"string.Compare(cur, 0, @""\"", 0, 1, StringComparison.Ordinal) == 0");

            const int notParsed = 3; // Drive name like "C:\"

            // A path longer than the drive prefix plus its name keeps its first folder in the
            // visible head too.
            if (canon.Length - displayName.Length > notParsed)
            {
                cur = cur.Substring(1);

                var index = cur.IndexOf('\\'); // Searches from start
                if (index > -1)
                {
                    cur = cur.Substring(index);
                }

                Trace.Assert(cur.Length > 0, @"cur.Length > 0");
            }

            Trace.Assert(string.Compare(cur, 0, @"\", 0, 1, StringComparison.Ordinal) == 0,
                         @"string.Compare(cur, 0, @""\"", 0, 1, StringComparison.Ordinal) == 0");

            // volNameLength is the part kept before the ellipsis, e.g. @"\\Common\Owner" gives 14
            // for the examples above.
            var volNameLength = canon.Length - cur.Length;

            // Five accounts for "\..." and the separator before the name; if even that does not
            // fit only the name is shown.
            if (maxChars < volNameLength + 5 + displayName.Length)
            {
                return displayName;
            }

            Trace.Assert(volNameLength + cur.Length > maxChars, @"volNameLength + cur.Length > maxChars");

            // Drops leading folders one at a time until head, "\..." and the rest fit into
            // maxChars.
            while (volNameLength + 4 + cur.Length > maxChars)
            {
                cur = cur.Substring(1);

                var index = cur.IndexOf('\\'); // Searches from start
                if (index > -1)
                {
                    cur = cur.Substring(index);
                }

                Trace.Assert(cur.Length > 0, @"cur.Length > 0");
            }

            return $@"{canon[..volNameLength]}\...{cur}";
        }

        #endregion
    }
}
