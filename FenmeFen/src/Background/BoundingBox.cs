using System.Collections.Generic;
using VideoOS.Platform.Client;

namespace FenmeFen.Background
{
    /// <summary>
    /// The outline of one object, from (_x1, _y1) to (_x2, _y2).
    /// </summary>
    public struct Box
    {
        public int _object_id;
        public double _x1;
        public double _x2;
        public double _y1;
        public double _y2;
    }

    /// <summary>
    /// The boxes of a camera's objects, kept relative to the image so that a relative mouse
    /// position can be tested against them.
    /// </summary>
    public class BoundingBox
    {
        private readonly List<Box> _boxes = new List<Box>();

        /// <summary>
        /// Takes a box in pixels of the viewer's paint area and keeps it relative to the image,
        /// replacing the box of the same object.
        /// </summary>
        public void insert(Box box, ImageViewerAddOn viewer)
        {
            box._x1 /= viewer.PaintSize.Width;
            box._x2 /= viewer.PaintSize.Width;
            box._y1 /= viewer.PaintSize.Height;
            box._y2 /= viewer.PaintSize.Height;
            lock (_boxes)
            {
                _boxes.RemoveAll(b => b._object_id == box._object_id);
                _boxes.Add(box);
            }
        }

        /// <summary>
        /// The box that holds the relative point, as BIT_Background.is_point_inside tests it, or null.
        /// </summary>
        public Box? query_with_point(double x, double y)
        {
            lock (_boxes)
            {
                foreach (Box b in _boxes)
                {
                    if (BIT_Background.is_point_inside(b, x, y))
                        return b;
                }
            }
            return null;
        }

        public void Clear()
        {
            lock (_boxes)
                _boxes.Clear();
        }
    }
}
