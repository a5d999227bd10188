using System.Collections.Generic;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro;

namespace Zenlelio.Native.MovieWriter
{
    partial class CMovieWriterEnumerator : IMovieWriterEnumerator
    {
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
        /// One MovieWriterVideoInfo is reused and changed between Add calls. Each Add must store a
        /// copy, or every entry ends up equal to the last.
        /// </summary>
        private static void AddStandardSDFormats(List<MovieWriterVideoInfo> list)
        {
            MovieWriterVideoInfo videoInfo = new MovieWriterVideoInfo();

            videoInfo.Width = 720;
            videoInfo.Height = 576;
            videoInfo.FrameDuration = 3600;
            videoInfo.AspectRatio = MovieAspectRatio.FourByThree;
            list.Add(videoInfo);

            // Width stays 720 from the first entry. Only height, frame duration and aspect change
            // for the second format.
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

            // Same size as the previous entry. Only the frame duration differs, so two 1080
            // variants are listed.
            videoInfo.Width = 1920;
            videoInfo.Height = 1080;
            videoInfo.FrameDuration = 3003;
            videoInfo.AspectRatio = MovieAspectRatio.SixteenByNine;
            list.Add(videoInfo);
        }
    }
}
