using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Zenlelio.Micro.Data;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
	[DebuggerDisplay("Count = {Count}")]
	public class TimelineTracksMetadataCollection : Collection<TimelineTrackMetadata>, IXPersistable
	{
		#region IXPersistable Members

		/// <summary>
		/// Writes events as a binary "EventList" attachment, replacing one with the same name.
		/// Layout: int total size, int event count, then per event int size, double time, int id,
		/// int comment length, comment bytes.
		/// </summary>
		public static void AddEventListAttachment(BinaryDataCollection attachments, IEnumerable<Tuple<int, double, string>> events)
		{
			// Null means no attachment is added and an existing one is kept.
			if (events == null)
			{
				return;
			}

			var attachment = new BinaryData();
			attachment.Name = "EventList";
			attachment.DataFormat = "CZEVL";
			using (var ms = new MemoryStream())
			{
				var bw = new BinaryWriter(ms);
				//Length
				const int length = 0;
				bw.Write(length);
				//Event counter
				bw.Write(length);
				int numberOfEvents = 0;
				foreach (var _event in events)
				{
					byte[] comment = null;
					int nCommentChars = 0;
					if (!string.IsNullOrEmpty(_event.Item3))
					{
						comment = Encoding.UTF8.GetBytes(_event.Item3);
						// Length counts UTF-8 bytes plus the closing zero; "abc" gives 4. An empty
						// comment gives 0 and no bytes.
						nCommentChars = comment.Length + 1;
					}

					// Size covers the four fixed fields too: "abc" gives 4+8+4+4+4 = 24.
					int eventSize = 4 + 8 + 4 + 4 + nCommentChars;
					//Writing Definition of an event
					//1. Size
					bw.Write(eventSize);
					//2. Time
					bw.Write(_event.Item2);
					//3. EventId
					bw.Write(_event.Item1);
					//4. Number of comment characters (including the closing zero!)
					bw.Write(nCommentChars);
					//5. Comment
					if (comment != null)
					{
						bw.Write(comment);
						bw.Write((byte)0);
					}
					numberOfEvents++;
				}

				// The header's total size includes the 8 header bytes; two events without comments
				// give 8+20+20 = 48.
				int size = (int)bw.BaseStream.Position;
				bw.Seek(0, SeekOrigin.Begin);
				bw.Write(size);
				bw.Write(numberOfEvents);
				bw.Flush();
				// Rewind so SetData reads from the start of the stream.
				ms.Seek(0L, SeekOrigin.Begin);
				attachment.SetData(ms);
			}

			attachments.AddOrReplace(attachment);
		}

		public TimelineTracksMetadataCollection Clone()
		{
			var c = new TimelineTracksMetadataCollection();

			foreach (var e in this)
			{
				c.Add(e.Clone());
			}

			return c;
		}


		public void LoadFromXml(IXStorage st)
		{
			Clear();

			foreach (var st1 in st.GetElements("TimelineTrack"))
			{
				var e = new TimelineTrackMetadata();
				e.LoadFromXml(st1);
				Add(e);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			st.RemoveNodes();

			foreach (var e in this)
			{
				st.SaveAddElementData("TimelineTrack", e);
			}
		}

		/// <summary>
		/// Gets the valid event information.
		/// </summary>
		/// <param name="time">The time.</param>
		/// <param name="path">The path.</param>
		/// <example>
		/// "GetValidEventInformation(time, "../EventInformation/XYStagePosition.PositionX")".
		/// </example>
		public object GetValidEventInformation(DateTime time, string path)
		{
			// The first segment is dropped and the second picks the track by substring match on
			// its name. With fewer than three segments nothing is searched.
			var pathElements = path.Split('/');

			// A valid path should start with "../"
			if (pathElements.Length > 2)
			{
				// get the value path
				var valuePath = path.Substring(pathElements[0].Length + 1);

				// get the wanted track
				var track = pathElements[1];

				foreach (var timelineTrackMetadata in this)
				{
					// verify that the track is the right one
					if (timelineTrackMetadata.Name != null && timelineTrackMetadata.Name.Contains(track) && timelineTrackMetadata.HasTimelineElements)
					{
						// Scans from the last element back, so the latest matching event wins.
						for (int i = timelineTrackMetadata.TimelineElements.Count - 1; i >= 0; i--)
						{
							var ev = timelineTrackMetadata.TimelineElements[i];

							// verify that the event before is valid  and that the event metadata is present
							if (DateTime.Compare(ev.Time.ToLocalTime(), time) < 0 && ev.HasEventInformation)
							{
								var result = DataSourceAccessor.GetDataRecursively(ev.EventInformation, valuePath);

								// Null, NaN and empty strings count as unset, so the search goes
								// on to older events.
								if (result != null && ((!(result is Double) || !double.IsNaN((double) result))) &&
								    ((!(result is String) || !string.IsNullOrEmpty((string) result))))
								{
									return result;
								}
							}
						}
					}
				}
			}

			// An empty string, not null, means nothing was found.
			return string.Empty;
		}

		/// <summary>
		/// Gets the valid event information.
		/// </summary>
		/// <param name="bounds">The bounds.</param>
		/// <param name="path">The path.</param>
		/// <example>
		/// "GetValidEventInformation(bounds, "../EventInformation/XYStagePosition.PositionX")".
		/// </example>
		public object GetValidEventInformation(SubsetBounds bounds, string path)
		{
			var pathElements = path.Split('/');

			// A valid path should start with "../"
			if (pathElements.Length > 2)
			{
				// get the value path
				var valuePath = path.Substring(pathElements[0].Length + 1);

				// get the wanted track
				var track = pathElements[1];

				foreach (var timelineTrackMetadata in this)
				{
					// verify that the track is the right one
					if (timelineTrackMetadata.Name != null && timelineTrackMetadata.Name.Contains(track) &&
					    timelineTrackMetadata.HasTimelineElements)
					{
						for (int i = timelineTrackMetadata.TimelineElements.Count - 1; i >= 0; i--)
						{
							var ev = timelineTrackMetadata.TimelineElements[i];

							// verify that the event before is valid  and that the event metadata is present
							if (ev.Bounds.GetIsIncluded(bounds) && ev.HasEventInformation)
							{
								var result = DataSourceAccessor.GetDataRecursively(ev.EventInformation, valuePath);

								if (result != null && ((!(result is Double) || !double.IsNaN((double) result))) &&
								    ((!(result is String) || !string.IsNullOrEmpty((string) result))))
								{
									return result;
								}
							}
						}
					}
				}
			}

			return string.Empty;
		}

		#endregion
	}
}
