/*
 * Exposes one element of an array parameter as a basic setting. Reads take the element's stored
 * text and turn it into a primitive through the array's element data type descriptor. The target
 * variant can also write that single element back. The source variant is read-only and throws on
 * any assignment.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.SettingsConversion;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

/// <summary>
/// Wraps one fixed position of an array parameter; the index is not checked against the array
/// length here, so an out-of-range index only shows up when Value is read or written.
/// </summary>
public class TargetArrayElementSetting1 : IBasicSetting1
{
    private readonly IArrayParameter _setting;
    private readonly uint _index;
    
    public TargetArrayElementSetting1(IArrayParameter setting, uint index)
    {
        _setting = setting;
        _index = index;
    }

    public IConvertible Value
    {
        get
        {
            // The element descriptor decides the primitive type returned, so the result follows
            // the array's element type rather than the raw text.
            return DataTypeDescriptor.ConvertToPrimitive(_setting.TextValue[(int)_index]);
        }
        set
        {
            // Writes only the element at _index, built from the value's invariant string form by the
            // element's data type descriptor.
            _setting.WriteValues(_index, new [] { DataTypeDescriptor.CreateValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)) }, null, null);
        }
    }

    /// <summary>
    /// The parameter's descriptor describes the whole array; its own DataTypeDescriptor describes a
    /// single element, and both Value accessors convert through that element descriptor.
    /// </summary>
    private IBasicDataTypeDescriptor DataTypeDescriptor
    {
        get { return (_setting.Descriptor.DataTypeDescriptor as IArrayDescriptor).DataTypeDescriptor as IBasicDataTypeDescriptor; }
    }
}

/// <summary>
/// Read-only counterpart of TargetArrayElementSetting1, using the same element lookup and
/// conversion.
/// </summary>
public class SourceArrayElementSetting1 : IBasicSetting1
{
    private readonly IArrayParameter _setting;
    private readonly uint _index;

    public SourceArrayElementSetting1(IArrayParameter setting, uint index)
    {
        _setting = setting;
        _index = index;
    }

    public IConvertible Value
    {
        get
        {
            return DataTypeDescriptor.ConvertToPrimitive(_setting.TextValue[(int)_index]);
        }
        set
        {
            // Any assignment is rejected, so callers may only read from this setting.
            throw new InvalidOperationException("Cannot set source setting value!!!");
        }
    }

    private IBasicDataTypeDescriptor DataTypeDescriptor
    {
        get { return ((IArrayDescriptor)_setting.Descriptor.DataTypeDescriptor).DataTypeDescriptor as IBasicDataTypeDescriptor; }
    }
}
