/*
 * Plays an Animation's frames one at a time in the templated Image, using a DispatcherTimer whose
 * interval is each frame's DisplayTime in milliseconds. Setting Animation or StretchToFit,
 * toggling IsEnabled, or changing the frame collection restarts playback from the first frame by
 * discarding the enumerator. A PropertyChanged from the animation continues from the current
 * position instead. Nothing is drawn until OnApplyTemplate finds PART_Image. Unloading disposes
 * the control: the timer field is nulled, which IsDisposed reads, and Animation is cleared to drop
 * its event handlers. ChangeImageSource separately cross-fades the image to a given bitmap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Obtanix.ToolKitWpf.Converters;
using Obtanix.ToolKit.ImageRepresentations;
using System.Windows.Media.Imaging;

namespace Obtanix.ToolKitWpf.Controls
{
    /// <summary>
    /// A simple control that will animate an Animation represetation. The Animation class is found in the Obtanix.ToolKit assembly.
    /// </summary>
    [TemplatePart(Name = ImageName, Type = typeof(Image))]
    public class AnimationViewer : Control, System.IDisposable
    {
        #region Variable Declarations

        /// <summary>
        /// Name of the required template part; if the template has no Image with this name, _image
        /// stays null and no frames are shown.
        /// </summary>
        private const string ImageName = "PART_Image";

        #endregion Variable Declarations

        #region DependencyProperty Declarations

        public static readonly DependencyProperty AnimationProperty;
        public static readonly DependencyProperty StretchToFitProperty;
        
        #endregion

        #region Property Definitions

        /// <summary>
        /// Determines all of the frames to be displayed in the animation.
        /// </summary>
        public Animation Animation
        {
            get { return (Animation)GetValue(AnimationProperty); }
            set { SetValue(AnimationProperty, value); }
        }

        /// <summary>
        /// When true will stretch the image to fill the available space
        /// </summary>
        public bool StretchToFit
        {
            get { return (bool)GetValue(StretchToFitProperty); }
            set { SetValue(StretchToFitProperty, value); }
        }

        #endregion Property Definitions

        #region Constructor(s)
        static AnimationViewer()
        {
            // Changes go to OnAnimationPropertyChanged, which moves the event subscriptions from
            // the old animation to the new one before restarting playback.
            AnimationProperty =
                DependencyProperty.Register("Animation", typeof(Animation), typeof(AnimationViewer), new FrameworkPropertyMetadata(null, OnAnimationPropertyChanged));
            // The default false gives Stretch.Uniform; the value is only applied when
            // ShowNextFrame draws a frame, which is why a change restarts playback.
            StretchToFitProperty =
                DependencyProperty.Register("StretchToFit", typeof(bool), typeof(AnimationViewer), new FrameworkPropertyMetadata(false, OnStretchToFitPropertyChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(AnimationViewer),
                new FrameworkPropertyMetadata(typeof(AnimationViewer)));
        }
        #endregion Constructor(s)

        #region Private Fields

        /// <summary>
        /// Doubles as the disposed flag: Dispose sets it to null and IsDisposed tests for that.
        /// </summary>
        private DispatcherTimer _frameTimer = new DispatcherTimer();
        /// <summary>
        /// Position in the current Animation's Frames; null means the next ShowNextFrame starts
        /// again from the first frame.
        /// </summary>
        private IEnumerator<AnimationFrame> _frameEnumerator;
        private Image _image;
        /// <summary>
        /// One transform instance is attached to the image in OnApplyTemplate; later frames only
        /// change its Angle.
        /// </summary>
        private RotateTransform _rotateTransform = new RotateTransform();

        #endregion Private Fields

        #region Public Methods

        public AnimationViewer()
            :base()
        {
            // Re-enabling restarts from the first frame; while disabled the tick handler stops the
            // timer without advancing.
            IsEnabledChanged += new DependencyPropertyChangedEventHandler(AnimationViewer_IsEnabledChanged);
            Unloaded += new RoutedEventHandler(AnimationViewer_Unloaded);
        }
        #endregion Public Methods

        #region Private Methods

        private static void OnAnimationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnimationViewer animationViewer = (AnimationViewer)d;
            Animation oldAnimation = e.OldValue as Animation;
            if (oldAnimation != null)
            {
                oldAnimation.PropertyChanged -= animationViewer.Animation_PropertyChanged;
                oldAnimation.Frames.CollectionChanged -= animationViewer.Frames_CollectionChanged;
            }
            Animation newAnimation = e.NewValue as Animation;
            if (newAnimation != null)
            {
                newAnimation.PropertyChanged += animationViewer.Animation_PropertyChanged;
                newAnimation.Frames.CollectionChanged += animationViewer.Frames_CollectionChanged;
            }
            // Clears the previous frame so that a null Animation, for which Animate returns early,
            // leaves the image blank instead of showing the old last frame.
            if (animationViewer._image != null)
            {
                animationViewer._image.Source = null;
                animationViewer._rotateTransform.Angle = 0;
            }
            animationViewer.ResetAnimation();
        }



        private static void OnStretchToFitPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AnimationViewer animationViewer = (AnimationViewer)d;

            animationViewer.ResetAnimation();
        }

        private void Animate()
        {
            if (IsDisposed)
            {
                return;
            }
            // Stopping and removing the handler before re-adding it keeps exactly one Tick
            // subscription however often Animate is called.
            _frameTimer.Stop();
            _frameTimer.Tick -= _frameTimer_Tick;
            if (Animation == null)
            {
                return;
            }

            AnimationFrame currentFrame = ShowNextFrame();

            // A frame without DisplayTime is shown as a still image: the timer is left stopped.
            if (currentFrame == null || !currentFrame.DisplayTime.HasValue)
            {
                return;
            }
            // For example, a DisplayTime of 100 schedules the next frame after 100 ms.
            _frameTimer.Interval = TimeSpan.FromMilliseconds(currentFrame.DisplayTime.Value);
            _frameTimer.Tick += _frameTimer_Tick;
            _frameTimer.Start();
        }

        private void ResetAnimation()
        {
            // With the enumerator gone, ShowNextFrame creates a fresh one, so playback restarts at
            // the first frame.
            _frameEnumerator = null;
            Animate();
        }

        /// <summary>
        /// Moves the enumerator to the next frame and displays it
        /// </summary>
        /// <returns>The animation frame that was displayed</returns>
        private AnimationFrame ShowNextFrame()
        {
            // Before the template is applied there is nothing to draw; returning null makes
            // Animate leave the timer stopped.
            if (_image == null)
            {
                return null;
            }
            if (_frameEnumerator == null)
            {
                _frameEnumerator = Animation.Frames.GetEnumerator();
            }
            // At the end of the frames the enumerator is reset and advanced again, so the
            // animation loops.
            if (!_frameEnumerator.MoveNext())
            {
                _frameEnumerator.Reset();
                _frameEnumerator.MoveNext();
            }
            if (_frameEnumerator.Current == null)
            {
                return null;
            }
            SerializableImageToImageSourceConverter converter = new SerializableImageToImageSourceConverter();
            _image.Source = (ImageSource)converter.Convert(_frameEnumerator.Current.Image, typeof(ImageSource), null, System.Globalization.CultureInfo.InvariantCulture);
            // Fill ignores the aspect ratio to fill the space; Uniform keeps it.
            _image.Stretch = StretchToFit ? Stretch.Fill : Stretch.Uniform;
            // Frames without a rotation angle are shown unrotated.
            _rotateTransform.Angle = _frameEnumerator.Current.RotationAngle.HasValue ? _frameEnumerator.Current.RotationAngle.Value : 0;
            return _frameEnumerator.Current;
        }

        /// <summary>
        /// Dereferences _image without a check, so it needs the template to be applied first.
        /// </summary>
        public void ChangeImageSource(BitmapImage source, Duration fadeOutTime, TimeSpan fadeInTime)
        {
            // The animations set only the target value, so each starts from the image's current
            // opacity.
            System.Windows.Media.Animation.DoubleAnimation fadeInAnimation = new System.Windows.Media.Animation.DoubleAnimation(1.0, fadeInTime);
            // With an image already shown, it fades out over fadeOutTime, then the source is
            // swapped in the Completed handler and faded in; otherwise opacity starts at 0 and
            // only the fade-in runs.
            if (_image.Source != null)
            {
                System.Windows.Media.Animation.DoubleAnimation fadeOutAnimation = new System.Windows.Media.Animation.DoubleAnimation(0.0, fadeOutTime);
                fadeOutAnimation.Completed += delegate(object o, EventArgs e)
                {
                    _image.Source = source;
                    _image.BeginAnimation(OpacityProperty, fadeInAnimation);
                };
                _image.BeginAnimation(OpacityProperty, fadeOutAnimation);
            }
            else
            {
                _image.Opacity = 0.0;
                _image.Source = source;
                _image.BeginAnimation(OpacityProperty, fadeInAnimation);
            }
        }

        #region Event Handlers

        public override void OnApplyTemplate()
        {
            _image = GetTemplateChild(ImageName) as Image;
            if (_image == null)
            {
                return;
            }
            // Centering the origin makes the frame rotation turn around the middle of the image.
            _image.RenderTransformOrigin = new Point(.5, .5);
            _image.RenderTransform = _rotateTransform;
            // Starts playback here because property changes made before the template existed drew
            // nothing.
            Animate();
        }

        void _frameTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer is stopped on every tick and restarted with the new frame's interval;
                // the Tick handler attached in Animate stays in place.
                _frameTimer.Stop();
                if (!IsEnabled)
                {
                    return;
                }
                AnimationFrame currentFrame = ShowNextFrame();
                if (!currentFrame.DisplayTime.HasValue)
                {
                    return;
                }
                _frameTimer.Interval = TimeSpan.FromMilliseconds(currentFrame.DisplayTime.Value);
                _frameTimer.Start();
            }
            catch { }
        }

        private void AnimationViewer_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ResetAnimation();
        }

        private void Animation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Unlike ResetAnimation this keeps the enumerator, so playback continues with the next
            // frame.
            Animate();
        }

        private void AnimationViewer_Unloaded(object sender, RoutedEventArgs e)
        {
            // The handler detaches itself and disposes the control; since the timer is nulled, a
            // disposed viewer no longer animates.
            Unloaded -= AnimationViewer_Unloaded;
            Dispose();
            _image = null;
        }

        private void Frames_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change to the frame collection restarts playback from the first frame.
            ResetAnimation();
        }

        #endregion Event Handlers

        #endregion Private Methods

        #region System.IDisposable Members

        public void Dispose()
        {
            IsEnabledChanged -= AnimationViewer_IsEnabledChanged; 
            if (_frameTimer != null)
            {
                _frameTimer.Tick -= _frameTimer_Tick;
                // The timer is nulled before Animation is cleared, so the Animate call triggered
                // by that change exits at the IsDisposed check.
                _frameTimer = null;
            }
            // Clearing the property runs OnAnimationPropertyChanged, which unsubscribes from the
            // animation and its frames and blanks the image.
            Animation = null;
        }

        private bool IsDisposed
        {
            get
            {
                return _frameTimer == null;
            }
        }
        #endregion System.IDisposable Members
    }
}
