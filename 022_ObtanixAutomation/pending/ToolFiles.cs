// Built only while 015 (Obtanix.ToolKit) cannot open tool files: its ToolDocument.Open,
// SealedToolDocument and LegacyUIDeserializer are still being written. Network and Tasks open a
// sealed tool file (.wstool) named as the SID location through these; until 015 has them such a
// location is refused, and the tool utilities (Tasks.Tools.cs, Localization.cs) stay out of the
// build. Obtanix.Automation.csproj drops this file as soon as 015 holds ToolDocument.Open.cs and
// LegacyUIDeserializer.cs.
using System;
using System.Runtime.Serialization;
using Obtanix.Sid;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Serialization;

namespace Obtanix.ToolKit.LegacyUISerialization
{
    internal class LegacyUIDeserializer : ILegacyUIDeserializer
    {
        public SerializableBounds DeserializeWindowsBounds(SerializationInfo info, string name) => throw ToolFiles.NotYetReadable();

        public SerializableSize DeserializeWindowsSize(SerializationInfo info, string name) => throw ToolFiles.NotYetReadable();

        public SerializableColor DeserializeWindowsColor(SerializationInfo info, string name) => throw ToolFiles.NotYetReadable();

        public SerializableColor DeserializePre43ButtonColor(SerializationInfo info, string name) => throw ToolFiles.NotYetReadable();

        public SerializableColor GetDefaultButtonColor() => throw ToolFiles.NotYetReadable();

        public SerializableColor GetDefaultButtonTextColor() => throw ToolFiles.NotYetReadable();

        public ImageRepresentations.Animation DeserializeAnimatedImage(string name, SerializationInfo info, ToolKitDocumentSerializationContext context) => throw ToolFiles.NotYetReadable();
    }
}

namespace Obtanix.ToolKit.Tool
{
    internal static class SealedToolDocument
    {
        public static ISidDocumentProvider Open(string toolFileName, string toolDocumentName, ILegacyUIDeserializer legacyDeserializer, IServiceProvider serviceProvider)
        {
            throw ToolFiles.NotYetReadable();
        }
    }

    internal static class ToolFiles
    {
        public static Exception NotYetReadable()
        {
            return new NotSupportedException("Tool files (.wstool) cannot be read by this build.");
        }
    }
}
