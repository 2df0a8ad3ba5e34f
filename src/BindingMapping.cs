/*
 * Holds one link used by FormDataBinder: a form control, the property on it that shows its value,
 * and the entity property that supplies that value, plus switches for automatic binding and
 * formatting.
 */
using System.Reflection;
using System.Web.UI;
using Branebex.Common.Utility;

namespace Branebex.Common
{
    public class BindingMapping
    {
        public Control Control { get; set; }

        public PropertyInfo ControlValueProperty { get; set; }

        public PropertyInfo DataSourceProperty { get; set; }

        /// <summary>
        /// Starts true. When false, FormDataBinder still raises DataItemBinding for this mapping
        /// but does not set the control.
        /// </summary>
        public bool AutomaticBind { get; set; }

        /// <summary>
        /// When non-empty, applied to the data value before it is converted to the control
        /// property's type.
        /// </summary>
        public string FormatString { get; set; }

        public BindingMapping(Control control, PropertyInfo controlValueProperty, PropertyInfo dataSourceProperty)
        {
            Guard.ArgumentNotNullOrEmpty(control, "control");
            Guard.ArgumentNotNullOrEmpty(controlValueProperty, "controlValueProperty");
            Guard.ArgumentNotNullOrEmpty(dataSourceProperty, "dataSourceProperty");

            Control = control;
            ControlValueProperty = controlValueProperty;
            DataSourceProperty = dataSourceProperty;
            AutomaticBind = true;
        }
    }
}
