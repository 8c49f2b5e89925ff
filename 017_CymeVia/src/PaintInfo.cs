using System.Drawing;

namespace CymeVia
{
    /// <summary>
    /// Details concerning a control being painted and the painting graphics surface of the control.
    /// </summary>
    public struct PaintInfo
    {
        /// <summary>
        /// The graphics object used to paint the Control.
        /// </summary>
        public Graphics Graphics;
        /// <summary>
        /// The bounding rectangle to paint.
        /// </summary>
        public Rectangle ControlBounds;
        /// <summary>
        /// The region that actually needs repainting, which may be smaller than ControlBounds.
        /// </summary>
        public Rectangle ClipBounds;
    }
}
