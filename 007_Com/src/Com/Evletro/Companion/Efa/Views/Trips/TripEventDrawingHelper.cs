/*
 * Produces the narrow vertical trip-line drawings for trip events as EvletroGeometry objects. The
 * constructor reads sizes and colors from application resources into public properties.
 * GetTripVisualizationView then stores the requested width and height, derives the center and line
 * strip from them, builds the dashed-line style, and dispatches on TripEventDrawingType to one
 * protected virtual builder. Each builder stacks rectangles, circles and lines into a new
 * geometry. The builders read instance fields set during that call, so they give meaningful
 * results only when reached through it, and each call overwrites those fields.
 */
using Com.Evletro.Common.Efa.Views.Geometry;

using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    using Point = Xamarin.Forms.Point;

    /// <summary>
    /// Subclasses can override SetParameters, SetEvletroDashedLineProperties or any builder to
    /// change sizes, colors or shapes for one event type.
    /// </summary>
    public class TripEventDrawingHelper
    {
        // ---------- Public Properties ----------

        // Enter Vehicle
        public double EnterVehicleCircleCenterY { get; set; }

        // Exit Vehicle
        public double ExitVehicleCircleCenterY { get; set; }

        // Enter and Exit Vehicle
        public double CircleRadiusVehicleOutside { get; set; }

        /// <summary>
        /// Circle center Y used only by GetDepartureDetailFirstAndLastAtOnce. The rectangle in that
        /// builder still ends at ExitVehicleCircleCenterY.
        /// </summary>
        public double FirstAndLastAtOnceExitVehicleCircleCenterY { get; set; }

        // Enter and Exit Vehicle
        public double EnterAndExitVehcileInnerCircleRadius { get; set; }

        // Enter and Exit Vehicle
        public double StrokeCircle { get; set; }

        // Start and end walk
        public double StartAndEndWalkCircleCenterY { get; set; }

        // Start and end walk
        public double WalkCircleRadius { get; set; }

        // Pass Through
        public double PassThroughStopWalkCircleRadius { get; set; }

        /// <summary>
        /// Radius of the stop circle in GetPassThrough and GetPassThroughStopVehicleFading.
        /// </summary>
        public double PassThroughStopVehicleCircleRadius { get; set; }

        /// <summary>
        /// Used unchanged by GetPassThrough; the fading variant adds Translation to it.
        /// </summary>
        public double PassThroughStopVehicleCircleCenterY { get; set; }

        /// <summary>
        /// Stroke width of every dashed walking line.
        /// </summary>
        public double LineWidthWalking { get; set; }

        /// <summary>
        /// Width of the vehicle strip; SetHelperParameters centers it on _centerX.
        /// </summary>
        public double LineWidthVehicle { get; set; }

        /// <summary>
        /// Walking line color, and the stroke color of the walk start and end circles.
        /// </summary>
        public Color ColorWalkPrimary { get; set; }

        /// <summary>
        /// Fill color of the walk start and end circles.
        /// </summary>
        public Color ColorWalkSecondary { get; set; }

        /// <summary>
        /// Fill color of vehicle strips and of the outer and inner vehicle circles. It is also the
        /// end color of the fading gradient.
        /// </summary>
        public Color ColorMotPrimary { get; set; }

        /// <summary>
        /// Stop circle fill, and the stroke color of the inner enter and exit circles.
        /// </summary>
        public Color ColorMotSecondary { get; set; }

        /// <summary>
        /// Vertical offset used only for the fading pass-through circle. SetParameters does not
        /// load it, so it stays 0 unless a caller or subclass sets it.
        /// </summary>
        public double Translation { get; set; }

        // ---------- Private members ----------

        double _lineRectangleStartX;

        /// <summary>
        /// Right edge of the vehicle strip; together with _lineRectangleStartX it is recomputed on
        /// every GetTripVisualizationView call.
        /// </summary>
        double _lineRectangleEndX;

        /// <summary>
        /// Horizontal center of the drawing, where every circle and line is placed.
        /// </summary>
        double _centerX;

        double _centerY;

        double _width;

        double _height;

        /// <summary>
        /// Bottom edge used by strips that run the full height, one unit past _height.
        /// </summary>
        double _heightPlusSafetyPixel;

        /// <summary>
        /// Dash pattern for walking lines, rebuilt on every GetTripVisualizationView call.
        /// </summary>
        Com.Evletro.Common.Efa.Views.Geometry.EvletroDashedLineProperties _evletroDashedLineProperties;

        /// <summary>
        /// Each member maps to exactly one builder in GetTripVisualizationView.
        /// </summary>
        public enum TripEventDrawingType
        {
            EnterVehicle,
            PassThroughStopVehicleFading,
            PassThrough,
            ExitVehicleAndReachedDestination,
            ExitVehicleAndWalk,
            StartWalk,
            EndWalkAndReachedDestination,
            TurnInstructionWalk,
            ConnectionInfo97,
            DepartureDetailFirstAndLastAtOnce,
        };

        // ---------- Public Methods ----------

        public TripEventDrawingHelper()
        {
            // SetParameters is virtual and runs from this constructor, so an override runs before
            // a subclass constructor body has set that subclass's own fields.
            SetParameters();
        }

        /// <summary>
        /// Returns a new geometry on each call. For example, width 40 and height 60 with type
        /// EnterVehicle set the center to 20 and the strip bottom to 61. GetEnterVehicle is then
        /// called, and the result is marked as not accessible.
        /// </summary>
        public EvletroGeometry GetTripVisualizationView(double width,
                                   double height,
                                   TripEventDrawingType type)
        {
            _width = width;
            _height = height;

            // Must run before the builders, because they read _centerX, the strip edges and
            // _heightPlusSafetyPixel that it computes.
            SetHelperParameters();

            // The dash intervals are read from resources again on every call, so they follow the
            // current resource values.
            SetEvletroDashedLineProperties();

            EvletroGeometry geometry;

            switch (type)
            {
                case TripEventDrawingType.PassThroughStopVehicleFading:
                    geometry = GetPassThroughStopVehicleFading();
                    break;
                case TripEventDrawingType.EnterVehicle:
                    geometry = GetEnterVehicle();
                    break;
                case TripEventDrawingType.PassThrough:
                    geometry = GetPassThrough();
                    break;
                case TripEventDrawingType.ExitVehicleAndReachedDestination:
                    geometry = GetExitVehicleAndReachedDestination();
                    break;
                case TripEventDrawingType.ExitVehicleAndWalk:
                    geometry = GetExitVehicleAndWalk();
                    break;
                case TripEventDrawingType.StartWalk:
                    geometry = GetStartWalk();
                    break;
                case TripEventDrawingType.EndWalkAndReachedDestination:
                    geometry = GetEndWalkAndReachedDestination();
                    break;
                case TripEventDrawingType.TurnInstructionWalk:
                    geometry = GetTurnInstructionWalk();
                    break;
                case TripEventDrawingType.ConnectionInfo97:
                    geometry = GetConnectionInfo97();
                    break;
                case TripEventDrawingType.DepartureDetailFirstAndLastAtOnce:
                    geometry = GetDepartureDetailFirstAndLastAtOnce();
                    break;
                default:
                    // An enum value with no case, such as one cast from an unlisted int, gives an
                    // empty geometry instead of an exception.
                    geometry = new EvletroGeometry();
                    break;
            }

            // Keeps the drawing out of the accessibility tree, so screen readers skip it.
            geometry.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            return geometry;
        }

        // ---------- Implementation helper functions ----------

        // --- Touchdown and Liftoff functions ---

        protected virtual EvletroGeometry GetPassThroughStopVehicleFading()
        {
            EvletroGeometry evletroGeometry = new EvletroGeometry();

            // Gradient brush from White at stop 0.00 to ColorMotPrimary at stop 0.40. It is passed
            // to the strip below along with the plain primary color.
            EvletroBrush evletroBrush = new EvletroBrush(new double[] { 0.00, 0.40 },
                                            new Color[] { Color.White, ColorMotPrimary },
                                            90, new Point(0, 0), new Point(1, 1));

            // The strip runs from the top to one unit below the height and uses the gradient
            // brush.
            evletroGeometry.AddGeometry(new EvletroRectangle(evletroGeometry, _lineRectangleStartX, 0,
                                                  _lineRectangleEndX, _heightPlusSafetyPixel, 0,
                                                  ColorMotPrimary, evletroBrush));

            // Unlike GetPassThrough, the circle is shifted down by Translation. With Translation 0
            // it sits exactly where GetPassThrough puts it.
            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                    _centerX,
                                                    PassThroughStopVehicleCircleCenterY + Translation,
                                                    PassThroughStopVehicleCircleRadius,
                                                    ColorMotSecondary));

            return evletroGeometry;
        }

        protected virtual EvletroGeometry GetEnterVehicle()
        {
            EvletroGeometry evletroGeometry = new EvletroGeometry();

            // The strip starts at the circle's center rather than at 0, so the line shows only
            // from the stop downward.
            evletroGeometry.AddGeometry(new EvletroRectangle(evletroGeometry, _lineRectangleStartX,
                                                  EnterVehicleCircleCenterY,
                                                  _lineRectangleEndX, _heightPlusSafetyPixel,
                                                  0, ColorMotPrimary));

            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                    _centerX,
                                                    EnterVehicleCircleCenterY,
                                                    CircleRadiusVehicleOutside,
                                                    ColorMotPrimary));

            // Second circle on the same center with EnterAndExitVehcileInnerCircleRadius, stroked
            // StrokeCircle wide in ColorMotSecondary.
            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                    _centerX,
                                                    EnterVehicleCircleCenterY,
                                                    EnterAndExitVehcileInnerCircleRadius,
                                                    ColorMotPrimary,
                                                    StrokeCircle, ColorMotSecondary));

            return evletroGeometry;
        }

        protected virtual EvletroGeometry GetPassThrough()
        {
            EvletroGeometry evletroGeometry = new EvletroGeometry();

            // Solid full-height strip with a stop circle and no gradient or offset: the vehicle
            // passes this stop.
            evletroGeometry.AddGeometry(new EvletroRectangle(evletroGeometry, _lineRectangleStartX,
                                                  0,
                                                  _lineRectangleEndX, _heightPlusSafetyPixel,
                                                  0, ColorMotPrimary));

            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                    _centerX,
                                                    PassThroughStopVehicleCircleCenterY,
                                                    PassThroughStopVehicleCircleRadius,
                                                    ColorMotSecondary));

            return evletroGeometry;
        }

        protected virtual EvletroGeometry GetExitVehicleAndReachedDestination()
        {
            EvletroGeometry evletroGeometry = new EvletroGeometry();

            // The strip runs from the top only down to the exit circle's center, so the line ends
            // at this stop.
            evletroGeometry.AddGeometry(new EvletroRectangle(evletroGeometry, _lineRectangleStartX, 0,
                                                  _lineRectangleEndX, ExitVehicleCircleCenterY,
                                                  0, ColorMotPrimary));

            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                    _centerX,
                                                    ExitVehicleCircleCenterY,
                                                    CircleRadiusVehicleOutside,
                                                    ColorMotPrimary));

            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                    _centerX,
                                                    ExitVehicleCircleCenterY,
                                                    EnterAndExitVehcileInnerCircleRadius,
                                                    ColorMotPrimary,
                                                    StrokeCircle, ColorMotSecondary));
            return evletroGeometry;
        }

        protected virtual EvletroGeometry GetExitVehicleAndWalk()
        {
            EvletroGeometry evletroGeometry = new EvletroGeometry();

            evletroGeometry.AddGeometry(new EvletroRectangle(evletroGeometry, _lineRectangleStartX, 0,
                                                  _lineRectangleEndX, ExitVehicleCircleCenterY,
                                                  0, ColorMotPrimary));

            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                    _centerX,
                                                    ExitVehicleCircleCenterY,
                                                    CircleRadiusVehicleOutside,
                                                    ColorMotPrimary));

            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                    _centerX,
                                                    ExitVehicleCircleCenterY,
                                                    EnterAndExitVehcileInnerCircleRadius,
                                                    ColorMotPrimary,
                                                    StrokeCircle, ColorMotSecondary));

            // The dashed walking line starts at the lower edge of the outer circle and runs to the
            // bottom. For example, center Y 20 and radius 8 start the line at 28.
            evletroGeometry.AddGeometry(new EvletroLine(evletroGeometry, _centerX,
                                                    ExitVehicleCircleCenterY + CircleRadiusVehicleOutside,
                                                    _centerX, _height,
                                                    LineWidthWalking, ColorWalkPrimary,
                                                    _evletroDashedLineProperties));
            return evletroGeometry;

        }

        protected virtual EvletroGeometry GetStartWalk()
        {
            EvletroGeometry evletroGeometry = new EvletroGeometry();

            // Walk circle filled with the secondary walk color and stroked with the primary one.
            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                    _centerX, StartAndEndWalkCircleCenterY,
                                                    WalkCircleRadius, ColorWalkSecondary,
                                                    StrokeCircle, ColorWalkPrimary));

            // The line starts at twice the circle's center Y. For example, a center Y of 10 starts
            // the line at 20 and runs it to _height.
            evletroGeometry.AddGeometry(new EvletroLine(evletroGeometry, _centerX,
                                                    StartAndEndWalkCircleCenterY * 2,
                                                    _centerX, _height,
                                                    LineWidthWalking, ColorWalkPrimary,
                                                    _evletroDashedLineProperties));

            return evletroGeometry;
        }


        protected virtual EvletroGeometry GetEndWalkAndReachedDestination()
        {
            EvletroGeometry evletroGeometry = new EvletroGeometry();
            // Only the circle is drawn, with no line below it, because the walk ends here.
            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                    _centerX, StartAndEndWalkCircleCenterY,
                                                    WalkCircleRadius, ColorWalkSecondary,
                                                    StrokeCircle, ColorWalkPrimary));
            return evletroGeometry;
        }

        protected virtual EvletroGeometry GetTurnInstructionWalk()
        {
            EvletroGeometry evletroGeometry = new EvletroGeometry();

            // The center Y equals the radius, so the circle's top touches y = 0. For example,
            // radius 5 gives the center (_centerX, 5).
            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                    _centerX, PassThroughStopWalkCircleRadius,
                                                    PassThroughStopWalkCircleRadius, ColorWalkPrimary));


            // A dashed line over the full height, from 0 to _height, so it passes through the
            // circle.
            evletroGeometry.AddGeometry(new EvletroLine(evletroGeometry, _centerX,
                                                    0,
                                                    _centerX, _height,
                                                    LineWidthWalking, ColorWalkPrimary,
                                                    _evletroDashedLineProperties));

            return evletroGeometry;
        }

        protected virtual EvletroGeometry GetConnectionInfo97()
        {
            EvletroGeometry evletroGeometry = new EvletroGeometry();

            // Same circles as GetEnterVehicle, but the strip covers the full height from 0 instead
            // of starting at the circle.
            evletroGeometry.AddGeometry(new EvletroRectangle(evletroGeometry, _lineRectangleStartX, 0,
                                                  _lineRectangleEndX, _heightPlusSafetyPixel,
                                                  0, ColorMotPrimary));

            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                  _centerX,
                                                  EnterVehicleCircleCenterY,
                                                  CircleRadiusVehicleOutside,
                                                  ColorMotPrimary));

            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                    _centerX,
                                                    EnterVehicleCircleCenterY,
                                                    EnterAndExitVehcileInnerCircleRadius,
                                                    ColorMotPrimary,
                                                    StrokeCircle, ColorMotSecondary));

            return evletroGeometry;
        }

        protected virtual EvletroGeometry GetDepartureDetailFirstAndLastAtOnce()
        {
            EvletroGeometry evletroGeometry = new EvletroGeometry();

            // The strip ends at ExitVehicleCircleCenterY, while both circles use
            // FirstAndLastAtOnceExitVehicleCircleCenterY.
            evletroGeometry.AddGeometry(new EvletroRectangle(evletroGeometry, _lineRectangleStartX, 0,
                                                  _lineRectangleEndX, ExitVehicleCircleCenterY,
                                                  0, ColorMotPrimary));

            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                    _centerX,
                                                    FirstAndLastAtOnceExitVehicleCircleCenterY,
                                                    CircleRadiusVehicleOutside,
                                                    ColorMotPrimary));

            evletroGeometry.AddGeometry(new EvletroCircle(evletroGeometry,
                                                    _centerX,
                                                    FirstAndLastAtOnceExitVehicleCircleCenterY,
                                                    EnterAndExitVehcileInnerCircleRadius,
                                                    ColorMotPrimary,
                                                    StrokeCircle, ColorMotSecondary));

            return evletroGeometry;
        }

        private void SetHelperParameters()
        {
            // For width 40 and height 60 this gives a center of (20, 30).
            _centerX = _width / 2;
            _centerY = _height / 2;

            // With width 40 and LineWidthVehicle 6, the strip spans x = 17 to 23, centered on 20.
            _lineRectangleStartX = _width / 2 - LineWidthVehicle / 2;
            _lineRectangleEndX = _width / 2 + LineWidthVehicle / 2;

            // Full-height strips end here, one unit past the requested height. Height 60 gives 61.
            _heightPlusSafetyPixel = _height + 1;
        }


        protected virtual void SetParameters()
        {
            // Each lookup casts the stored object. A missing key, or a value not stored as exactly
            // this type (for example an int where a double is expected), throws here during
            // construction.
            EnterVehicleCircleCenterY = (double)Xamarin.Forms.Application.Current.Resources["EnterVehicleCircleCenterY"];
            ExitVehicleCircleCenterY = (double)Xamarin.Forms.Application.Current.Resources["ExitVehicleCircleCenterY"];
            // Several resource keys differ from the property names they fill. Here
            // EnterAndExitVehcileCircleRadius fills CircleRadiusVehicleOutside, and below
            // WalkLineWidth and VehicleLineWidth fill LineWidthWalking and LineWidthVehicle.
            CircleRadiusVehicleOutside = (double)Xamarin.Forms.Application.Current.Resources["EnterAndExitVehcileCircleRadius"];
            FirstAndLastAtOnceExitVehicleCircleCenterY = (double)Xamarin.Forms.Application.Current.Resources["FirstAndLastAtOnceExitVehicleCircleCenterY"];
            EnterAndExitVehcileInnerCircleRadius = (double)Xamarin.Forms.Application.Current.Resources["EnterAndExitVehcileInnerCircleRadius"];
            StrokeCircle = (double)Xamarin.Forms.Application.Current.Resources["StrokeCircle"];
            StartAndEndWalkCircleCenterY = (double)Xamarin.Forms.Application.Current.Resources["StartAndEndWalkCircleCenterY"];
            WalkCircleRadius = (double)Xamarin.Forms.Application.Current.Resources["WalkCircleRadius"];
            PassThroughStopWalkCircleRadius = (double)Xamarin.Forms.Application.Current.Resources["PassThroughStopWalkCircleRadius"];
            PassThroughStopVehicleCircleRadius = (double)Xamarin.Forms.Application.Current.Resources["PassThroughStopVehicleCircleRadius"];
            PassThroughStopVehicleCircleCenterY = (double)Xamarin.Forms.Application.Current.Resources["PassThroughStopVehicleCircleCenterY"];
            LineWidthWalking = (double)Xamarin.Forms.Application.Current.Resources["WalkLineWidth"];
            LineWidthVehicle = (double)Xamarin.Forms.Application.Current.Resources["VehicleLineWidth"];
            // Colors must be stored as Xamarin.Forms Color values for these casts to succeed.
            ColorWalkPrimary = ((Color)Xamarin.Forms.Application.Current.Resources["DrawingWalkPrimaryColor"]);
            ColorWalkSecondary = ((Color)Xamarin.Forms.Application.Current.Resources["DrawingWalkSecondaryColor"]);
            ColorMotPrimary = ((Color)Xamarin.Forms.Application.Current.Resources["DrawingMOTDefaultPrimaryColor"]);
            ColorMotSecondary = ((Color)Xamarin.Forms.Application.Current.Resources["DrawingMOTDefaultSecondaryColor"]);
        }

        protected virtual void SetEvletroDashedLineProperties()
        {
            // A phase of 0 starts the dash pattern at the beginning of its first interval.
            float phase = 0;
            double intervalOne = (double)Xamarin.Forms.Application.Current.Resources["DrawingDashedLineInterval1"];
            double intervalTwo = (double)Xamarin.Forms.Application.Current.Resources["DrawingDashedLineInterval2"];
            // Two dash intervals, one for the dash and one for the gap; they are cast to float as
            // EvletroDashedLineProperties takes them.
            float[] intervals = { (float)intervalOne, (float)intervalTwo };

            // Replaces the previous properties object. Every walking line added after this in the
            // same call shares this one instance.
            _evletroDashedLineProperties = new EvletroDashedLineProperties(phase, intervals);
        }
    }
}
