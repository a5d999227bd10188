/*
 * Builds a list describing each movie writer class that the native module reports, and creates
 * writers by class id. The constructor fills the list once through InitList, and
 * GetMovieWriterClasses hands out that same list. CreateInstance wraps the native writer from
 * NS_MovieWrite.IAVIWriter.Create in a CMovieWriterWrap, which then owns the writer and releases
 * it on Dispose.
 */
using System;
using System.Collections.Generic;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro;

namespace Zenlelio.Native.MovieWriter
{
    partial class CMovieWriterEnumerator : IMovieWriterEnumerator
    {
        /// <summary>
        /// Filled in the constructor and never rebuilt; callers of GetMovieWriterClasses get this
        /// very instance, so a change one caller makes shows up for every later caller.
        /// </summary>
        private List<MovieWriterClassInfo> movieWriterInfoList;

        public CMovieWriterEnumerator()
        {
            InitList();
        }

        public List<MovieWriterClassInfo> GetMovieWriterClasses()
        {
            return movieWriterInfoList;
        }

        /// <summary>
        /// Returns null for a class id that GetMovieWriterClasses doesn't list.
        /// </summary>
        public unsafe IMovieWriter CreateInstance(Guid clsid)
        {
            NS_MovieWrite.IAVIWriter* writer = NS_MovieWrite.IAVIWriter.Create(clsid);
            // A null native writer is passed on as null rather than wrapped, so the wrapper made
            // here never starts with a null pointer.
            return writer == null ? null : new CMovieWriterWrap(writer);
        }

        /// <summary>
        /// Lists the writer classes of the native module, each with the standard sizes it takes and its
        /// limits for free sizes.
        /// </summary>
        private unsafe void InitList()
        {
            movieWriterInfoList = new List<MovieWriterClassInfo>();
            int count = NS_MovieWrite.IAVIWriter.GetWriterClassCount();
            for (int i = 0; i < count; i++)
            {
                Int_AVIWriterInfo native;
                // The native call fills the stack struct by index, from 0 to count - 1; with a
                // count of 0 the list stays empty.
                NS_MovieWrite.IAVIWriter.GetWriterClassInfo(i, &native);
                MovieWriterClassInfo info = new MovieWriterClassInfo();
                info.ClsId = native.ClsId;
                // Each name is copied from the native character data into a managed string, so the
                // entry keeps its text after the native struct goes out of scope.
                info.WriterType = new string(native.WriterType);
                info.DisplayName = new string(native.DisplayName);
                info.SuggestedExtension = new string(native.SuggestedExtension);
                info.FixedFormats = new List<MovieWriterVideoInfo>();
                // The SD and HD flags are tested independently, so a class that takes both lists
                // the two SD sizes first and then the three HD sizes.
                if (native.StandardSDFormats != 0)
                    AddStandardSDFormats(info.FixedFormats);
                if (native.StandardHDFormats != 0)
                    AddStandardHDFormats(info.FixedFormats);
                info.FreeFormatLimits.MinWidth = native.MinWidth;
                info.FreeFormatLimits.MaxWidth = native.MaxWidth;
                info.FreeFormatLimits.MinHeight = native.MinHeight;
                info.FreeFormatLimits.MaxHeight = native.MaxHeight;
                info.FreeFormatLimits.MinFrameDuration = native.MinFrameDuration;
                info.FreeFormatLimits.MaxFrameDuration = native.MaxFrameDuration;
                movieWriterInfoList.Add(info);
            }
        }

        private static void AddStandardSDFormats(List<MovieWriterVideoInfo> list)
        {
            MovieWriterVideoInfo videoInfo = new MovieWriterVideoInfo();

            videoInfo.Width = 720;
            videoInfo.Height = 576;
            videoInfo.FrameDuration = 3600;
            videoInfo.AspectRatio = MovieAspectRatio.FourByThree;
            list.Add(videoInfo);

            // The second entry sets only height, duration and aspect ratio, so it keeps the width
            // 720 from the first entry.
            videoInfo.Height = 480;
            videoInfo.FrameDuration = 3003;
            videoInfo.AspectRatio = MovieAspectRatio.FourByThree;
            list.Add(videoInfo);
        }

        private static void AddStandardHDFormats(List<MovieWriterVideoInfo> list)
        {
            MovieWriterVideoInfo videoInfo = new MovieWriterVideoInfo();

            videoInfo.Width = 1280;
            videoInfo.Height = 720;
            videoInfo.FrameDuration = 1800;
            videoInfo.AspectRatio = MovieAspectRatio.SixteenByNine;
            list.Add(videoInfo);

            videoInfo.Width = 1920;
            videoInfo.Height = 1080;
            videoInfo.FrameDuration = 3600;
            videoInfo.AspectRatio = MovieAspectRatio.SixteenByNine;
            list.Add(videoInfo);

            // This third HD entry differs from the second only in its frame duration.
            videoInfo.Width = 1920;
            videoInfo.Height = 1080;
            videoInfo.FrameDuration = 3003;
            videoInfo.AspectRatio = MovieAspectRatio.SixteenByNine;
            list.Add(videoInfo);
        }
    }
}
