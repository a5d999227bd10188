/*
 * A list of images where AddUnique skips an image whose Name equals that of one already in the
 * list, so the first image with a given name is kept and later ones are dropped.
 */
using System.Collections.Generic;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Processing
{
    internal class ImagesUniqueName : List<Image2d>
    {
        public void AddUnique(Image2d image)
        {
            bool found = false;
            foreach (Image2d img in this)
            {
                if (img.Name == image.Name)
                {
                    found = true;
                    break;
                }
            }
            if (found == false)
            {
                base.Add(image);
            }
        }
    }
}
