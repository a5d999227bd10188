namespace Zenlelio.Micro.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.IO.MemoryMappedFiles;

    /// <summary>
    /// The <see cref="LiveInfoItem"/> has associated shared memory that can be used to display state information to
    /// other applications. The item's state is never stored to disk; it exists only for the lifetime of its associated
    /// <see cref="LiveInfoItems"/>. Use <see cref="LiveInfoItems.Open"/> to get an instance of this class.
    /// </summary>
    [DebuggerDisplay("Info: {Category} {Name} {Counter} {Message}")]
    public class LiveInfoItem
    {
        /// <summary>
        /// Null until Initialize runs; every read and write checks the view, so the Empty item
        /// reads as blank and ignores writes.
        /// </summary>
        private MemoryMappedViewAccessor accessor;
        private int offset;
        private object syncObject = new object();

        /// <summary>
        /// Gets an empty <see cref="LiveInfoItem"/> instance to use as a replacement when all available items are in use.
        /// </summary>
        public static LiveInfoItem Empty { get; } = new LiveInfoItem();

        /// <summary>
        /// Gets or sets the name of the application (process) using this counter. This field has a limited size of 19
        /// characters; longer names will be truncated automatically.
        /// </summary>
        /// <remarks>The application name will be set automatically to the current process' name when the item is <see
        /// cref="LiveInfoItems.Open()">opened</see>.</remarks>
        public string ApplicationName
        {
            get
            {
                // Layout per entry in chars at byte offsets: application name 19 chars at 0,
                // category 59 at 40, name 79 at 160, counter at 320, message 256 at 360.
                return this.ReadString(0, 19);
            }

            set
            {
                this.WriteString(0, 19, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of counter's category. This field has a limited size of 59 characters; longer names will
        /// be truncated automatically.
        /// </summary>
        public string Category
        {
            get
            {
                return this.ReadString(40, 59);
            }

            set
            {
                this.WriteString(40, 59, value);
            }
        }

        /// <summary>
        /// Gets or sets the current value of the counter.
        /// </summary>
        public long Counter
        {
            get
            {
                return this.ReadInt64(320);
            }

            set
            {
                this.WriteInt64(320, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="LiveInfoItem"/> is empty - or more exactly, whether the
        /// associated <see cref="Category"/> is empty. This is the case when an instance was retrieved using
        /// <see cref="LiveInfoItems.Open(string, string)"/> and all available entries are in use.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                string category = this.Category;

                // A first char of zero means the slot was never claimed; LiveInfoItems uses this
                // to find free slots.
                return category.Length == 0 || category[0] == '\0';
            }
        }

        /// <summary>
        /// Gets or sets a message describing the current state of the counter. This field has a limited size of 256
        /// characters; longer strings will be truncated automatically.
        /// </summary>
        public string Message
        {
            get
            {
                return this.ReadString(360, 256);
            }

            set
            {
                this.WriteString(360, 256, value);
            }
        }

        /// <summary>
        /// Gets or sets the counter's name, or more specifically, the counter's key within its category (the 
        /// <see cref="Category"/> property). This field has a limited size of 79 characters; longer names will
        /// be truncated automatically.
        /// </summary>
        public string Name
        {
            get
            {
                return this.ReadString(160, 79);
            }

            set
            {
                this.WriteString(160, 79, value);
            }
        }

        /// <summary>
        /// Increments the value of <see cref="Counter"/> by one.
        /// </summary>
        public void Increment()
        {
            this.IncrementBy(1);
        }

        /// <summary>
        /// Increments the value of <see cref="Counter"/> by a specified amount.
        /// </summary>
        /// <param name="delta">The value to add to the counter.</param>
        public void IncrementBy(long delta)
        {
            // The lock covers only this process; another process incrementing the same slot can
            // still lose an update.
            lock (syncObject)
            {
                this.Counter += delta;
            }
        }

        /// <summary>
        /// Sets the <see cref="MemoryMappedViewAccessor"/> shared by all <see cref="LiveInfoItem"/> instances,
        /// and the offset of this instance's memory region.
        /// </summary>
        /// <param name="accessor">The accessor to use for memory access.</param>
        /// <param name="offset">The offset of this instance's memory area.</param>
        internal void Initialize(MemoryMappedViewAccessor accessor, int offset)
        {
            this.accessor = accessor;
            this.offset = offset;
        }

        private bool AccessorOpen()
        {
            return this.accessor != null && this.accessor.SafeMemoryMappedViewHandle != null && !this.accessor.SafeMemoryMappedViewHandle.IsClosed;
        }

        private long ReadInt64(int fieldOffset)
        {
            if (!this.AccessorOpen())
            {
                // -1 is returned when the shared memory is unavailable, which cannot be told from
                // a stored -1.
                return -1;
            }

            long position = this.offset + fieldOffset;

            return this.accessor.ReadInt64(position);
        }

        private string ReadString(int fieldOffset, int fieldLength)
        {
            if (!this.AccessorOpen())
            {
                return string.Empty;
            }

            long position = this.offset + fieldOffset;

            char[] value = new char[fieldLength];
            this.accessor.ReadArray(position, value, 0, fieldLength);

            // Shared memory starts zeroed, so an unused field reads as empty instead of as NUL
            // chars.
            if (value[0] == '\0')
            {
                return string.Empty;
            }

            return new string(value).Trim();
        }

        private void WriteInt64(int fieldOffset, long value)
        {
            if (!this.AccessorOpen())
            {
                return;
            }

            long position = this.offset + fieldOffset;

            this.accessor.Write(position, value);
        }

        private void WriteString(int fieldOffset, int fieldLength, string s)
        {
            if (!this.AccessorOpen())
            {
                return;
            }

            long position = this.offset + fieldOffset;

            // Padding with spaces overwrites any longer earlier text; reading trims the spaces
            // away again.
            if (s.Length < fieldLength)
            {
                s += new string(' ', fieldLength - s.Length);
            }

            // Longer strings are cut to the field length; a null string throws on the Length check
            // above.
            this.accessor.WriteArray(position, s.ToCharArray(), 0, Math.Min(s.Length, fieldLength));
        }
    }
}
