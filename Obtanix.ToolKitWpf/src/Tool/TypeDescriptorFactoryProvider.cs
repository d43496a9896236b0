/*
 * Keeps one static cache of type descriptor factories, shared by all callers, so that each pages
 * view model and layout version pair, or each single view, reuses the same factory. A lookup that
 * misses creates the factory and adds it to the cache. It picks the quick-tool variant when the
 * service provider's current tool document is a quick tool. The dispose methods only remove cache
 * entries, and ClearAllFactories empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.PresentationView;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class TypeDescriptorFactoryProvider
    {
        /// <summary>
        /// Static and shared by all callers; entries stay until DisposeFactoryFor or
        /// ClearAllFactories removes them.
        /// </summary>
        private static List<TypeDescriptorFactory> Factories = new List<TypeDescriptorFactory>();

        public static TypeDescriptorFactory GetFactoryFor(PagesViewModel pagesViewModel = null, IServiceProvider serviceProvider = null, int layoutVersion = 1)
        {
            // Matches by pages view model reference and layout version. A factory built for a view
            // has no pages view model and version 1, so a call with a null pages view model and
            // version 1 can return such a factory.
            var factory = Factories.FirstOrDefault(f => f.PagesViewModel == pagesViewModel && f.LayoutVersion == layoutVersion);
            if (factory == null)
            {
                // The quick-tool test runs only when no cached entry matches, so a cached factory
                // keeps whichever kind it was created as. Without a service provider or tool
                // document, the general factory is created.
                var toolDocumentProvider = serviceProvider?.GetService(typeof(IToolDocumentProvider)) as IToolDocumentProvider;
                if (toolDocumentProvider?.ToolDocument != null && toolDocumentProvider.ToolDocument.IsQuickTool)
                {
                    factory = new QuickToolTypeDescriptorFactory(pagesViewModel, layoutVersion);
                }
                else
                {
                    factory = new TypeDescriptorFactory(pagesViewModel, layoutVersion);
                }
                Factories.Add(factory);
            }
            return factory;
        }

        /// <summary>
        /// The factory of the pages view model, got for the reason given (a page view describes
        /// its page with it).
        /// </summary>
        public static TypeDescriptorFactory GetFactoryFor(PagesViewModel pagesViewModel, IServiceProvider serviceProvider, FactoryCreationReason reason)
        {
            // Looks up or creates the factory with layout version 1.
            return GetFactoryFor(pagesViewModel, serviceProvider);
        }

        public static TypeDescriptorFactory GetFactoryForView(Obtanix.ToolKit.Tool.BaseView view)
        {
            // Matches by view reference alone. Factories made for pages view models have a null
            // View.
            var factory = Factories.FirstOrDefault(f => f.View == view);
            if (factory == null)
            {
                // View factories always use layout version 1 and the general type, never the
                // quick-tool one.
                factory = new TypeDescriptorFactory(view, 1);
                Factories.Add(factory);
            }
            return factory;
        }

        public static void DisposeFactoryFor(PagesViewModel pagesViewModel, int layoutVersion = 1)
        {
            // Removal only drops the cache entry; the factory object is not disposed here.
            var factory = Factories.FirstOrDefault(f => f.PagesViewModel == pagesViewModel && f.LayoutVersion == layoutVersion);
            if (factory != null)
            {
                Factories.Remove(factory);
            }
        }

        /// <summary>
        /// Lets the factory of the pages view model go, for the reason it was got.
        /// </summary>
        public static void DisposeFactoryFor(PagesViewModel pagesViewModel, FactoryCreationReason reason)
        {
            // Removes the entry for layout version 1.
            DisposeFactoryFor(pagesViewModel);
        }
        internal static void ClearAllFactories()
        {
            Factories.Clear();
        }
    }
}
