namespace ModelStudio.Graphics3D
{
    /// <summary>
    /// Descriptio of cylinder
    /// </summary>
    public class CSCylinder
    {
        public CSCylinder()
        {
            // Direction defaults to the z axis while Origin keeps its default value, and a zero
            // radius and height describe an empty cylinder until set.
            Direction = CSVectorD3.AxisZ;
			Radius = 0;
			Height = 0;
        }

        /// <summary>
        /// Gets or sets the origin.
        /// </summary>
        /// <value>Origin</value>
        public CSVectorD3   Origin { get; set; }

        /// <summary>
        /// Gets or sets the direction.
        /// </summary>
        /// <value>Direction</value>
        public CSVectorD3   Direction { get; set; }

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        /// <value>Radius</value>
        public double   Radius { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>Height</value>
        public double   Height { get; set; }
    }
}
