namespace CymeVia
{
    /// <summary>
    /// Represents the minimal characteristics for controls that can be modeled by a view model.
    /// </summary>
    public interface IControl
    {
        /// <summary>
        /// Name of the control as set by Main.ConfigureControl.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// An object set by the modeled control to use to identify the control to its view model.
        /// </summary>
        object ControlModelingParam { get; set; }
        /// <summary>
        /// Gets the ControlConfigurator object associated with the Control.
        /// </summary>
        ControlConfigurator GetConfigurator();
        /// <summary>
        /// Gets or sets whether the item is enabled and can respond to user gestures.
        /// </summary>
        bool Enabled { get; set; }
        /// <summary>
        /// Gets or sets whether the item is hidden.
        /// </summary>
        bool Hidden { get; set; }
        /// <summary>
        /// The main text shown by the control.
        /// </summary>
        string PrimaryText { get; set; }
        /// <summary>
        /// Whether the control is currently visible; the delegate form of Enabled skips updating
        /// enabled state while this is false.
        /// </summary>
        bool GetVisible();
    }
}
