// Stand-in of the Silverlight host: brushes, transforms, geometry, animation, effects and input
// types of System.Windows.Media and System.Windows.Input that src/ and its XAML use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SkiaSharp;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            Color color = new Color();
            color.A = a;
            color.R = r;
            color.G = g;
            color.B = b;
            return color;
        }
    }

    /// <summary>
    /// Brushes hold no colour and are never drawn by this stub's Renderer, unlike Silverlight,
    /// where they paint fills and strokes.
    /// </summary>
    public class Brush : DependencyObject
    {
    }

    public class GradientStop : DependencyObject
    {
    }

    public class LinearGradientBrush : Brush
    {
        public LinearGradientBrush()
        {
            GradientStops = new List<GradientStop>();
        }

        public List<GradientStop> GradientStops { get; private set; }
    }

    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public abstract class Transform : DependencyObject
    {
        internal abstract SKMatrix ToMatrix();
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }

        internal override SKMatrix ToMatrix()
        {
            return SKMatrix.CreateTranslation((float)X, (float)Y);
        }
    }

    public class ScaleTransform : Transform
    {
        public ScaleTransform()
        {
            ScaleX = 1.0;
            ScaleY = 1.0;
        }

        public double ScaleX { get; set; }
        public double ScaleY { get; set; }

        internal override SKMatrix ToMatrix()
        {
            return SKMatrix.CreateScale((float)ScaleX, (float)ScaleY);
        }
    }

    public class RotateTransform : Transform
    {
        public double Angle { get; set; }

        internal override SKMatrix ToMatrix()
        {
            return SKMatrix.CreateRotationDegrees((float)Angle);
        }
    }

    public abstract class Geometry : DependencyObject
    {
        internal abstract SKPath ToPath();

        public Rect Bounds
        {
            get
            {
                SKRect bounds = ToPath().Bounds;
                return new Rect(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
            }
        }
    }

    public abstract class PathSegment : DependencyObject
    {
    }

    public class LineSegment : PathSegment
    {
        public Point Point { get; set; }
    }

    public class PathSegmentCollection : Collection<PathSegment>
    {
    }

    public class PathFigure : DependencyObject
    {
        public PathFigure()
        {
            Segments = new PathSegmentCollection();
        }

        public Point StartPoint { get; set; }
        public bool IsClosed { get; set; }
        public PathSegmentCollection Segments { get; set; }
    }

    public class PathFigureCollection : Collection<PathFigure>
    {
    }

    public class PathGeometry : Geometry
    {
        public PathGeometry()
        {
            Figures = new PathFigureCollection();
        }

        public PathFigureCollection Figures { get; set; }

        internal override SKPath ToPath()
        {
            SKPathBuilder path = new SKPathBuilder();
            foreach (PathFigure figure in Figures)
            {
                path.MoveTo((float)figure.StartPoint.X, (float)figure.StartPoint.Y);
                foreach (PathSegment segment in figure.Segments)
                {
                    LineSegment line = segment as LineSegment;
                    if (line != null)
                    {
                        path.LineTo((float)line.Point.X, (float)line.Point.Y);
                    }
                }
                if (figure.IsClosed)
                {
                    path.Close();
                }
            }
            return path.Detach();
        }
    }

    /// <summary>
    /// Raised once a frame by the host's loop.
    /// </summary>
    public static class CompositionTarget
    {
        public static event EventHandler Rendering;

        internal static void Reset()
        {
            Rendering = null;
        }

        internal static void RaiseRendering()
        {
            if (Rendering != null)
            {
                // Handlers get EventArgs.Empty here, so a cast of the args to RenderingEventArgs,
                // which works in Silverlight, fails in this stub.
                Rendering(null, EventArgs.Empty);
            }
        }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
    }

    public class DoubleAnimation : Timeline
    {
    }

    /// <summary>
    /// Begin and Stop do nothing; nothing is animated.
    /// </summary>
    public class Storyboard : Timeline
    {
        public Storyboard()
        {
            Children = new List<Timeline>();
        }

        public List<Timeline> Children { get; private set; }

        public void Begin()
        {
        }

        public void Stop()
        {
        }
    }
}

namespace System.Windows.Media.Effects
{
    public class Effect : DependencyObject
    {
    }

    public class BlurEffect : Effect
    {
        public BlurEffect()
        {
            Radius = 5.0;
        }

        public double Radius { get; set; }
    }
}

namespace System.Windows.Input
{
    public class Cursor
    {
    }

    public static class Cursors
    {
        public static readonly Cursor Arrow = new Cursor();
        public static readonly Cursor Hand = new Cursor();
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        internal Point RootPoint;

        /// <summary>
        /// The point relative to the element, or to the page when it is null.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            // The offset adds only Canvas.Left and Canvas.Top, so RenderTransforms and the
            // arranging of other panels are left out, unlike Silverlight's GetPosition, which
            // takes both into account.
            Point offset = SilverlightHost.OffsetOf(relativeTo);
            return new Point(RootPoint.X - offset.X, RootPoint.Y - offset.Y);
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
        public int ClickCount { get; internal set; }
    }
}
