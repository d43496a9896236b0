/*
 * Describes a set of settings that exists apart from a live device, and how settings are added to,
 * removed from and looked up in it by ParameterName. It also covers linking the set to a SID
 * document and saving it. Besides the parameter document members it inherits, it exposes the
 * specification and application it was made for and whether it is partial.
 */
using System;
using System.Collections.Generic;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// A set of settings kept apart from any device: a settings file, or the value store that
    /// device settings are read into.
    /// </summary>
    public partial interface ISettingsFile : IParameterDocument, ISearchableParameterDocument
    {
        string SidSpecification { get; }

        ApplicationIdentifier SidIdentifier { get; }

        string ApplicationDescription { get; }

        bool StrictSpecificationCompatibility { get; }

        PartialSettingsAllowed PartialSettingsCreationAllowed { get; }

        bool IsPartial { get; }

        string Notes { get; set; }

        /// <summary>
        /// The AddSetting overloads differ by the kind of descriptor and by whether a starting
        /// value is passed. Some also take the SID document that the descriptor comes from.
        /// </summary>
        IParameter AddSetting(ParameterDescriptor descriptor, ISidDocument sidDocument);

        IParameter AddSetting(ParameterDescriptor descriptor, TextValue value, ISidDocument sidDocument);

        IParameter AddDerivedSettingWithExistingBaseParameter(ParameterDescriptor derivedDescriptor);

        IParameter AddSetting(LookupTableDescriptor descriptor);

        IParameter AddSetting(LookupTableDescriptor descriptor, TextValue outputValue, IList<TextValue> indexValues);

        /// <summary>
        /// Logic manager settings come back as ILogicManagerParameter, so callers can read and
        /// write a LogicManagerValue without a cast.
        /// </summary>
        ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor);

        ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor, LogicManagerValue value);

        IParameter AddSetting(StructureParameterDescriptor descriptor, ISidDocument sidDocument);

        IParameter AddSetting(StructureParameterDescriptor descriptor, ISidDocument sidDocument, TextValue value);

        IParameter AddSetting(StructureParameterDescriptor descriptor, TextValue value);

        void RemoveSetting(ParameterName name);

        IParameter GetIParameter(ParameterName paramName);

        void AssociateWith(ISidDocument sidDocument);

        /// <summary>
        /// The save ends through one of two callbacks: saveFinished on success, or saveFailed with
        /// a message. CancelSave is its counterpart for a save still under way.
        /// </summary>
        void Save(Action saveFinished, Action<string> saveFailed);

        void CancelSave();
    }
}
