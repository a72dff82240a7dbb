/*
 * Draws a pull handle: a filled bar with rounded bottom corners and three dots in a row at its
 * centre. Sizes are given in dp and converted to pixels in Init. The fill color comes from a color
 * resource looked up by name, and both colors can be changed later through setters that redraw the
 * view.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Com.Evletro.Common.Droid.Util.UI;

namespace Com.Evletro.Companion.Droid.Views
{
    public class AndroidPullHandlerView : View
    {
        private Paint _fillPaint;
        private Paint _foregroundPaint;
        /// <summary>
        /// Starting values only; every constructor calls Init, which replaces them with converted
        /// dp sizes.
        /// </summary>
        private int _dotsRadius = 5;
        private int _dotsDistance = 5;
        private int _roundedRectRadius = 10;
        private int _roundedRectHalf = 10;

        public void SetForegroundColor(Color color)
        {
            _foregroundPaint.Color = color;
            // Invalidate schedules OnDraw, so a new color shows on the next frame.
            Invalidate();
        }

        public void SetFillColor(Color color)
        {
            _fillPaint.Color = color;
            Invalidate();
        }

        public AndroidPullHandlerView(Context context) : base(context)
        {
            this.Init();
        }

        public AndroidPullHandlerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Init();
        }

        public AndroidPullHandlerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            this.Init();
        }

        private void Init()
        {
            this._dotsRadius = AndroidUIHelper.ConvertDpToPixelAsInt(2.5, base.Context);
            this._dotsDistance = AndroidUIHelper.ConvertDpToPixelAsInt(10, base.Context);
            this._roundedRectRadius = AndroidUIHelper.ConvertDpToPixelAsInt(5, base.Context);
            this._roundedRectHalf = AndroidUIHelper.ConvertDpToPixelAsInt(15, base.Context);

            this._fillPaint = new Paint(PaintFlags.AntiAlias);

            // GetIdentifier returns 0 when the package has no color of that name, so red is used
            // instead.
            int colorId = Resources.GetIdentifier(@"corporate_identity_primary_color_dark", @"color", base.Context.PackageName);

            if (colorId > 0)
            {
                _fillPaint.Color = Resources.GetColor(colorId);
            }
            else
            {
                _fillPaint.Color = Color.Red;
            }

            _fillPaint.SetStyle(Paint.Style.Fill);

            this._foregroundPaint = new Paint(PaintFlags.AntiAlias);
            this._foregroundPaint.Color = Color.White;
            this._foregroundPaint.SetStyle(Paint.Style.Fill);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Takes whatever size the parent's spec offers, ignoring the spec mode, so the handle
            // fills the space it is given.
            int width = View.MeasureSpec.GetSize(widthMeasureSpec);
            int height = View.MeasureSpec.GetSize(heightMeasureSpec);

            if (width < 0)
            {
                width = 0;
            }

            if (height < 0)
            {
                height = 0;
            }

            SetMeasuredDimension(width, height);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            var centerX = MeasuredWidth / 2;
            var centerY = MeasuredHeight / 2;

            // The plain rectangle stops _roundedRectHalf above the bottom and the rounded one
            // covers the last two halves, so their overlap hides the rounded top corners; e.g.
            // height 150 px and half 45 px give a plain part 0–105 and a rounded part 60–150.
            canvas.DrawRect(0, 0, MeasuredWidth, MeasuredHeight - _roundedRectHalf, _fillPaint);
            canvas.DrawRoundRect(new RectF(0, MeasuredHeight - _roundedRectHalf * 2, MeasuredWidth, MeasuredHeight), _roundedRectRadius, _roundedRectRadius, _fillPaint);

            // One dot at the centre and one each side at _dotsDistance, e.g. width 300 px and
            // distance 30 px put dots at x 120, 150 and 180.
            canvas.DrawCircle(centerX, centerY, _dotsRadius, _foregroundPaint);
            canvas.DrawCircle(centerX - _dotsDistance, centerY, _dotsRadius, _foregroundPaint);
            canvas.DrawCircle(centerX + _dotsDistance, centerY, _dotsRadius, _foregroundPaint);
        }
    }
}
