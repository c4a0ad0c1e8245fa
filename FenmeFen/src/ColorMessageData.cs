/*
 * Carries a color together with the view item instance and window identifiers.
 */
using System.Drawing;
using VideoOS.Platform;

namespace FenmeFen
{
    public class ColorMessageData
    {
        public Color Color { get; set; }
        public FQID ViewItemInstanceFQID { get; set; }
        public FQID WindowFQID { get; set; }
    }
}
