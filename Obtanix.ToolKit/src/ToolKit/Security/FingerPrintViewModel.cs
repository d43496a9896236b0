/*
 * Wraps one key fingerprint for a verification dialog and exposes its trust and caching flags for
 * binding. The message and help text are copied once at construction. CanTrust and CanCache read
 * and write the wrapped fingerprint directly, so the fingerprint itself carries the user's choice
 * after the dialog closes. Clearing trust also clears caching, and Reject clears both flags.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Obtanix.DataAccess.Security;
using Obtanix.ToolKit.Interfaces;

namespace Obtanix.ToolKit.Security
{
    public class FingerPrintViewModel : INotifyPropertyChanged, IDialogHelpProvider
    {
        #region Member

        private readonly Obtanix.DataAccess.Security.FingerPrint _fingerPrint;

        #endregion Member

        #region Controller

        public FingerPrintViewModel(Obtanix.DataAccess.Security.FingerPrint fingerPrint)
        {
            _fingerPrint = fingerPrint;
            // These are getter-only properties, so later changes to the fingerprint's text are not
            // seen here.
            Message = _fingerPrint.Message;
            HelpMessage = _fingerPrint.HelpMessage;
            HelpTitle = "Key fingerprint verification";
        }

        #endregion Controller

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Implementation of INotifyPropertyChanged

        #region Properties

        public Obtanix.DataAccess.Security.FingerPrint FingerPrint
        {
            get { return _fingerPrint; }
        }

        public string Message { get; }

        public string HelpMessage { get; }

        public string HelpTitle { get; }

        public bool CanTrust
        {
            get { return _fingerPrint.CanTrust; }
            set
            {
                _fingerPrint.CanTrust = value;
                if (!value)
                {
                    // Caching cannot stay on without trust. Assigning through the property raises
                    // CanCache's change event before CanTrust's.
                    CanCache = false;
                }
                NotifyPropertyChanged("CanTrust");
            }
        }

        public bool CanCache
        {
            get { return _fingerPrint.CanCache; }
            set
            {
                _fingerPrint.CanCache = value;
                NotifyPropertyChanged("CanCache");
            }
        }

        public bool CanAccept()
        {
            return CanTrust;
        }

        #endregion Properties

        #region Methode

        /// <summary>
        /// Accept changes nothing, because the flags already hold what the user set through
        /// CanTrust and CanCache.
        /// </summary>
        public bool Accept()
        {
            return true;
        }

        public bool Reject()
        {
            // These lines write to the fingerprint directly, so no PropertyChanged event is raised
            // for either flag.
            _fingerPrint.CanCache = false;
            _fingerPrint.CanTrust = false;
            return true;
        }

        #endregion Methode

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
