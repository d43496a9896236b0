using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.SidSelection
{
    /// <summary>
    /// A tool read from its file knows the SID specifications of its devices, not their SID
    /// documents. Before the tool is designed, each specification without a document gets the
    /// first SID file of it among the application's SID files (ISidDocumentProvider).
    /// </summary>
    public class SidDocumentAssigner
    {
        private readonly IServiceProvider _serviceProvider;

        public SidDocumentAssigner(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Assigns the SID documents found to the devices of every view of the tool (the offline
        /// editor buttons' views included) and tells the user which specifications have no SID
        /// file.
        /// </summary>
        public void AssignSidDocuments(IUserInteraction userInteraction, ToolDocument toolDocument)
        {
            var unassigned = new List<SidDescriptionToSidDocumentMap>();
            foreach (var view in toolDocument.AllViews)
            {
                view.ForEachNodeInGraph<BaseView>(nestedView =>
                {
                    unassigned.AddRange(nestedView.ToolDeviceToSidSpecificationsMaps
                        .SelectMany(map => map.SidDescriptionToSidDocumentMaps)
                        .Where(map => map.SidDocument == null && !string.IsNullOrEmpty(map.Specification)));
                    return true;
                });
            }
            var specifications = unassigned.Select(map => map.Specification).Distinct().ToArray();
            var sidDocumentProvider = (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider));
            if (specifications.Length == 0 || sidDocumentProvider == null)
            {
                return;
            }

            List<ISidDocument> sidDocuments = sidDocumentProvider.GetFirstCompatibleSidDocuments(specifications);
            foreach (var map in unassigned)
            {
                var sidDocument = sidDocuments.FirstOrDefault(document => document.Specification == map.Specification);
                if (sidDocument != null)
                {
                    map.SidDocument = sidDocument;
                }
            }

            var missing = specifications.Where(specification => sidDocuments.All(document => document.Specification != specification)).ToArray();
            if (missing.Length > 0)
            {
                userInteraction.WarnUser(ToolKitApplication.ProductName, "No SID file was found for " + string.Join(", ", missing)
                    + ". The parameters of these devices are not offered until their SID files are in the SID file folders.");
            }
        }
    }
}
