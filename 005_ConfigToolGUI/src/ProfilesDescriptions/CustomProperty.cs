/*
 * Exposes device configuration commands to a property grid as plain string rows. FromDescriptions
 * wraps each CommandDescription in a CustomProperty and adds it to a singleCIDDescription. Through
 * ICustomTypeDescriptor, GetProperties gives the grid one CustomPropertyDescriptor per stored
 * property, named after the command. The descriptor reads and writes the CustomProperty's Value
 * directly and never uses the component argument, so the row values live in the CustomProperty
 * objects themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace ConfigToolGUI
{
    /// <summary>
    /// One Xpert or RS232 command as described in XConfigDescription.xml or
    /// RS232CommandDescription.xml: its configuration ID, name, category, help text, the pattern
    /// a value must fit and the value it starts with.
    /// </summary>
    public class CommandDescription
    {
        public int Cid { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string RegExpValidator { get; set; }
        public string DefaultValue { get; set; }
    }

    /// <summary>
    /// One configuration value shown in a property grid.
    /// </summary>
    public class CustomProperty
    {
        public CustomProperty(CommandDescription description)
        {
            Cid = description.Cid;
            Name = description.Name;
            Category = description.Category;
            Description = description.Description;
            // A missing pattern becomes ".*", which matches any text, so later code always has a
            // pattern to use.
            RegExpValidator = description.RegExpValidator ?? ".*";
            // A missing default becomes the empty string, so Value starts non-null after
            // construction.
            Value = description.DefaultValue ?? string.Empty;
        }

        public int Cid { get; private set; }
        public string Name { get; private set; }
        public string Category { get; private set; }
        public string Description { get; private set; }
        public string RegExpValidator { get; private set; }
        /// <summary>
        /// This is typed as object because SetValue stores whatever the grid passes.
        /// RegExpValidator is only exposed through GetRegExpValidator and is not checked when a
        /// value is set.
        /// </summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// Lets the property grid read and write a CustomProperty as if it were a string property.
    /// </summary>
    public class CustomPropertyDescriptor : PropertyDescriptor
    {
        private readonly CustomProperty _property;

        /// <summary>
        /// The base name is the command's Name, so it becomes the grid row's label. The attributes
        /// are those passed to GetProperties, unchanged.
        /// </summary>
        public CustomPropertyDescriptor(CustomProperty property, Attribute[] attributes)
            : base(property.Name, attributes)
        {
            _property = property;
        }

        public int GetCID
        {
            get { return _property.Cid; }
        }

        public string GetRegExpValidator
        {
            get { return _property.RegExpValidator; }
        }

        public override string Category
        {
            get { return _property.Category; }
        }

        public override string Description
        {
            get { return _property.Description; }
        }

        public override Type ComponentType
        {
            // This matches the owner that singleCIDDescription.GetPropertyOwner returns for every
            // descriptor.
            get { return typeof(singleCIDDescription); }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override Type PropertyType
        {
            get { return typeof(string); }
        }

        public override bool CanResetValue(object component)
        {
            // Values cannot be reset, so ResetValue below is left empty.
            return false;
        }

        public override object GetValue(object component)
        {
            return _property.Value;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
            _property.Value = value;
        }

        public override bool ShouldSerializeValue(object component)
        {
            // Reports every value as not needing to be persisted.
            return false;
        }
    }

    /// <summary>
    /// The configuration values one property grid shows; each CustomProperty becomes a grid row.
    /// Copies share the CustomProperty objects.
    /// </summary>
    public class singleCIDDescription : CollectionBase, ICustomTypeDescriptor
    {
        public static singleCIDDescription FromDescriptions(IEnumerable<CommandDescription> descriptions)
        {
            var result = new singleCIDDescription();
            // A null sequence yields an empty collection instead of throwing.
            foreach (var description in descriptions ?? new List<CommandDescription>())
            {
                result.Add(new CustomProperty(description));
            }
            return result;
        }

        public void Add(CustomProperty property)
        {
            List.Add(property);
        }

        public void Remove(CustomProperty property)
        {
            List.Remove(property);
        }

        public singleCIDDescription getCopy()
        {
            // The list is new but its items are the same CustomProperty objects. Removing a row
            // from the copy leaves the original alone, but setting a value through either grid
            // changes both.
            var copy = new singleCIDDescription();
            foreach (CustomProperty property in List)
            {
                copy.Add(property);
            }
            return copy;
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // A fresh descriptor is built on each call, in list order, so adding or removing a
            // property shows after the grid asks again.
            var descriptors = new List<PropertyDescriptor>();
            foreach (CustomProperty property in List)
            {
                descriptors.Add(new CustomPropertyDescriptor(property, attributes));
            }
            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(new Attribute[0]);
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Each descriptor is owned by the collection, not by an item.
            return this;
        }

        /// <summary>
        /// Passing true makes TypeDescriptor read this class's own metadata and skip this
        /// interface, which avoids calling back into these methods.
        /// </summary>
        public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
        public string GetClassName() { return TypeDescriptor.GetClassName(this, true); }
        public string GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
        public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        public EventDescriptor GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
        /// <summary>
        /// No row is marked as the default property.
        /// </summary>
        public PropertyDescriptor GetDefaultProperty() { return null; }
        public object GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
        public EventDescriptorCollection GetEvents() { return TypeDescriptor.GetEvents(this, true); }
    }
}
