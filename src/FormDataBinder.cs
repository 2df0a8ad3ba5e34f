/*
 * Copies values from an entity into ASP.NET form controls. BuildBindingMappings pairs each
 * DataProperty-marked property with the control whose ID is the property name plus a suffix. It
 * also pairs it with that control's value property, found through ControlValuePropertyAttribute
 * and cached per control type. OnBindData then walks the mappings: it raises DataItemBinding,
 * optionally formats the value, converts it to the control property's type and sets it, raising
 * DataItemBound after each set. Properties without a matching control or value property are
 * skipped silently.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using Branebex.Common.Utility;

namespace Branebex.Common
{
    public class FormDataBinder
    {
        /// <summary>
        /// Per control type, the property named by its ControlValuePropertyAttribute, or null when
        /// the type has none; null entries are cached too.
        /// </summary>
        private static ConcurrentDictionary<Type, PropertyInfo> controlValueProperties = new ConcurrentDictionary<Type, PropertyInfo>();

        public event EventHandler<DataBindingEventArgs> DataItemBinding;

        public event EventHandler<DataBindingEventArgs> DataItemBound;

        /// <summary>
        /// The ID is the property name followed by the suffix, so property Title with suffix "_2"
        /// looks for control Title_2. ToArray runs the lookups once, so callers can reuse the
        /// result.
        /// </summary>
        public static IEnumerable<BindingMapping> BuildBindingMappings(Type entityType, Control container,
                                                                       string suffix = "")
        {
            Guard.ArgumentNotNullOrEmpty(entityType, "entityType");
            Guard.ArgumentNotNullOrEmpty(container, "container");

            suffix = suffix ?? string.Empty;
            return DataPropertyAttribute.GetDataProperties(entityType)
                .Select(property => new
                {
                    property,
                    control = container.FindControl(string.Format("{1}{0}", suffix, property.Name))
                }).Select(a => new
                {
                    a.property,
                    a.control,
                    controlValueProperty = GetControlValueProperty(a.control)
                }).Where(a => a.control != null && a.controlValueProperty != null)
                .Select(a => new BindingMapping(a.control, a.controlValueProperty, a.property))
                .ToArray();
        }

        public void BindData(object entity, Control container, string suffix = "")
        {
            Guard.ArgumentNotNullOrEmpty(entity, "entity");
            Guard.ArgumentNotNullOrEmpty(container, "container");

            var bindingMappings = BuildBindingMappings(entity.GetType(), container, suffix);
            this.BindData(entity, bindingMappings);
        }

        public void BindData(object entity, IEnumerable<BindingMapping> bindingMappings)
        {
            Guard.ArgumentNotNullOrEmpty(bindingMappings, "bindingMappings");
            Guard.ArgumentNotNullOrEmpty(entity, "entity");

            OnBindData(bindingMappings, entity);
        }

        /// <summary>
        /// A DataItemBinding handler can set the mapping's AutomaticBind to false to skip it, since
        /// the flag is read after the event. The value set is the one read from the property, not
        /// the event's DataValue. DataItemBound fires only when a non-null converted value was set.
        /// </summary>
        protected virtual void OnBindData(IEnumerable<BindingMapping> bindingMappings, object entity)
        {
            foreach (var bindingMapping in bindingMappings)
            {
                object value = bindingMapping.DataSourceProperty.GetValue(entity, null);
                if (DataItemBinding != null)
                {
                    DataItemBinding(this, new DataBindingEventArgs(bindingMapping, value));
                }

                if (!bindingMapping.AutomaticBind)
                    continue;

                if (!string.IsNullOrEmpty(bindingMapping.FormatString))
                {
                    value = Format(value, bindingMapping.FormatString);
                }

                value = ChangeType(value, bindingMapping.ControlValueProperty.PropertyType);
                // A null result leaves the control's current value untouched; only string and bool
                // targets get a default for null data.
                if (value != null)
                {
                    bindingMapping.ControlValueProperty.SetValue(bindingMapping.Control, value, null);

                    if (DataItemBound != null)
                    {
                        DataItemBound(this, new DataBindingEventArgs(bindingMapping, value));
                    }
                }
            }
        }

        /// <summary>
        /// Null becomes an empty string. IFormattable values use the format with the current
        /// culture, so a decimal 3.5 with "0.00" gives "3.50". Other values pass through unchanged.
        /// </summary>
        private static object Format(object value, string formatString)
        {
            if (value == null)
                return string.Empty;

            var formatter = value as IFormattable;
            if (formatter != null)
            {
                return formatter.ToString(formatString, null);
            }
            else if (value.GetType().IsGenericType
                     && value.GetType().GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                var underlyingValue = Convert.ChangeType(value, Nullable.GetUnderlyingType(value.GetType()));
                return Format(underlyingValue, formatString);
            }

            return value;
        }

       
        /// <summary>
        /// Double-checked lookup: the lock guards only the first discovery for a type. For example,
        /// TextBox declares Text as its value property, while a control type without the attribute
        /// yields null and is left out of the mappings.
        /// </summary>
        private static PropertyInfo GetControlValueProperty(Control control)
        {
            if (control == null)
                return null;

            Type controlType = control.GetType();
            if (controlValueProperties.ContainsKey(controlType))
                return controlValueProperties[controlType];

            lock (typeof(FormDataBinder))
            {
                if (controlValueProperties.ContainsKey(controlType))
                    return controlValueProperties[controlType];

                var attributes = controlType.GetCustomAttributes(typeof(ControlValuePropertyAttribute), true);
                var valueProperty = attributes.Length == 0 ? null : controlType.GetProperty(((ControlValuePropertyAttribute)attributes[0]).Name);
                controlValueProperties[controlType] = valueProperty;
                return valueProperty;
            }
        }

        /// <summary>
        /// Null maps to an empty string or false for those target types and to null otherwise. A
        /// Nullable&lt;T&gt; target converts to T, and any other generic target throws
        /// InvalidCastException. The rest go through Convert.ChangeType, which throws for values it
        /// cannot convert.
        /// </summary>
        private static object ChangeType(object value, Type type)
        {
            if (value == null)
            {
                if (type == typeof(string))
                    return string.Empty;
                else if (type == typeof(bool))
                    return false;
                else
                    return null;
            }

            if (type.IsGenericType)
            {
                if (type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    var nullableConverter = new System.ComponentModel.NullableConverter(type);
                    return Convert.ChangeType(value, nullableConverter.UnderlyingType);
                }
                throw new InvalidCastException(string.Format("Invalid cast from \"{0}\" to \"{1}\".",
                                                             value.GetType().FullName, type.FullName));
            }
            return Convert.ChangeType(value, type);
        }
    }
}
