// Stand-in for CameraImageStreamPool of the native camera image primitives (absent assembly): numbered queues of camera frames between a camera (BeginPush/EndPush) and its consumers (BeginPull/EndPull).
using System;
using System.Collections.Generic;
using System.Threading;
using Zenlelio.Micro.Cameras.Primitives;

namespace Zenlelio.Micro.Cameras
{
    public class CameraImageStreamPool
    {
        private static readonly CameraImageStreamPool instance = new CameraImageStreamPool();

        private readonly Dictionary<int, Stream> streams = new Dictionary<int, Stream>();
        private int lastId;

        public static CameraImageStreamPool Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Opens a new queue; capacity 0 means unlimited. Returns its id.
        /// </summary>
        public int AllocateStream(int capacity)
        {
            lock (this.streams)
            {
                int id = ++this.lastId;
                this.streams.Add(id, new Stream(capacity));
                return id;
            }
        }

        public void ReleaseStream(int id)
        {
            Stream stream;
            lock (this.streams)
            {
                if (!this.streams.TryGetValue(id, out stream))
                {
                    return;
                }

                this.streams.Remove(id);
            }

            stream.Clear();
        }

        /// <summary>
        /// Returns a frame to fill; it joins the queue with EndPush.
        /// </summary>
        public object BeginPush(int id)
        {
            Stream stream = this.Get(id);
            lock (stream)
            {
                stream.Pushing = new CameraImageStream();
                return stream.Pushing;
            }
        }

        public void EndPush(int id)
        {
            Stream stream = this.Get(id);
            lock (stream)
            {
                if (stream.Pushing != null)
                {
                    stream.Queue.Enqueue(stream.Pushing);
                    stream.Pushing = null;
                    Monitor.PulseAll(stream);
                }
            }
        }

        /// <summary>
        /// Returns the oldest frame of the queue (it leaves the queue with EndPull), or null when the queue is
        /// empty and wait is false; with wait true, blocks until a frame comes.
        /// </summary>
        public object BeginPull(int id, bool wait)
        {
            Stream stream = this.Get(id);
            lock (stream)
            {
                while (stream.Queue.Count == 0)
                {
                    if (!wait)
                    {
                        return null;
                    }

                    Monitor.Wait(stream);
                }

                return stream.Queue.Peek();
            }
        }

        public void EndPull(int id)
        {
            Stream stream = this.Get(id);
            lock (stream)
            {
                if (stream.Queue.Count > 0)
                {
                    stream.Queue.Dequeue();
                }
            }
        }

        public int GetLength(int id)
        {
            Stream stream = this.Get(id);
            lock (stream)
            {
                return stream.Queue.Count;
            }
        }

        /// <summary>
        /// Drops every queued frame, disposing it.
        /// </summary>
        public void Clear(int id)
        {
            this.Get(id).Clear();
        }

        /// <summary>
        /// Drops every queued frame (as Clear).
        /// </summary>
        public void Empty(int id)
        {
            this.Get(id).Clear();
        }

        private Stream Get(int id)
        {
            lock (this.streams)
            {
                Stream stream;
                if (!this.streams.TryGetValue(id, out stream))
                {
                    throw new ArgumentException("Unknown camera image stream " + id, "id");
                }

                return stream;
            }
        }

        private sealed class Stream
        {
            public Stream(int capacity)
            {
                this.Capacity = capacity;
            }

            public int Capacity { get; private set; }

            public Queue<CameraImageStream> Queue { get; } = new Queue<CameraImageStream>();

            public CameraImageStream Pushing { get; set; }

            public void Clear()
            {
                lock (this)
                {
                    while (this.Queue.Count > 0)
                    {
                        this.Queue.Dequeue().Dispose();
                    }
                }
            }
        }
    }
}
