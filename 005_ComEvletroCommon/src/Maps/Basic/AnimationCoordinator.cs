/*
 * Keeps a shared list of map animations and steps them on a Xamarin.Forms device timer about every
 * 16 ms. Adding animations starts the timer only when none is running, and each tick runs every
 * listed animation with its elapsed milliseconds. An animation leaves the list when its Run
 * returns false, and its Finished action is then invoked. It also leaves the list when a Remove
 * method has flagged it, and in that case Finished is skipped. The timer stops itself once the
 * list is empty, so a later add starts a fresh one.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Common.Maps.Basic
{
    /// <summary>
    /// Runs the map's animations frame by frame on the main thread until each is done.
    /// </summary>
    public class AnimationCoordinator
    {
        private const int FRAME_MS = 16;

        private readonly IEvletroMapView _mapView;
        /// <summary>
        /// Guarded by locking on this list itself; _isRunning is written only under the same lock.
        /// </summary>
        private readonly List<Animation> _animations = new List<Animation>();
        private bool _isRunning;

        public AnimationCoordinator(IEvletroMapView mapView)
        {
            _mapView = mapView;
        }

        public void AddAnimation(Animation animation)
        {
            AddAnimations(new[] { animation });
        }

        public void AddAnimations(IEnumerable<Animation> animations)
        {
            // Milliseconds from DateTime ticks, at 10,000 ticks per millisecond; every animation
            // in one call gets the same start time.
            long now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            lock (_animations)
            {
                foreach (Animation animation in animations)
                {
                    animation.StartTime = now;
                    animation.Remove = false;
                    _animations.Add(animation);
                }
                if (_isRunning)
                {
                    return;
                }
                _isRunning = true;
            }
            // Started outside the lock; the timer keeps calling RunFrame for as long as RunFrame
            // returns true.
            Device.StartTimer(TimeSpan.FromMilliseconds(FRAME_MS), RunFrame);
        }

        /// <summary>
        /// Stops every cancelable animation where it is; their Finished actions do not run.
        /// </summary>
        public void RemoveAllAnimations()
        {
            lock (_animations)
            {
                foreach (Animation animation in _animations)
                {
                    if (animation.Cancelable)
                    {
                        animation.Remove = true;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the animation where it is, cancelable or not; its Finished action does not run.
        /// </summary>
        public void RemoveAnimation(Animation animation)
        {
            if (animation == null)
            {
                return;
            }
            lock (_animations)
            {
                if (_animations.Contains(animation))
                {
                    animation.Remove = true;
                }
            }
        }

        private bool RunFrame()
        {
            long now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            List<Animation> animations;
            lock (_animations)
            {
                // Flags set by the Remove methods take effect here, at the start of the next
                // frame, and these animations never reach the Finished step.
                _animations.RemoveAll(a => a.Remove);
                // A copy is run, so Run executes without the lock held and other callers can add
                // or flag animations meanwhile.
                animations = new List<Animation>(_animations);
            }

            List<Animation> finished = new List<Animation>();
            foreach (Animation animation in animations)
            {
                if (!animation.Run(_mapView, now - animation.StartTime))
                {
                    finished.Add(animation);
                }
            }

            lock (_animations)
            {
                foreach (Animation animation in finished)
                {
                    _animations.Remove(animation);
                }
                _isRunning = _animations.Count > 0;
            }
            // Finished runs after the lock is released, so a Finished action can call back into
            // this class without blocking on the lock.
            foreach (Animation animation in finished)
            {
                animation.Finished?.Invoke();
            }
            return _isRunning;
        }
    }
}
