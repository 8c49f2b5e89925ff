/*
 * Declares a ViewModel variant that exposes its configurator as a specific type, and two small
 * data holders whose ToString output is meant for display.
 */
using System.Diagnostics.CodeAnalysis;
using FLib;
using DependencyCollections;

namespace CymeVia
{
    public class ViewModel<TControlConfigurator> : ViewModel
        where TControlConfigurator:ControlConfigurator
    {
        /// <summary>
        /// The cast throws InvalidCastException if base.conf holds a different configurator type.
        /// </summary>
        protected new TControlConfigurator conf => (TControlConfigurator)base.conf;
    }

    public class DesignTimeItem
    {
        public string Name;
        public string Text;
        public bool ReadOnly;

        public override string ToString()
        {
            return string.Format("{0} ({1})", Name, Text);
        }
    }

    public class MenuItemInfo
    {
        public object Param;
        public override string ToString()
        {
            // Falls back to the type name when Param is null.
            return Param?.ToString() ?? base.ToString();
        }
    }
}
