/*
 * Typed row that builds its cells into a list through a Dependent over makeCells. A cell's index
 * is its position in that sequence, which the ordinal lookups in TimeScaleArea rely on.
 */
namespace Gantt.Area
{
    using System.Collections.Generic;
    using System.Linq;
    using FLib;
    using Dependency;
    using System.Collections;

    abstract class Row<TCell> : Row where TCell : Cell
    {
        protected readonly Dependent<IList<TCell>> mCells;
        public Row(TimeScaleArea owner) 
            : base(owner)
        {
            mCells = new Dependent<IList<TCell>>
                (() => makeCells().ToList(), null); 
        }

        /// <summary>
        /// Looks a cell up by index in the built list, so an index past the last cell throws.
        /// </summary>
        public override Cell this[int index] { get { return mCells.Value[index]; } }
        public override IEnumerable<Cell> Cells { get {  return mCells.Value; } }

        protected abstract IEnumerable<TCell> makeCells();
    }
}
