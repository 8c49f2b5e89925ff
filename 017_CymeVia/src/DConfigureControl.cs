namespace CymeVia
{
    /// <summary>
    /// Multicast delegate to sequentially delegate execution to each of the added configuration services.
    /// A configuration service is a piece of code that uses this library to describe for a specific type of
    /// application the configuration characteristics of a control, or form within an application, or a view
    /// model broadly.
    /// </summary>
    /// <param name="ctl">The IControl to configure.</param>
    /// <returns>True if the specified control was configured.</returns>
    public delegate bool DConfigureControl(IControl ctl);
}
