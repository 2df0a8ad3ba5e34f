using System;
using Branebex.Common.Utility;

namespace Branebex.Common
{
    /// <summary>
    /// Defines data binding event arguments.
    /// </summary>
    public class DataBindingEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the binding mapping.
        /// </summary>
        public BindingMapping BindingMapping { get; private set; }

        /// <summary>
        /// Gets or sets the data value binding to the control.
        /// </summary>
        public object DataValue { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataBindingEventArgs"/> type.
        /// </summary>
        /// <param name="bindingMapping">The binding mapping.</param>
        /// <param name="dataValue">The data value binding to the control.</param>
        public DataBindingEventArgs(BindingMapping bindingMapping, object dataValue)
        {
            // The mapping is required, but dataValue may be null.
            Guard.ArgumentNotNullOrEmpty(bindingMapping, "bindingMapping");

            BindingMapping = bindingMapping;
            // OnBindData does not read DataValue back after raising an event, so handler changes
            // to it do not reach the control.
            DataValue = dataValue;
        }
    }
}
