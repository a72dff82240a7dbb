using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    /// <summary>
    /// An image that adjusts its size with a factor for swift animations
    /// </summary>
    public class ScaledImage : Image
    {
        /// <summary>
        /// The scaling factor used to scale the image
        /// </summary>
        public float ScaleFactor { get; set; } = 1.0f;

        /// <summary>
        /// Spcifies the output of a Flip animation
        /// </summary>
        public enum FlipAnimationResult
        {
            /// <summary>
            /// The animation completed without errors
            /// </summary>
            Done,

            /// <summary>
            /// There has been an error, animation could not be done
            /// </summary>
            Error,

            /// <summary>
            /// Animations are disabled globally for the app, so the animation was not performed
            /// </summary>
            AnimationDisabled
        }

        /// <summary>
        /// Renderer to execute platform specific tasks
        /// </summary>
        public interface IScaledImageRenderer
        {
            /// <summary>
            /// Flip the image vertically and back in one animation
            /// </summary>
            FlipAnimationResult Flip();
        }

        /// <summary>
        /// The instance of the platform renderer
        /// </summary>
        public IScaledImageRenderer ScaledImageRenderer { protected get; set; }

        /// <summary>
        /// Flip the image vertically and back in one animation
        /// </summary>
        /// <returns>Result of the operation</returns>
        public FlipAnimationResult Flip()
        {
            // The platform side must assign a renderer; until then nothing is animated.
            if (ScaledImageRenderer != null)
                return ScaledImageRenderer.Flip();
            // A missing renderer is reported as Error instead of throwing, so callers check the
            // result.
            return FlipAnimationResult.Error;
        }
    }
}
