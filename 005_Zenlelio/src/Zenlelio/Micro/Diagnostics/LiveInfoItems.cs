namespace Zenlelio.Micro.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO.MemoryMappedFiles;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// <para>
    /// <see cref="LiveInfoItems"/> provides shared access to <see cref="LiveInfoItem"/> instances that can be used to gather and display statistics or other
    /// information about the running application. The data is stored in memory shared between all executables and shared libraries running on the same system
    /// and is never physically written to disk. All entries have a fixed maximum size; this includes fields for 
    /// </para>
    /// <list type="bullet">
    /// <item><see cref="LiveInfoItem.ApplicationName"/></item>
    /// <item><see cref="LiveInfoItem.Category"/></item>
    /// <item><see cref="LiveInfoItem.Name"/></item>
    /// <item><see cref="LiveInfoItem.Counter"/></item>
    /// <item><see cref="LiveInfoItem.Message"/></item>
    /// </list>
    /// </summary>
    public static class LiveInfoItems
    {
        /// <summary>
        /// Fixes the size of the shared region; every process using the same map name must agree on
        /// this and the entry layout.
        /// </summary>
        private const int MaxEntries = 500;
        private static LiveInfoItem[] infoItems = Array.Empty<LiveInfoItem>();

        private static object syncObject = new object();

        private static MemoryMappedFile file;
        private static MemoryMappedViewAccessor fileAccessor;

        private static bool isInitilatized;

        /// <summary>
        /// Gets the total capacity of the data store, i.e. the maximum number of <see cref="LiveInfoItems"/> that can exist at a time.
        /// </summary>
        public static int Capacity
        {
            get
            {
                // Capacity is 0 when creating the shared memory failed, since the items array then
                // stays empty.
                Initialize();

                return infoItems.Length;
            }
        }

        /// <summary>
        /// Enumerates all used entries in the data store. This method returns an enumerable that enumerates all entries in place; in particular, the enumeration
        /// can be stopped entirely when a specific entry has been found that's being searched for, or the enumerable can be filtered using LINQ extension methods.
        /// </summary>
        /// <returns>An enumerable that enumerated all used entries in the data store.</returns>
        /// <seealso cref="IEnumerable{T}">IEnumerable&lt;T&gt; Interface</seealso>
        /// <seealso href="https://learn.microsoft.com/en-us/dotnet/standard/linq/working-with-ienumerable">Working with IEnumerable for LINQ queries</seealso>
        public static IEnumerable<LiveInfoItem> GetItems()
        {
            Initialize();

            foreach (LiveInfoItem infoItem in infoItems)
            {
                string category = infoItem.Category;

                // Used slots are those with a category, matching LiveInfoItem.IsEmpty.
                if (category.Length > 0 && category[0] != '\0')
                {
                    yield return infoItem;
                }
            }
        }

        /// <summary>
        /// <para>
        /// Opens the <see cref="LiveInfoItem"/> for the current executable (as determined by <see cref="Process.ProcessName"/>) with the given category and item names.
        /// </para>
        /// <para>
        /// The returned instance can then be used to read or set the item's <see cref="LiveInfoItem.Counter"/> and <see cref="LiveInfoItem.Message"/> using the methods
        /// and properties provided by that class. The methods and properties are thread-safe; it is not necessary to synchronize access to any given instance.
        /// </para>
        /// <para>
        /// Note that the returned instance will <see cref="LiveInfoItem.Name">name</see>, <see cref="LiveInfoItem.Category">category</see> and
        /// <see cref="LiveInfoItem.ApplicationName">application name</see> only for the duration of the current process; as soon as the process terminates,
        /// other another process may open and re-use this instance.
        /// </para>
        /// <para>
        /// If all available entries are in use - more precisely, if <see cref="Capacity"/> number of item names exist in the specified <paramref name="categoryName"/> -
        /// then this method will return <see cref="LiveInfoItem.Empty"/>.
        /// </para>
        /// </summary>
        /// <param name="categoryName">The item's category name. This should be set up in a way that categories for the same overall piece of functionality, such as
        /// "photo" or "camera" in the current example, or "CZI" or "metadata" for x64/CZI and .NET DLLs, hold all the items required to track functionality in that category.
        /// Each category must be unique among executables running at the same time. This value has a limited length of 59 characters; longer categories will
        /// be truncated automatically.</param>
        /// <param name="itemName">The name of the item; this must be unique per category and application name, i.e. among those executables that run at the same time.
        /// This value has a limited length of 79 characters; longer names will be truncated automatically.</param>
        /// <returns>An instance of <see cref="LiveInfoItem"/> that can be used to update or retrieve the item's state.</returns>
        public static LiveInfoItem Open(string categoryName, string itemName)
        {
            Initialize();

            // Lowercased so the stored name matches for every caller in the same process.
            string applicationName = Process.GetCurrentProcess().ProcessName.ToLowerInvariant();

            int i = 0;
            // Used slots are packed at the start, so the first empty slot ends the search for an
            // existing item.
            for (; i < infoItems.Length; ++i)
            {
                LiveInfoItem item = infoItems[i];

                if (item.IsEmpty)
                {
                    break;
                }

                // Compares only as many chars as each field stores, so a name cut on writing still
                // matches its full form.
                if (ks(item.Name, itemName, 79) && ks(item.Category, categoryName, 59) && ks(item.ApplicationName, applicationName, 19))
                {
                    return item;
                }
            }

            // Continues from the first empty slot found; claiming it is not locked across
            // processes.
            lock (syncObject)
            {
                for (; i < infoItems.Length; ++i)
                {
                    LiveInfoItem item = infoItems[i];

                    if (item.IsEmpty)
                    {
                        item.Category = categoryName;
                        item.Name = itemName;
                        item.ApplicationName = applicationName;

                        return item;
                    }
                }
            }

            // With every slot used the caller gets the shared Empty item, whose writes are
            // discarded.
            return LiveInfoItem.Empty;
        }

        /// <summary>
        /// Disposes the underlying <see cref="MemoryMappedFile"/> and returns the <see cref="LiveInfoItems"/> object to its virgin state.
        /// </summary>
        internal static void Shutdown()
        {
            lock (syncObject)
            {
                if (fileAccessor != null)
                {
                    fileAccessor.Dispose();
                    fileAccessor = null;
                }

                if (file != null)
                {
                    file.Dispose();
                    file = null;
                }

                infoItems = Array.Empty<LiveInfoItem>();
                isInitilatized = false;
            }
        }

        private static void Initialize()
        {
            if (isInitilatized)
            {
                return;
            }

            lock (syncObject)
            {
                // Checked again under the lock so two threads racing past the first check
                // initialize only once.
                if (Volatile.Read(ref isInitilatized))
                {
                    return;
                }

                try
                {
                    int itemSize = Marshal.SizeOf(typeof(LiveInfoItemEntry));
                    int totalSize = MaxEntries * itemSize;

                    // CreateOrOpen lets the first process create the region and later ones attach
                    // to it by this name.
                    file = MemoryMappedFile.CreateOrOpen(@"Zenlelio.Micro.Diagnostics.LiveInfoItems_1", totalSize);
                    fileAccessor = file.CreateViewAccessor();

                    infoItems = new LiveInfoItem[MaxEntries];

                    int offset = 0;

                    for (int i = 0; i < infoItems.Length; ++i)
                    {
                        infoItems[i] = new LiveInfoItem();
                        infoItems[i].Initialize(fileAccessor, offset);

                        offset += itemSize;
                    }
                }
                catch
                {
                    // On failure the items array stays empty, and the flag below is still set, so
                    // no later call retries.
                    if (fileAccessor != null)
                    {
                        fileAccessor.Dispose();
                        fileAccessor = null;
                    }
                }

                Volatile.Write(ref isInitilatized, true);
            }
        }

        internal static bool ks(string one, string other, int length)
        {
            // Ordinal comparison of at most length chars; a null on either side compares unequal
            // to a non-null one.
            return string.Compare(one, 0, other, 0, length, StringComparison.Ordinal) == 0;
        }
    }
}
