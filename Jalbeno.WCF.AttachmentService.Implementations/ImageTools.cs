/*
 * Undoes EXIF orientation on a System.Drawing image in place: if the orientation tag is present,
 * its value is read, mapped to a RotateFlipType and applied, and then the tag is removed.
 */
using System;
using System.Drawing;
using System.Linq;

namespace Jalbeno.WCF.AttachmentService.Implementations
{
    public static class ImageTools
    {
        const int ExifOrientationId = 0x112; //274

        public static void ExifRotate(Image img)
        {
            if (!img.PropertyIdList.Contains(ExifOrientationId))
                return;


            int orientation = BitConverter.ToUInt16(img.GetPropertyItem(ExifOrientationId)!.Value, 0);

            ExifRotate(img, orientation);
        }

        private static void ExifRotate(Image img, int orientation)
        {
            RotateFlipType rotateFlipType = GetRotateFlipType(orientation);

            if (rotateFlipType != RotateFlipType.RotateNoneFlipNone)
            {
                img.RotateFlip(rotateFlipType);
                // Removing the tag after turning the image keeps a later call from applying the
                // same orientation again.
                img.RemovePropertyItem(ExifOrientationId);
            } 
        }

        private static RotateFlipType GetRotateFlipType(int orientation)
        {
            RotateFlipType result = RotateFlipType.RotateNoneFlipNone;

            // Values 3 and 4 turn the image 180 degrees, 5 and 6 turn it 90, and 7 and 8 turn it
            // 270; 1 and unknown values leave it unchanged.
            if (orientation == 3 || orientation == 4)
            {
                result = RotateFlipType.Rotate180FlipNone;
            }
            else if (orientation == 5 || orientation == 6)
            {
                result = RotateFlipType.Rotate90FlipNone;
            }
            else if (orientation == 7 || orientation == 8)
            {
                result = RotateFlipType.Rotate270FlipNone;
            }

            // Mirrored values add a horizontal flip by OR-ing in RotateNoneFlipX, e.g. 5 gives
            // Rotate90FlipNone | RotateNoneFlipX = Rotate90FlipX, and 2 gives RotateNoneFlipX
            // alone.
            if (orientation == 2 || orientation == 4 || orientation == 5 || orientation == 7)
            {
                result |= RotateFlipType.RotateNoneFlipX;
            }

            return result;
        }
    }
}
