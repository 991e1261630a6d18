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


            int val = BitConverter.ToUInt16(img.GetPropertyItem(ExifOrientationId)!.Value, 0);

            ExifRotate(img, val);
        }

        private static void ExifRotate(Image img, int val)
        {
            RotateFlipType rotateFlipType = GetRotateFlipType(val);

            if (rotateFlipType != RotateFlipType.RotateNoneFlipNone)
            {
                img.RotateFlip(rotateFlipType);
                img.RemovePropertyItem(ExifOrientationId);
            } 
        }

        private static RotateFlipType GetRotateFlipType(int val)
        {
            RotateFlipType result = RotateFlipType.RotateNoneFlipNone;

            if (val == 3 || val == 4)
            {
                result = RotateFlipType.Rotate180FlipNone;
            }
            else if (val == 5 || val == 6)
            {
                result = RotateFlipType.Rotate90FlipNone;
            }
            else if (val == 7 || val == 8)
            {
                result = RotateFlipType.Rotate270FlipNone;
            }

            if (val == 2 || val == 4 || val == 5 || val == 7)
            {
                result |= RotateFlipType.RotateNoneFlipX;
            }

            return result;
        }
    }
}
