/*
 * A LocalizedString whose default text comes from a function descriptor's confirmation message and
 * which keeps that descriptor to supply its Name. Get reuses an existing instance while its
 * descriptor is equal, which keeps any localization index already assigned, and otherwise builds a
 * fresh one.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Localize
{
    [Serializable]
    [TypeConverter(typeof(LocalizedFunctionConfirmationMessageConverter))]
    [JsonObject(MemberSerialization.OptIn)]
    public class LocalizedFunctionConfirmationMessage : LocalizedString
    {
        [JsonProperty(PropertyName = "Descriptor")]
        private readonly FunctionDescriptor _descriptor;

        [JsonConstructor]
        public LocalizedFunctionConfirmationMessage()
        {
        }

        /// <summary>
        /// Chains to the one-argument base constructor, so the localization index starts null.
        /// </summary>
        public LocalizedFunctionConfirmationMessage(FunctionDescriptor functionDescriptor)
            : base(functionDescriptor.ConfirmationMessage)
        {
            _descriptor = functionDescriptor;
        }

        /// <summary>
        /// Rebuilds from the stored descriptor, so the copy drops the source's localization index
        /// and rereads the descriptor's confirmation message.
        /// </summary>
        public LocalizedFunctionConfirmationMessage(LocalizedFunctionConfirmationMessage confirmationMessage)
          : this(confirmationMessage._descriptor)
        {
        }

        /// <summary>
        /// Keeps the source's default text and descriptor but sets the given localization index.
        /// </summary>
        public LocalizedFunctionConfirmationMessage(LocalizedFunctionConfirmationMessage confirmationMessage, string localizationIndex)
           : base(confirmationMessage.DefaultText, localizationIndex)
        {
            _descriptor = confirmationMessage._descriptor;
        }

        public static LocalizedFunctionConfirmationMessage Get(LocalizedFunctionConfirmationMessage existing, FunctionDescriptor functionDescriptor)
        {
            return existing == null ? new LocalizedFunctionConfirmationMessage(functionDescriptor) : existing.GetLocalized(functionDescriptor);
        }

        private LocalizedFunctionConfirmationMessage GetLocalized(FunctionDescriptor functionDescriptor)
        {
            return _descriptor.Equals(functionDescriptor) ? this : new LocalizedFunctionConfirmationMessage(functionDescriptor);
        }

        [Browsable(false)]
        public ParameterName Name
        {
            // Reads through to the stored descriptor on each call.
            get { return _descriptor.Name; }
        }
    }
}
