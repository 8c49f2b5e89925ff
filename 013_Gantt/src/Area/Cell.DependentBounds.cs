/*
 * Base class for every header cell. A cell keeps its owning TimeScaleArea and gets its Bounds from
 * a Dependent built over the subclass's calcBounds. Paint draws Text with line-limit wrapping.
 */
namespace Gantt.Area
{
    using System;
    using System.Drawing;
    using Dependency;

    abstract class Cell
    {
        protected readonly TimeScaleArea mOwner;
        protected readonly Dependent<Rectangle> mDependent;

        public Cell(TimeScaleArea owner)
        {
            mOwner = owner;
            mDependent = new Dependent<Rectangle>(() => calcBounds(), null);
        }

        public Rectangle Bounds { get { return mDependent.Value; } }

        public abstract String Text { get; }
        public virtual void Paint(Graphics g, Font font, Rectangle rcGridCell)
        {
            var r = rcGridCell;
            // Shrinking by one pixel keeps the text off the right and bottom grid lines, which
            // drawCell draws on the rectangle's last pixel column and row.
            r.Width--;
            r.Height--;
            using (StringFormat fmt = new StringFormat(StringFormatFlags.LineLimit))
                g.DrawString(Text, font, Brushes.Black, r, fmt);
        }

        protected abstract Rectangle calcBounds();
    }
}
