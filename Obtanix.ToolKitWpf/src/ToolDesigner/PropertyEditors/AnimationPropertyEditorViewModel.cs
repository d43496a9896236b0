using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// The dialog that picks the animation of a control: the animations of the tool's animation
    /// repository to choose from (the current one selected), and the image libraries from which
    /// new animations are made (the selected images become the frames of a new animation, which
    /// joins the repository and is selected).
    /// </summary>
    public class AnimationPropertyEditorViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly AnimationRepository _animationRepository;
        private AnimationViewModel _selectedAnimationViewModel;
        private IUserInteraction _userInteraction;

        public AnimationPropertyEditorViewModel(Animation animation, AnimationRepository animationRepository)
        {
            _animationRepository = animationRepository;
            AnimationViewModels = new ObservableCollection<AnimationViewModel>();
            _animationRepository.ForEach(each => AnimationViewModels.Add(new AnimationViewModel(each)));
            if (animation != null && !_animationRepository.Contains(animation))
            {
                AnimationViewModels.Add(new AnimationViewModel(_animationRepository.Add(animation)));
            }
            _selectedAnimationViewModel = AnimationViewModels.FirstOrDefault(each => Equals(each.Animation, animation));
            ImageSelectionPanelViewModel = new ImageSelectionPanelViewModel();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<AnimationViewModel> AnimationViewModels { get; }

        public AnimationViewModel SelectedAnimationViewModel
        {
            get => _selectedAnimationViewModel;
            set
            {
                _selectedAnimationViewModel = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedAnimationViewModel)));
            }
        }

        public ImageSelectionPanelViewModel ImageSelectionPanelViewModel { get; }

        /// <summary>
        /// The dialog's own user interaction (set when the dialog is shown).
        /// </summary>
        public IUserInteraction UserInteraction
        {
            get => _userInteraction;
            set
            {
                _userInteraction = value;
                ImageSelectionPanelViewModel.UserInteraction = value;
            }
        }

        /// <summary>
        /// Starts picking images for a new animation.
        /// </summary>
        public void AddAnimation()
        {
            ImageSelectionPanelViewModel.SelectionStarting(AddAnimation);
        }

        public bool CanRemoveAnimation()
        {
            return SelectedAnimationViewModel != null;
        }

        /// <summary>
        /// Takes the selected animation out of the repository.
        /// </summary>
        public void RemoveAnimation()
        {
            var selected = SelectedAnimationViewModel;
            if (selected == null)
            {
                return;
            }
            _animationRepository.Remove(selected.Animation);
            AnimationViewModels.Remove(selected);
            SelectedAnimationViewModel = null;
        }

        public void Dispose()
        {
            ImageSelectionPanelViewModel.CancelSelection();
        }

        private void AddAnimation(IEnumerable<ISerializableImage> images)
        {
            var frames = images.ToList();
            if (frames.Count == 0)
            {
                return;
            }
            var animation = new Animation(frames[0], frames[0].Name);
            foreach (var image in frames.Skip(1))
            {
                animation.Frames.Add(new AnimationFrame(image));
            }
            var viewModel = new AnimationViewModel(_animationRepository.Add(animation));
            AnimationViewModels.Add(viewModel);
            SelectedAnimationViewModel = viewModel;
        }

        /// <summary>
        /// One animation of the list.
        /// </summary>
        public class AnimationViewModel
        {
            public AnimationViewModel(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }

            public string Name => Animation.Name;
        }
    }
}
