using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Obtanix.ToolKit;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary> Animations property editor view model. </summary>
    public class AnimationsPropertyEditorViewModel
    {
        private readonly AnimationRepository _animationRepository;
        private IUserInteraction _userInteraction;

        /// <summary> Initializes a new instance of the <see cref="AnimationsPropertyEditorViewModel" /> class. </summary>
        /// <param name="switchableImageDescriptor"> The switchable image descriptor. </param>
        /// <param name="animationRepository"> The animation repository. </param>
        public AnimationsPropertyEditorViewModel(SwitchableImageDescriptor switchableImageDescriptor, AnimationRepository animationRepository)
        {
            _animationRepository = animationRepository;

            // Builds one row per existing mapping, in dictionary order, and each row's change
            // command edits that row.
            ValueAnimationPairingViewModels = new ObservableCollection<ValueAnimationPairingViewModel>();
            foreach (KeyValuePair<string, Animation> mapping in switchableImageDescriptor.AnimationMappings)
            {
                ValueAnimationPairingViewModel row = null;
                row = new ValueAnimationPairingViewModel(new ValueAnimationPairing(mapping.Key, mapping.Value), () => ChangeAnimationOf(row));
                ValueAnimationPairingViewModels.Add(row);

                // Animations already used by the descriptor are added to the repository so the
                // picker dialog can list them. Null mappings are skipped.
                if (mapping.Value != null && !_animationRepository.Contains(mapping.Value))
                {
                    _animationRepository.Add(mapping.Value);
                }
            }

            ParameterName = switchableImageDescriptor.ParameterName.DisplayName;

            // The first row is preselected so ChangeAnimation has a target. With no mappings the
            // selection stays null.
            if (ValueAnimationPairingViewModels.Count > 0)
            {
                SelectedValueAnimationPairingViewModel = ValueAnimationPairingViewModels[0];
            }
        }

        /// <summary> Gets or sets the name of the parameter. </summary>
        public string ParameterName { get; private set; }
        /// <summary> Gets or sets the value animation pairing view models. </summary>
        public ObservableCollection<ValueAnimationPairingViewModel> ValueAnimationPairingViewModels { get; private set; }
        /// <summary> Gets or sets the selected value animation pairing view model. </summary>
        public ValueAnimationPairingViewModel SelectedValueAnimationPairingViewModel { get; set; }

        /// <summary> Gets the animation mappings. </summary>
        public Dictionary<string, Animation> AnimationMappings
        {
            // Builds a new dictionary on each read. Duplicate values in the rows would make Add
            // throw.
            get
            {
                Dictionary<string, Animation> animationMappings = new Dictionary<string, Animation>();

                foreach (ValueAnimationPairingViewModel valueAnimationPairingViewModel in ValueAnimationPairingViewModels)
                {
                    animationMappings.Add(valueAnimationPairingViewModel.ValueAnimationPairing.Value, valueAnimationPairingViewModel.ValueAnimationPairing.Animation);
                }
                return animationMappings;
            }
        }

        /// <summary>
        /// Sets the user interaction.
        /// </summary>
        /// <param name="userInteraction">The user interaction.</param>
        public void SetUserInteraction(IUserInteraction userInteraction)
        {
            _userInteraction = userInteraction;
        }

        private void ChangeAnimationOf(ValueAnimationPairingViewModel row)
        {
            ValueAnimationPairingViewModel previous = SelectedValueAnimationPairingViewModel;
            SelectedValueAnimationPairingViewModel = row;
            try
            {
                ChangeAnimation();
            }
            finally
            {
                SelectedValueAnimationPairingViewModel = previous;
            }
        }

        /// <summary> Determines whether this instance can change animation. </summary>
        public bool CanChangeAnimation()
        {
            return SelectedValueAnimationPairingViewModel != null;
        }

        /// <summary> Changes the animation. </summary>
        public void ChangeAnimation()
        {
            AnimationPropertyEditorViewModel viewModel = new AnimationPropertyEditorViewModel(SelectedValueAnimationPairingViewModel.ValueAnimationPairing.Animation, _animationRepository);

            if (_userInteraction.ShowDialog(viewModel))
            {
                // Confirming with nothing selected stores null and clears the row's animation.
                SelectedValueAnimationPairingViewModel.ValueAnimationPairing.Animation = viewModel.SelectedAnimationViewModel?.Animation;

                // Any animation now in use, including one created in the dialog, is added to the
                // repository for later edits.
                foreach (ValueAnimationPairingViewModel valueAnimationPairingViewModel in ValueAnimationPairingViewModels)
                {
                    if (valueAnimationPairingViewModel.ValueAnimationPairing.Animation != null
                        && !_animationRepository.Contains(valueAnimationPairingViewModel.ValueAnimationPairing.Animation))
                    {
                        _animationRepository.Add(valueAnimationPairingViewModel.ValueAnimationPairing.Animation);
                    }
                }

                // Every row is refreshed, not just the edited one, so the displayed values match
                // the pairings.
                foreach (ValueAnimationPairingViewModel valueAnimationPairingViewModel in ValueAnimationPairingViewModels)
                {
                    valueAnimationPairingViewModel.RefreshValueAnimationPairing();
                }
            }

            // The dialog view model is disposed whether the dialog was confirmed or cancelled.
            viewModel.Dispose();
        }

        /// <summary> A value animation pairing view model. </summary>
        public class ValueAnimationPairingViewModel : INotifyPropertyChanged
        {
            private Action _changeAnimationDelegate;

            /// <summary> Initializes a new instance of the <see cref="ValueAnimationPairingViewModel" /> class. </summary>
            /// <param name="valueAnimationPairing"> The value animation pairing. </param>
            /// <param name="changeAnimationDelegate"> The change animation delegate. </param>
            public ValueAnimationPairingViewModel(ValueAnimationPairing valueAnimationPairing, Action changeAnimationDelegate)
            {
                _changeAnimationDelegate = changeAnimationDelegate;

                ValueAnimationPairing = valueAnimationPairing;
                // The row follows animation changes made to the pairing elsewhere. The handler is
                // never removed, so the pairing keeps this row alive.
                ValueAnimationPairing.AnimationChanged += RefreshValueAnimationPairing;

                RefreshValueAnimationPairing();
            }

            /// <summary> Gets or sets the value animation pairing. </summary>
            public ValueAnimationPairing ValueAnimationPairing { get; set; }
            /// <summary> Gets the animation. </summary>
            public Animation Animation => ValueAnimationPairing.Animation;

            /// <summary> Refreshes the value animation pairing. </summary>
            public void RefreshValueAnimationPairing()
            {
                SignalPropertyChanged("ValueAnimationPairing");
                SignalPropertyChanged("Animation");
            }

            /// <summary> Changes the animation. </summary>
            public void ChangeAnimation()
            {
                // This runs the parent's ChangeAnimation for this row.
                _changeAnimationDelegate();
            }

            /// <summary> Occurs when a property value changes. </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary> Signals the property changed. </summary>
            /// <param name="propertyName"> Name of the property. </param>
            protected void SignalPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
