/*
 * Presents one help descriptor to a view: help text comes from a supplied delegate, and the link
 * comes from the descriptor, checked against the help file format reported by an optional help
 * provider. Change notices from the descriptor and from the provider both go through one handler,
 * which maps each source property name onto the view model properties that depend on it. Help text
 * can also change without any notice from the descriptor, so its owner calls HelpTextChanged for
 * that. Dispose detaches every handler that the constructor attached.
 */
using System;
using System.ComponentModel;
using Obtanix.Localize;
using Obtanix.ToolKit.Interfaces;

namespace Obtanix.ToolKit.Tool
{
    public class HelpInformationDescriptorViewModel : IDisposable, INotifyPropertyChanged
    {
        private readonly HelpInformationDescriptor _descriptor;
        private readonly Func<LocalizedString> _getHelpText;
        private readonly IToolHelpProvider _toolHelpProvider;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The service provider may be null, or may not supply an IToolHelpProvider; with no
        /// provider, HasLink and CanExecuteLink are always false and ExecuteLink does nothing.
        /// </summary>
        public HelpInformationDescriptorViewModel(HelpInformationDescriptor descriptor, IServiceProvider serviceProvider, Func<LocalizedString> getHelpText)
        {
            _descriptor = descriptor;
            _descriptor.PropertyChanged += DescriptorPropertyChanged;
            _getHelpText = getHelpText;
            if (null != serviceProvider)
            {
                _toolHelpProvider = (IToolHelpProvider)serviceProvider.GetService(typeof(IToolHelpProvider));
                if (null != _toolHelpProvider)
                {
                    // The provider's notices share the descriptor handler, which is how a provider
                    // "IsToolHelpAvailable" notice reaches the branch that raises HasLink.
                    _toolHelpProvider.PropertyChanged += DescriptorPropertyChanged;
                    _toolHelpProvider.ToolHelpFileChanged += OnToolHelpFileChangedOutsideToolKit;
                }
            }
        }


        public void Dispose()
        {
            _descriptor.PropertyChanged -= DescriptorPropertyChanged;
            if (null != _toolHelpProvider)
            {
                _toolHelpProvider.PropertyChanged -= DescriptorPropertyChanged;
                _toolHelpProvider.ToolHelpFileChanged -= OnToolHelpFileChangedOutsideToolKit;
            }
        }

        public bool IsHelpAvailable
        {
            get
            {
                // Example: empty help text with an HtmlHelpTopic link while the help file is
                // compiled HTML gives true here and also true for UsesOnlyHelpLink.
                return !string.IsNullOrEmpty(HelpText?.ToString()) || HasLink;
            }
        }

        public bool UsesOnlyHelpLink
        {
            get
            {
                return string.IsNullOrEmpty(HelpText?.ToString()) && HasLink;
            }
        }

        public LocalizedString HelpText
        {
            get
            {
                // The delegate runs on every read and nothing is cached, so a view only sees new
                // text after a HelpText notice.
                return _getHelpText();
            }
        }

        public bool HasLink
        {
            get
            {
                // A link counts only if its type matches the help file format: a PdfPage link
                // while the help file is compiled HTML gives false, as does any link when the file
                // is neither format.
                if (!string.IsNullOrEmpty(_descriptor.HelpLink))
                {
                    if (null != _toolHelpProvider)
                    {
                        if (_toolHelpProvider.IsToolHelpCompiledHtml)
                        {
                            return (HelpLinkType.HtmlHelpTopic == _descriptor.LinkType || HelpLinkType.HtmlHelpTopicId == _descriptor.LinkType);
                        }
                        if (_toolHelpProvider.IsToolHelpPdf)
                        {
                            return (HelpLinkType.PdfPage == _descriptor.LinkType || HelpLinkType.PdfDestination == _descriptor.LinkType);
                        }
                    }
                }
                return false;
            }
        }

        public bool CanExecuteLink()
        {
            return null != _toolHelpProvider && _toolHelpProvider.IsToolHelpAvailable;
        }

        public void ExecuteLink()
        {
            _toolHelpProvider?.ShowHelpTopic(_descriptor);
        }

        public void HelpTextChanged()
        {
            SignalPropertyChanged("IsHelpAvailable");
            SignalPropertyChanged("HelpText");
        }

        void DescriptorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Description") || e.PropertyName.Equals("UseSidDescription"))
            {
                SignalPropertyChanged("IsHelpAvailable");
                SignalPropertyChanged("HelpText");
            }
            else if (e.PropertyName.Equals("HelpLink") || e.PropertyName.Equals("LinkType"))
            {
                SignalPropertyChanged("HasLink");
                SignalPropertyChanged("IsHelpAvailable");
            }
            else if (e.PropertyName.Equals("IsToolHelpAvailable"))
            {
                SignalPropertyChanged("HasLink");
            }
        }

        /// <summary>
        /// A new help file may have a different format, so HasLink is raised again.
        /// </summary>
        void OnToolHelpFileChangedOutsideToolKit()
        {
            SignalPropertyChanged("HasLink");
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
