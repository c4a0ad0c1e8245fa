// Stand-in for the host's SDK (VideoOS.Platform.Live, .Data and .Metadata): metadata sources opened
// on a metadata item. The host pushes live metadata and records what it may play back.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.Metadata;

namespace VideoOS.Platform.Metadata
{
    public class MetadataStream { }

    public class MetadataContent
    {
        private readonly string _metadata;

        public MetadataContent(string metadata)
        {
            _metadata = metadata;
        }

        public string GetMetadataString() => _metadata;

        public MetadataStream GetMetadataStream() => new MetadataStream();
    }
}

namespace VideoOS.Platform.Live
{
    public class MetadataLiveContent
    {
        public MetadataContent Content { get; set; }
    }

    public class LiveStatusEventArgs : EventArgs { }

    public delegate void MetadataLiveContentHandler(MetadataLiveSource sender, MetadataLiveContent e);

    public class MetadataLiveSource
    {
        private static readonly List<MetadataLiveSource> Opened = new List<MetadataLiveSource>();
        private readonly Item _item;

        public MetadataLiveSource(Item item)
        {
            _item = item;
        }

        /// <summary>Content reaches the source only while this is set.</summary>
        public bool LiveModeStart { get; set; }

        public event MetadataLiveContentHandler LiveContentEvent;
        public event EventHandler<LiveStatusEventArgs> LiveStatusEvent;

        public void Init()
        {
            lock (Opened)
                Opened.Add(this);
            LiveStatusEvent?.Invoke(this, new LiveStatusEventArgs());
        }

        /// <summary>A closed source gets no more content.</summary>
        public void Close()
        {
            lock (Opened)
                Opened.Remove(this);
        }

        /// <summary>The host pushes content to every started source opened on the item.</summary>
        public static void Push(Item item, MetadataContent content)
        {
            MetadataLiveSource[] sources;
            lock (Opened)
                sources = Opened.Where(s => s._item.FQID.ObjectId == item.FQID.ObjectId && s.LiveModeStart).ToArray();
            foreach (MetadataLiveSource source in sources)
                source.LiveContentEvent?.Invoke(source, new MetadataLiveContent { Content = content });
        }
    }
}

namespace VideoOS.Platform.Data
{
    public class MetadataPlaybackData
    {
        public DateTime DateTime { get; set; }
        public MetadataContent Content { get; set; }
    }

    public class MetadataPlaybackSource
    {
        private static readonly Dictionary<Guid, SortedList<DateTime, MetadataContent>> Recorded = new Dictionary<Guid, SortedList<DateTime, MetadataContent>>();
        private readonly Item _item;

        public MetadataPlaybackSource(Item item)
        {
            _item = item;
        }

        public void Init() { }

        /// <summary>The host keeps content as recorded on the item.</summary>
        public static void Record(Item item, DateTime time, MetadataContent content)
        {
            lock (Recorded)
            {
                if (!Recorded.TryGetValue(item.FQID.ObjectId, out SortedList<DateTime, MetadataContent> recorded))
                    Recorded[item.FQID.ObjectId] = recorded = new SortedList<DateTime, MetadataContent>();
                recorded[time] = content;
            }
        }

        /// <summary>The latest content recorded at or before time, or null.</summary>
        public MetadataPlaybackData Get(DateTime time)
        {
            lock (Recorded)
            {
                if (!Recorded.TryGetValue(_item.FQID.ObjectId, out SortedList<DateTime, MetadataContent> recorded))
                    return null;
                DateTime[] before = recorded.Keys.Where(t => t <= time).ToArray();
                return before.Length == 0 ? null : new MetadataPlaybackData { DateTime = before.Last(), Content = recorded[before.Last()] };
            }
        }
    }
}
