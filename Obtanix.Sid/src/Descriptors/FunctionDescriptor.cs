using System;
using System.Collections;
using System.Collections.Generic;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>A device function: a parameter written to start it.</summary>
    public interface IFunctionDescriptor
    {
        ParameterName Name { get; }

        ParameterDescriptor InvokeParameterDescriptor { get; }
    }

    /// <summary>
    /// A function started by writing <see cref="InvokeValue"/> to its invoke parameter after its
    /// parameters; the device answers with a result code that <see cref="ErrorMessages"/> explains.
    /// </summary>
    [Serializable]
    public class FunctionDescriptor : IFunctionDescriptor, IParameterDescriptor
    {
        public FunctionDescriptor(ParameterName name, ParameterDescriptor invokeParameterDescriptor, uint invokeValue,
            IList<ParameterDescriptor> parameterDescriptors, IDictionary<int, string> errorMessages, string confirmationMessage)
        {
            Name = name;
            InvokeParameterDescriptor = invokeParameterDescriptor;
            InvokeValue = invokeValue;
            ParameterDescriptors = parameterDescriptors ?? new List<ParameterDescriptor>();
            ErrorMessages = errorMessages ?? new Dictionary<int, string>();
            ConfirmationMessage = confirmationMessage;
        }

        public ParameterName Name { get; }

        public ParameterDescriptor InvokeParameterDescriptor { get; }

        public uint InvokeValue { get; }

        public IList<ParameterDescriptor> ParameterDescriptors { get; }

        public IDictionary<int, string> ErrorMessages { get; }

        public string ConfirmationMessage { get; }

        public bool RequiresConfirmation => !string.IsNullOrWhiteSpace(ConfirmationMessage);

        public bool SupportsTextSearch => false;

        public bool IsHidden => false;

        public override string ToString() => Name.DisplayName;
    }

    /// <summary>A function that holds its invoke parameter at InvokeValue for a time, then returns it to DefaultValue.</summary>
    [Serializable]
    public class MomentaryFunctionDescriptor : IFunctionDescriptor, IParameterDescriptor
    {
        public MomentaryFunctionDescriptor(ParameterName name, ParameterDescriptor invokeParameterDescriptor,
            string defaultValue, string invokeValue, double timeoutTime)
        {
            Name = name;
            InvokeParameterDescriptor = invokeParameterDescriptor;
            DefaultValue = defaultValue;
            InvokeValue = invokeValue;
            TimeoutTime = timeoutTime;
        }

        public ParameterName Name { get; }

        public ParameterDescriptor InvokeParameterDescriptor { get; }

        public string DefaultValue { get; }

        public string InvokeValue { get; }

        /// <summary>Seconds.</summary>
        public double TimeoutTime { get; }

        public bool SupportsTextSearch => false;

        public bool IsHidden => false;

        public override string ToString() => Name.DisplayName;
    }

    /// <summary>A device command invoked by writing a value to a parameter (lock I/O, save values).</summary>
    [Serializable]
    public class FunctionCommandDescriptor
    {
        public FunctionCommandDescriptor(ParameterDescriptor invokeParameterDescriptor, TextValue invokeValue)
        {
            InvokeParameterDescriptor = invokeParameterDescriptor;
            InvokeValue = invokeValue;
        }

        public ParameterDescriptor InvokeParameterDescriptor { get; }

        public TextValue InvokeValue { get; }
    }

    /// <summary>
    /// The first legacy function protocol: the invoke parameter is set to InvokeValue, the device
    /// sets the result parameter to InProgressValue, then to ReadyValue or ErrorValue.
    /// </summary>
    [Serializable]
    public class LegacyFunction1Descriptor : IFunctionDescriptor
    {
        public const int InvokeReadyValue = 0;
        public const int InvokeValue = 1;
        public const int ReadyValue = 0;
        public const int InProgressValue = 1;
        public const int ErrorValue = 2;

        public LegacyFunction1Descriptor(ParameterName name, ParameterDescriptor invokeParameterDescriptor,
            ParameterDescriptor resultParameterDescriptor, IDictionary parameterDescriptors)
        {
            Name = name;
            InvokeParameterDescriptor = invokeParameterDescriptor;
            ResultParameterDescriptor = resultParameterDescriptor;
            ParameterDescriptors = parameterDescriptors ?? new Hashtable();
        }

        public ParameterName Name { get; }

        public ParameterDescriptor InvokeParameterDescriptor { get; }

        public ParameterDescriptor ResultParameterDescriptor { get; }

        /// <summary>Parameter descriptors keyed by name.</summary>
        public IDictionary ParameterDescriptors { get; }

        public override string ToString() => Name.DisplayName;
    }

    /// <summary>
    /// The second legacy function protocol: the invoke parameter itself goes from ReadyValue to the
    /// invoke value and back to ReadyValue, or to ErrorValue on failure.
    /// </summary>
    [Serializable]
    public class LegacyFunction2Descriptor : IFunctionDescriptor
    {
        public const int ReadyValue = 0;
        public const int ErrorValue = 255;

        public LegacyFunction2Descriptor(ParameterName name, ParameterDescriptor invokeParameterDescriptor)
        {
            Name = name;
            InvokeParameterDescriptor = invokeParameterDescriptor;
        }

        public ParameterName Name { get; }

        public ParameterDescriptor InvokeParameterDescriptor { get; }

        public override string ToString() => Name.DisplayName;
    }
}
