/*
 * Makes scaled-down copies of images by percentage, by exact size, or by a fixed height or width,
 * all ending in one method that first corrects EXIF orientation and then calls
 * Image.GetThumbnailImage. The overloads that take a file name load the image and dispose it once
 * the thumbnail, a separate Image, has been made.
 */
using System;
using System.Drawing;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    public class Thumbnail
    {
        public Thumbnail()
        {
        }

        /// <summary>
        /// Passed as the abort callback that GetThumbnailImage requires; returning false means
        /// generation is never cancelled.
        /// </summary>
        public bool AbortThumbnailGeneration()
        {
            return false;
        }

        public Image GetThumbnail(String strFilename, int nScalePercentage)
        {
            using (Image imgFullSize = Image.FromFile(strFilename))
            {
                return GetThumbnail(imgFullSize, nScalePercentage);
            }
        }

        public Image GetThumbnail(String strFilename, int nWidth, int nHeight)
        {
            using (Image imgFullSize = Image.FromFile(strFilename))
            {
                return GetThumbnail(imgFullSize, nWidth, nHeight);
            }
        }

        public Image GetThumbnail(Image imgFullSize, int nScalePercentage)
        {
            // Only 1 to 99 percent is accepted, so this overload can shrink but never enlarge;
            // e.g. 800x600 at 25 gives 200x150 after truncation to int.
            if ((nScalePercentage < 1) || (nScalePercentage > 99))
            {
                throw new ArgumentException("Scale percentage must be between 1 and 99");
            }
            int nWidth = imgFullSize.Width, nHeight = imgFullSize.Height;
            nWidth = (int)(nWidth * (nScalePercentage / 100.0));
            nHeight = (int)(nHeight * (nScalePercentage / 100.0));
            return GetThumbnail(imgFullSize, nWidth, nHeight);
        }

        public Image GetThumbnail(Image imgFullSize, int nWidth, int nHeight)
        {
            // the image may contain orientation exif data.
            // need to correct the image before using it.
            ImageTools.ExifRotate(imgFullSize);

            // The rotation above changes the caller's image itself, not a copy, and drops its
            // orientation tag.
            Image.GetThumbnailImageAbort myCallback = new Image.GetThumbnailImageAbort(AbortThumbnailGeneration);
            return imgFullSize.GetThumbnailImage(nWidth, nHeight, myCallback, IntPtr.Zero);
        }

        public Image GetThumbnail(String strFilename, int nPixelSize, bool bPortrait)
        {
            using (Image imgFullSize = Image.FromFile(strFilename))
            {
                return GetThumbnail(imgFullSize, nPixelSize, bPortrait);
            }
        }

        public Image GetThumbnail(Image imgFullSize, int nPixelSize, bool bPortrait)
        {
            //We need to determine what the correct scale percentage is
            int nWidth = imgFullSize.Width, nHeight = imgFullSize.Height;
            double nScale = 0;

            // Portrait fixes the height to nPixelSize and scales the width by the same ratio, and
            // landscape does the reverse: 800x600 with 150 in portrait gives scale 25, width 200,
            // height 150.
            if (bPortrait)
            {
                nScale = nPixelSize * 100.0 / nHeight;
                nWidth = (int)(nWidth * (nScale / 100.0));
                nHeight = nPixelSize;
            }
            else
            {
                nScale = nPixelSize * 100.0 / nWidth;
                nHeight = (int)(nHeight * (nScale / 100.0));
                nWidth = nPixelSize;
            }
            return GetThumbnail(imgFullSize, nWidth, nHeight);
        }
    }
}
