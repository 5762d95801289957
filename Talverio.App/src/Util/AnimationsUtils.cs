/*
 * Builds WPF storyboard animations for common UI changes: a progress bar's value, an element's
 * foreground color, fading, and resizing. AnimationParams carries the duration in milliseconds,
 * the frame rate and the easing. Each AnimationUtils helper fills its animations from one of those
 * objects or from a cached default, targets them by the element's Name, and starts them with
 * Storyboard.Begin on that element. The static IsDisabled switch makes every helper write the
 * final value directly. The resize helpers can also move a window by half the size change so that
 * its center stays in place.
 */
using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Talverio.App.Util
{
    /// <summary>
    /// A mutable settings bag that the AnimationUtils helpers read once per call. Changing an
    /// instance after a helper has started does not alter animations that are already running,
    /// because each helper copies the values into its new animations.
    /// </summary>
    public class AnimationParams
    {
        /// <summary>
        /// Milliseconds.
        /// </summary>
        public static readonly int DefaultAnimationDuration = 500;
        /// <summary>
        /// Frames per second that the helpers pass to Timeline.DesiredFrameRate, which caps how
        /// often these animations are redrawn.
        /// </summary>
        public static readonly int DefaultAnimationFrameRate = 24;

        /// <summary>
        /// Each helper turns this into a TimeSpan with TimeSpan.FromMilliseconds, so the default of
        /// 500 gives a half-second animation and 0 makes the change at once.
        /// </summary>
        public int Duration { get; set; }
        public int FrameRate { get; set; }
        /// <summary>
        /// Null means no easing has been chosen. Both Easing and EasingMode then report an ease-out
        /// quadratic curve until one of their setters stores an instance.
        /// </summary>
        private EasingFunctionBase easingFunction;

        public AnimationParams()
        {
            Duration = DefaultAnimationDuration;
            FrameRate = DefaultAnimationFrameRate;
        }
        /// <summary>
        /// Returns a fresh instance on every read, so a caller can change it without touching other
        /// callers or the cached instances inside AnimationUtils.
        /// </summary>
        public static AnimationParams Default
        {
            get
            {
                return new AnimationParams();
            }
        }

        /// <summary>
        /// A function assigned here is stored as the same object. A later EasingMode set changes
        /// the mode on that object, including anywhere else it is used. Assigning null brings back
        /// the per-read quadratic default.
        /// </summary>
        public EasingFunctionBase Easing
        {
            get
            {
                // When no easing is set, each read builds a new ease-out quadratic instead of
                // storing one.
                if( easingFunction != null )
                {
                    return easingFunction;
                }

                return new QuadraticEase { EasingMode = EasingMode.EaseOut };
            }
            set
            {
                easingFunction = value;
            }
        } 
        /// <summary>
        /// With nothing stored, the reported mode is EaseOut, which matches the curve the Easing
        /// getter builds in that case.
        /// </summary>
        public EasingMode EasingMode
        {
            get
            {
                if( easingFunction == null )
                {
                    return EasingMode.EaseOut;
                }
                else
                {
                    return easingFunction.EasingMode;
                }
            }
            set
            {
                // Setting only the mode gives a stored quadratic ease, so after this Easing keeps
                // returning the same instance.
                if( easingFunction == null )
                {
                    easingFunction = new QuadraticEase();
                }
                easingFunction.EasingMode = value;
            }
        }
    }

    /// <summary>
    /// Stateless helpers apart from IsDisabled and two cached AnimationParams. The cached params
    /// are shared by every call that passes no config, so they must not be changed.
    /// </summary>
    public static class AnimationUtils
    {
        /// <summary>
        /// Cached instances of animation params
        /// </summary>
        private static readonly AnimationParams CachedDefaultAnimation = new AnimationParams();
        /// <summary>
        /// Fade-in defaults to ease-in while every other animation eases out.
        /// </summary>
        private static readonly AnimationParams CachedFadeInAnimation  = new AnimationParams{ EasingMode = System.Windows.Media.Animation.EasingMode.EaseIn };

        /// <summary>
        /// When true, each helper jumps straight to its final value with no animation.
        /// </summary>
        public static bool IsDisabled
        {
            get;
            set;
        }

        /// <summary>
        /// Animates the bar's Value from its current value to target. An extension method on
        /// ProgressBar, it returns early with no storyboard when the value is already exactly
        /// equal.
        /// </summary>
        public static void AnimatedProgress( this ProgressBar progress, Double target, AnimationParams config = null )
        {
            if( IsDisabled )
            {
                // Disabled animations still set the value, so the bar always ends at the target.
                progress.Value = target;
                return;
            }

            // An exact double comparison, so 0.5 against 0.5000001 still builds and starts an
            // animation.
            if( progress.Value == target )
            {
                return;
            }

            if( config == null )
            {
                config = CachedDefaultAnimation;
            }

            // Reading Value returns the animated value while a storyboard runs. A call made
            // part-way through an earlier animation therefore starts from where the bar currently
            // is, not from the older start point.
            DoubleAnimation animation = new DoubleAnimation();
            animation.From              = progress.Value;
            animation.To                = target;
            animation.Duration          = new Duration( TimeSpan.FromMilliseconds( config.Duration ) );
            // When config holds no easing, this read creates a new QuadraticEase for this
            // animation alone.
            animation.EasingFunction    = config.Easing;
            DoubleAnimation.SetDesiredFrameRate( animation, config.FrameRate );

            // Targeting by name needs progress.Name to be set and registered in a name scope
            // reachable from progress; an unnamed control makes Begin fail.
            Storyboard.SetTargetName(animation, progress.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath( ProgressBar.ValueProperty ));

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add( animation );
            // Begin uses progress as the object in which the target name is looked up. Its default
            // handoff, SnapshotAndReplace, stops any earlier animation of Value on that bar and
            // takes over from its current value.
            storyboard.Begin( progress );
        }

        /// <summary>
        /// Animates the Foreground brush's Color toward targetColor. Unlike AnimatedProgress this
        /// is not an extension method, and there is no early return when the color already matches.
        /// </summary>
        public static void ChangeForegroundColorTo( FrameworkElement element, Color targetColor, AnimationParams config = null )
        {
            if( IsDisabled )
            {
                // Disabled animations still set the color, so the element always ends at the target.
                element.SetValue( System.Windows.Documents.TextElement.ForegroundProperty, new SolidColorBrush( targetColor ) );
                return;
            }

            // A null config falls back to the shared ease-out defaults, a 500 ms duration and 24
            // frames per second.
            if( config == null )
            {
                config = CachedDefaultAnimation;
            }

            ColorAnimation animation = new ColorAnimation();
            // No From is given, so the animation starts from the current Foreground color;
            // Foreground has to be a SolidColorBrush for the Color path to resolve.
            animation.To                = targetColor;
            animation.Duration          = new Duration(TimeSpan.FromMilliseconds( config.Duration ) );
            animation.EasingFunction    = config.Easing;
            // Same effect as SetDesiredFrameRate, written through the dependency property.
            animation.SetValue( DoubleAnimation.DesiredFrameRateProperty, config.FrameRate );

            Storyboard.SetTargetName(animation, element.Name);
            // The string path goes through the element's Foreground property and then the brush's
            // Color. The element must therefore expose a Foreground property for the storyboard to
            // resolve.
            Storyboard.SetTargetProperty( animation, new PropertyPath("Foreground.Color") );

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add( animation );
            storyboard.Begin( element );
        }

        /// <summary>
        /// Takes no AnimationParams. The fade-out runs with the ease-out defaults and the fade-in
        /// with the ease-in defaults, both 500 ms, so the two finish together.
        /// </summary>
        public static void CrossFade( FrameworkElement toFadeOut, FrameworkElement toFadeIn, Visibility fadeOutVisibility = Visibility.Hidden )
        {
            // Both fades start together, so the two elements overlap while they run.
            FadeOut( toFadeOut, fadeOutVisibility );
            FadeIn( toFadeIn );
        }

        /// <summary>
        /// Animates Opacity down to 0. When finalVisibility is not Visible, it also sets Visibility
        /// to that value once the storyboard completes.
        /// </summary>
        public static void FadeOut( FrameworkElement element, Visibility finalVisibility = Visibility.Hidden, AnimationParams config = null )
        {
            // A NaN opacity cannot be animated from, so it is snapped to the final state.
            if( IsDisabled || Double.IsNaN( element.Opacity ) )
            {
                // The early path sets Visibility straight away, including when finalVisibility is
                // Visible.
                element.Opacity = 0;
                element.Visibility = finalVisibility;
                return;
            }
            
            // An element that is already hidden or fully transparent is left alone, and its
            // visibility is not changed to finalVisibility.
            if( element.Visibility != Visibility.Visible || element.Opacity == 0 )
            {
                return;
            }

            if( config == null )
            {
                config = CachedDefaultAnimation;
            }

            DoubleAnimation animation = new DoubleAnimation();
            // The animation always lasts the full duration, whatever the starting opacity.
            // Starting at 0.6 still takes 500 ms with the defaults, moving more slowly than a fade
            // from 1.
            animation.From              = element.Opacity;
            animation.To                = 0.0d;
            animation.Duration          = new Duration( TimeSpan.FromMilliseconds( config.Duration ) );
            animation.EasingFunction    = config.Easing;
            DoubleAnimation.SetDesiredFrameRate( animation, config.FrameRate );

            Storyboard.SetTargetName(animation, element.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath( FrameworkElement.OpacityProperty ));

            Storyboard completeStoryboard = new Storyboard();
            completeStoryboard.Children.Add( animation );
            // When the final visibility is Visible nothing is hooked, so the element stays visible
            // at opacity 0.
            if( finalVisibility != Visibility.Visible )
            {
                // The handler captures element and finalVisibility. It runs once, when this
                // storyboard's Completed event fires.
                completeStoryboard.Completed += delegate( object s, EventArgs e ) {
                    element.Visibility = finalVisibility;
                };
            }
            // Under the default FillBehavior of HoldEnd, the finished storyboard keeps holding
            // opacity 0. A later FadeIn takes over by starting its own storyboard on the same
            // property.
            completeStoryboard.Begin( element );
        }

        /// <summary>
        /// Animates Opacity up to 1.0 from its current value after forcing the element Visible.
        /// Passing a config with no easing set gives ease-out, because the ease-in applies only to
        /// the cached default.
        /// </summary>
        public static void FadeIn( FrameworkElement element, AnimationParams config = null )
        {
            // Made visible before the checks so it shows even when no animation runs.
            element.Visibility = Visibility.Visible;

            if( IsDisabled || Double.IsNaN( element.Opacity ) )
            {
                element.Opacity = 1.0d;
                return;
            }

            // An exact comparison. An element at 0.999 still runs a full-length animation to 1.0.
            if( element.Opacity == 1.0d )
            {
                return;
            }

            if( config == null ) {
                // Defaults to the ease-in parameters, unlike the other helpers.
                config = CachedFadeInAnimation;
            }

            DoubleAnimation animation = new DoubleAnimation();
            // Starting from the current, possibly animated, opacity lets a fade-in that interrupts
            // a running fade-out continue from the partly faded value.
            animation.From              = element.Opacity;
            animation.To                = 1.0d;
            animation.Duration          = new Duration( TimeSpan.FromMilliseconds( config.Duration ) );
            animation.EasingFunction    = config.Easing;
            DoubleAnimation.SetDesiredFrameRate( animation, config.FrameRate );

            Storyboard.SetTargetName(animation, element.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath( FrameworkElement.OpacityProperty ));

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add( animation );
            storyboard.Begin( element );
        }

        /// <summary>
        /// Keeps the current Height as the target height. When Height is NaN, Resize sets it to NaN
        /// again, which leaves it unchanged. double.Equals then treats NaN as equal to NaN, so only
        /// the width is animated.
        /// </summary>
        public static void ResizeWidth( FrameworkElement element, double targetWidth, Window windowToCenter = null, AnimationParams config = null )
        {
            Resize( element, new Size( targetWidth, element.Height ), windowToCenter, config );
        }

        /// <summary>
        /// The height counterpart of ResizeWidth, written as an extension method. The current Width
        /// passes through unchanged in the same way, and a NaN Width is not animated.
        /// </summary>
        public static void ResizeHeight( this FrameworkElement element, double targetHeight, Window windowToCenter = null, AnimationParams config = null )
        {
            Resize( element, new Size( element.Width, targetHeight ), windowToCenter, config );
        }

        /// <summary>
        /// Animates an element's explicit Width and Height toward targetSize, starting from their
        /// current values. When windowToCenter is given, it also moves that window so the size
        /// change spreads evenly on both sides.
        /// </summary>
        public static void Resize( FrameworkElement element, Size targetSize, Window windowToCenter = null, AnimationParams config = null )
        {
            // An element with no explicit Width or Height (NaN) gets the target value straight
            // away, since an animation cannot start from NaN.
            int countSizeMissing = 0;
            // Assigning the target here makes that side equal to its target before the comparisons
            // below. This is what keeps it out of the animation.
            if( Double.IsNaN( element.Width ) )
            {
                countSizeMissing++;
                element.Width = targetSize.Width;
            }
            
            if( Double.IsNaN( element.Height ) )
            {
                countSizeMissing++;
                element.Height = targetSize.Height;
            }

            // no point animating
            if( countSizeMissing >= 2 )
            {
                // With both sides filled in directly, the method returns before any window
                // handling, so windowToCenter is not moved.
                return;
            }

            // When just one side was missing it now equals the target, so only the other side
            // animates.
            bool willResizeWidth   = !element.Width.Equals( targetSize.Width );
            // Equals is used here rather than ==, so a NaN target matches a NaN size and counts as
            // no change.
            bool willResizeHeight  = !element.Height.Equals( targetSize.Height );
            if( !willResizeWidth && !willResizeHeight )
            {
                return;
            }

            // The disabled path writes only the element's size. windowToCenter keeps its position
            // in this case.
            if( IsDisabled )
            {
                if( willResizeWidth )
                {
                    element.Width = targetSize.Width;
                }
                if( willResizeHeight )
                {
                    element.Height = targetSize.Height;
                }
                return;
            }
            
            if( config == null )
            {
                config = CachedDefaultAnimation;
            }
            
            // Width and height animations share one storyboard and one config, so they start
            // together and end together.
            Storyboard resizeStoryboard = new Storyboard();
            if( willResizeWidth )
            {
                DoubleAnimation resizeWidthAnimation = new DoubleAnimation();
                // The current Width, which may be a value from an animation still in progress.
                resizeWidthAnimation.From = element.Width;
                resizeWidthAnimation.To = targetSize.Width;
                resizeWidthAnimation.Duration = new Duration( TimeSpan.FromMilliseconds( config.Duration ) );
                resizeWidthAnimation.EasingFunction = config.Easing;
                DoubleAnimation.SetDesiredFrameRate( resizeWidthAnimation, config.FrameRate );

                Storyboard.SetTargetName(resizeWidthAnimation, element.Name);
                Storyboard.SetTargetProperty(resizeWidthAnimation, new PropertyPath( FrameworkElement.WidthProperty ));

                resizeStoryboard.Children.Add( resizeWidthAnimation );
            }

            if( willResizeHeight )
            {
                DoubleAnimation resizeHeightAnimation = new DoubleAnimation();
                resizeHeightAnimation.From = element.Height;
                resizeHeightAnimation.To = targetSize.Height;
                resizeHeightAnimation.Duration = new Duration( TimeSpan.FromMilliseconds( config.Duration ) );
                resizeHeightAnimation.EasingFunction = config.Easing;
                DoubleAnimation.SetDesiredFrameRate( resizeHeightAnimation, config.FrameRate );

                Storyboard.SetTargetName(resizeHeightAnimation, element.Name);
                Storyboard.SetTargetProperty(resizeHeightAnimation, new PropertyPath( FrameworkElement.HeightProperty ));

                resizeStoryboard.Children.Add( resizeHeightAnimation );
            }

            // The offsets come from the element's size change rather than from the window's own
            // size. The window is moved by half of whatever the element gains or loses.
            if( windowToCenter != null )
            {
                Storyboard  repositionStoryboard = new Storyboard();
                if( willResizeWidth )
                {
                    // The window moves by half the size change in the opposite direction so its
                    // center stays put; going from 300 to 400 wide moves Left by -50.
                    double deltaWidth = targetSize.Width - element.Width;
                    DoubleAnimation repositionLeftAnimation = new DoubleAnimation();
                    repositionLeftAnimation.From = windowToCenter.Left;
                    repositionLeftAnimation.To = windowToCenter.Left - (deltaWidth / 2);
                    repositionLeftAnimation.Duration = new Duration( TimeSpan.FromMilliseconds( config.Duration ) );
                    repositionLeftAnimation.EasingFunction = config.Easing;
                    DoubleAnimation.SetDesiredFrameRate( repositionLeftAnimation, config.FrameRate );

                    // The window is targeted by its own Name and resolved through
                    // Begin(windowToCenter), separately from the element's storyboard.
                    Storyboard.SetTargetName(repositionLeftAnimation, windowToCenter.Name);
                    Storyboard.SetTargetProperty(repositionLeftAnimation, new PropertyPath( Window.LeftProperty ));

                    repositionStoryboard.Children.Add( repositionLeftAnimation );
                }
                if( willResizeHeight )
                {
                    // Shrinking from 200 to 150 high gives -50, so Top goes up by 25 and moves the
                    // window down.
                    double deltaHeight = targetSize.Height - element.Height;
                    DoubleAnimation repositionTopAnimation = new DoubleAnimation();
                    repositionTopAnimation.From = windowToCenter.Top;
                    repositionTopAnimation.To = windowToCenter.Top - (deltaHeight / 2);
                    repositionTopAnimation.Duration = new Duration( TimeSpan.FromMilliseconds( config.Duration ) );
                    repositionTopAnimation.EasingFunction = config.Easing;
                    DoubleAnimation.SetDesiredFrameRate( repositionTopAnimation, config.FrameRate );

                    Storyboard.SetTargetName(repositionTopAnimation, windowToCenter.Name);
                    Storyboard.SetTargetProperty(repositionTopAnimation, new PropertyPath( Window.TopProperty ));

                    repositionStoryboard.Children.Add( repositionTopAnimation );
                }

                // The move and the resize are started as separate storyboards, back to back, and
                // run alongside each other.
                repositionStoryboard.Begin( windowToCenter );
            }

            // The element's storyboard starts after the window's move. Each storyboard uses its
            // own config values, and both use the same duration.
            resizeStoryboard.Begin( element );
        }

        /// <summary>
        /// Second version of resize, since we can't read the actual size of a window (it's not reliable)
        /// </summary>
        public static void ResizeFromOrigin( FrameworkElement element, Size originSize, Size targetSize, Window windowToCenter = null, AnimationParams config = null )
        {
            // A NaN side is filled in with the target here. The comparisons below still use
            // originSize, so that side can be animated from originSize anyway.
            int countSizeMissing = 0;
            if( Double.IsNaN( element.Width ) )
            {
                countSizeMissing++;
                element.Width = targetSize.Width;
            }
            
            if( Double.IsNaN( element.Height ) )
            {
                countSizeMissing++;
                element.Height = targetSize.Height;
            }

            // no point animating
            if( countSizeMissing >= 2 )
            {
                // As in Resize, when both sides were NaN, the element takes the target size and
                // the window stays where it is.
                return;
            }

            // The comparison uses originSize, so the resize happens even when the element already
            // reports the target size.
            bool willResizeWidth   = !originSize.Width.Equals( targetSize.Width );
            // With origin 300×200 and target 400×200, only the width animates. This holds even if
            // the element's actual Width is 400 at this point.
            bool willResizeHeight  = !originSize.Height.Equals( targetSize.Height );
            if( !willResizeWidth && !willResizeHeight )
            {
                return;
            }

            // The disabled path writes only the sides whose origin and target differ. The window
            // is not moved.
            if( IsDisabled )
            {
                if( willResizeWidth )
                {
                    element.Width = targetSize.Width;
                }
                if( willResizeHeight )
                {
                    element.Height = targetSize.Height;
                }
                return;
            }
            
            if( config == null )
            {
                config = CachedDefaultAnimation;
            }
            
            Storyboard resizeStoryboard = new Storyboard();
            if( willResizeWidth )
            {
                DoubleAnimation resizeWidthAnimation = new DoubleAnimation();
                // The animation starts from originSize, not from the current Width. An element at
                // 310 with an origin of 300 jumps to 300 before it grows toward the target.
                resizeWidthAnimation.From = originSize.Width;
                resizeWidthAnimation.To = targetSize.Width;
                resizeWidthAnimation.Duration = new Duration( TimeSpan.FromMilliseconds( config.Duration ) );
                resizeWidthAnimation.EasingFunction = config.Easing;
                DoubleAnimation.SetDesiredFrameRate( resizeWidthAnimation, config.FrameRate );

                Storyboard.SetTargetName(resizeWidthAnimation, element.Name);
                Storyboard.SetTargetProperty(resizeWidthAnimation, new PropertyPath( FrameworkElement.WidthProperty ));

                resizeStoryboard.Children.Add( resizeWidthAnimation );
            }

            if( willResizeHeight )
            {
                DoubleAnimation resizeHeightAnimation = new DoubleAnimation();
                resizeHeightAnimation.From = originSize.Height;
                resizeHeightAnimation.To = targetSize.Height;
                resizeHeightAnimation.Duration = new Duration( TimeSpan.FromMilliseconds( config.Duration ) );
                resizeHeightAnimation.EasingFunction = config.Easing;
                DoubleAnimation.SetDesiredFrameRate( resizeHeightAnimation, config.FrameRate );

                Storyboard.SetTargetName(resizeHeightAnimation, element.Name);
                Storyboard.SetTargetProperty(resizeHeightAnimation, new PropertyPath( FrameworkElement.HeightProperty ));

                resizeStoryboard.Children.Add( resizeHeightAnimation );
            }

            if( windowToCenter != null )
            {
                Storyboard  repositionStoryboard = new Storyboard();
                if( willResizeWidth )
                {
                    // The offset is measured from originSize, the size the animation starts from.
                    double deltaWidth = targetSize.Width - originSize.Width;
                    DoubleAnimation repositionLeftAnimation = new DoubleAnimation();
                    repositionLeftAnimation.From = windowToCenter.Left;
                    repositionLeftAnimation.To = windowToCenter.Left - (deltaWidth / 2);
                    repositionLeftAnimation.Duration = new Duration( TimeSpan.FromMilliseconds( config.Duration ) );
                    // Unlike Resize, the window moves use the default frame rate instead of
                    // config.FrameRate.
                    repositionLeftAnimation.EasingFunction = config.Easing;

                    Storyboard.SetTargetName(repositionLeftAnimation, windowToCenter.Name);
                    Storyboard.SetTargetProperty(repositionLeftAnimation, new PropertyPath( Window.LeftProperty ));

                    repositionStoryboard.Children.Add( repositionLeftAnimation );
                }
                if( willResizeHeight )
                {
                    // Growing from an origin height of 200 to 300 gives +100, so Top moves up by
                    // 50.
                    double deltaHeight = targetSize.Height - originSize.Height;
                    DoubleAnimation repositionTopAnimation = new DoubleAnimation();
                    repositionTopAnimation.From = windowToCenter.Top;
                    repositionTopAnimation.To = windowToCenter.Top - (deltaHeight / 2);
                    repositionTopAnimation.Duration = new Duration( TimeSpan.FromMilliseconds( config.Duration ) );
                    repositionTopAnimation.EasingFunction = config.Easing;

                    Storyboard.SetTargetName(repositionTopAnimation, windowToCenter.Name);
                    Storyboard.SetTargetProperty(repositionTopAnimation, new PropertyPath( Window.TopProperty ));

                    repositionStoryboard.Children.Add( repositionTopAnimation );
                }

                // The window storyboard starts first, then the element's storyboard. Both run over
                // the same duration.
                repositionStoryboard.Begin( windowToCenter );
            }

            resizeStoryboard.Begin( element );
        }
    }
}
