// Replacement of the maker's query helpers (McGladrey.Library.IQA) over the host stand-in's query
// documents (Asi.Business.Common.DocumentController).
using System;
using System.Collections.Generic;
using System.Linq;
using Asi.Business;
using Asi.Business.Common;
using Asi.Security;

namespace McGladrey.Library
{
    public static partial class IQA
    {
        /// <summary>The published queries of a folder: key to name, by name.</summary>
        public static Dictionary<Guid, string> QueriesInFolder(string folderPath)
        {
            var filters = new[]
            {
                new BusinessFilter("DocumentTypeCode", ComparisonType.Equal, "IQD"),
                new BusinessFilter("DocumentStatusCode", ComparisonType.Equal, DocumentStatus.Active)
            };
            return DocumentController.DocumentsInFolder(folderPath, AppPrincipal.CurrentPrincipal.AppIdentity.OrganizationKey,
                    false, "Name", new BusinessContainer(), filters)
                .ToDictionary(d => d.DocumentKey, d => d.Name);
        }
    }
}
