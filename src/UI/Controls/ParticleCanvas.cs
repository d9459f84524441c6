/*
 * Draws a non-interactive layer of 35 small translucent circles that rise and sway, updated once
 * per WPF frame. Loaded attaches OnRendering to CompositionTarget.Rendering and seeds the
 * particles, and Unloaded detaches it. Each frame, OnRendering moves every particle by the time
 * since the previous frame and calls InvalidateVisual, so OnRender redraws from the same list.
 * _isRunning stops the handler from being attached twice.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DalsaNex.UI.Controls
{
    /// <summary>
    /// Lightweight, immediate-mode particle layer rendering tiny dust particles floating upward.
    /// Runs on CompositionTarget.Rendering.
    /// </summary>
    public class ParticleCanvas : FrameworkElement
    {
        private class Particle
        {
            public double X;
            public double Y;
            public double Radius;
            /// <summary>
            /// Upward speed in pixels per second.
            /// </summary>
            public double SpeedY;
            public double DriftSpeed;
            /// <summary>
            /// Phase in radians, so particles with the same drift speed still sway out of step.
            /// </summary>
            public double DriftOffset;
            public Brush Brush = Brushes.Transparent;
        }

        private readonly List<Particle> _particles = new();
        private readonly Random _rand = new();
        private bool _isRunning;
        /// <summary>
        /// Reset on load, so the first frame after a reload does not use a stale delta.
        /// </summary>
        private DateTime _lastRenderTime = DateTime.UtcNow;

        /// <summary>
        /// Alpha values of 40 to 110 out of 255 keep every particle translucent.
        /// </summary>
        private static readonly Color[] ParticleColors = new[]
        {
            Color.FromArgb(90, 0, 195, 255),   // primary cyan translucent
            Color.FromArgb(70, 56, 189, 248),  // sky translucent
            Color.FromArgb(50, 99, 102, 241),  // indigo translucent
            Color.FromArgb(40, 14, 165, 233),  // cyan alt translucent
            Color.FromArgb(110, 255, 255, 255) // pure particle sparkles
        };

        public ParticleCanvas()
        {
            // Mouse input passes through to elements beneath the layer.
            IsHitTestVisible = false;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            SizeChanged += OnSizeChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!_isRunning)
            {
                _isRunning = true;
                _lastRenderTime = DateTime.UtcNow;
                CompositionTarget.Rendering += OnRendering;
                InitializeParticles();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_isRunning)
            {
                _isRunning = false;
                CompositionTarget.Rendering -= OnRendering;
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Seeds only while the list is empty, so resizing never moves existing particles; the
            // 50-pixel threshold skips layouts that are still zero or tiny.
            if (ActualWidth > 50 && ActualHeight > 50 && _particles.Count == 0)
            {
                InitializeParticles();
            }
        }

        private void InitializeParticles()
        {
            // Before layout the actual size is 0, so particles are spread over 1200 by 800 and
            // wrap into the real bounds as they move.
            double w = ActualWidth > 50 ? ActualWidth : 1200;
            double h = ActualHeight > 50 ? ActualHeight : 800;

            _particles.Clear();
            const int particleCount = 35; // 35 tiny particles floating on background dashboard

            for (int i = 0; i < particleCount; i++)
            {
                var colorBrush = new SolidColorBrush(ParticleColors[_rand.Next(ParticleColors.Length)]);
                // Frozen brushes are read-only, so WPF can skip change tracking when drawing them
                // every frame.
                colorBrush.Freeze();

                _particles.Add(new Particle
                {
                    X = _rand.NextDouble() * w,
                    Y = _rand.NextDouble() * h,
                    Radius = 1.2 + (_rand.NextDouble() * 3.0), // 1.2px to 4.2px tiny
                    SpeedY = 12.0 + (_rand.NextDouble() * 26.0), // 12px/sec to 38px/sec upward
                    DriftSpeed = 0.5 + (_rand.NextDouble() * 1.2), // Horizontal wander speed
                    DriftOffset = _rand.NextDouble() * Math.PI * 2,
                    Brush = colorBrush
                });
            }
        }

        private void OnRendering(object? sender, EventArgs e)
        {
            if (!_isRunning || ActualWidth <= 0 || ActualHeight <= 0) return;

            var now = DateTime.UtcNow;
            // Example: after a 2-second stall the delta is clamped to 0.1 s, so a 38 px/s particle
            // moves 3.8 px instead of 76.
            double elapsedSec = (now - _lastRenderTime).TotalSeconds;
            _lastRenderTime = now;

            // Guard against massive skips on window movement/freeze
            if (elapsedSec > 0.1) elapsedSec = 0.1;

            double w = ActualWidth;
            double h = ActualHeight;

            // Horizontal movement is at most 8 px per second because the sine stays within -1 to
            // 1; its phase comes from the wall-clock time of day.
            foreach (var p in _particles)
            {
                // Update Y coordinate (floating upward)
                p.Y -= p.SpeedY * elapsedSec;

                // Horizontal sinusoidal wandering
                p.X += Math.Sin((now.TimeOfDay.TotalSeconds * p.DriftSpeed) + p.DriftOffset) * (8.0 * elapsedSec);

                // Boundary recycle (Wrap to bottom edge when floats above top edge)
                if (p.Y < -10)
                {
                    // Restarts 10 px below the bottom edge at a random X, so it rises back into
                    // view.
                    p.Y = h + 10;
                    p.X = _rand.NextDouble() * w;
                }

                // Horizontal boundary wrapping
                if (p.X < -10) p.X = w + 10;
                else if (p.X > w + 10) p.X = -10;
            }

            // Requests a new OnRender pass with the updated positions.
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Draw frozen tiny ellipses directly to the context
            foreach (var p in _particles)
            {
                // No pen is used, so each particle is a filled circle centred on its position.
                dc.DrawEllipse(p.Brush, null, new Point(p.X, p.Y), p.Radius, p.Radius);
            }
        }
    }
}
