using System;

using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Provides an interface to any page view.
    /// </summary>
    /// <remarks>
    /// Enables some decoupling for the ContainerTool.
    /// </remarks>
    internal interface IPageView : IDisposable
    {
        #region Properties
        /// <summary>
        /// Page the view is currently showing. Implementations are IDisposable, so whoever creates
        /// a page view must dispose it.
        /// </summary>
        Page CurrentPage { get; }
        #endregion

        #region Methods
        void ReloadPage();
        void Save();
        /// <summary>
        /// Navigates to the specified page.
        /// </summary>
        /// <param name="page">
        /// The <see cref="Page"/> to navigate to.
        /// </param>
        void GoToPage(Page page);

        /// <summary>
        /// Clears existing page from the view
        /// </summary>
        void Clear();
        #endregion
    }
}
