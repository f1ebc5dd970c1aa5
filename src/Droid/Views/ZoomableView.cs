/*
 * Pans and zooms its first child by drawing it translated and scaled according to one shared
 * ViewState, and handles every touch gesture itself. Scroll moves the content, fling starts an
 * OverScroller, and pinch or double tap change the scale around a focus point. Taps and long
 * presses are forwarded to the child as new events in unscaled content coordinates. Each layout
 * pass calls InitializeScale, which recomputes the fit-to-width minimum scale whenever a size
 * changes, and SetPosition clamps the position on every move. DispatchDraw advances the fling and
 * zoom animations and posts another frame until both stop. SaveBundle and the constructor's bundle
 * carry ViewState across recreation.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Animation;
using Android.Support.V4.View;
using JalvaLix.Droid.Interfaces;
using Java.Lang;
using Math = System.Math;

namespace JalvaLix.Droid.Views
{
	public class ZoomableView : ViewGroup, IViewInvalidator, ScaleGestureDetector.IOnScaleGestureListener, GestureDetector.IOnGestureListener, GestureDetector.IOnDoubleTapListener
	{
		readonly GestureDetector _gestureDectector;
		readonly ScaleGestureDetector _scaleGestureDetector;
		readonly ViewState _viewState;
		ViewState _previousViewState;
		Zoomer _zoomer;
		OverScroller _scroller;
		/// <summary>
		/// Scale never settles above 1, so content is not kept magnified past its natural size; the
		/// lower bound is MinScale, computed per layout.
		/// </summary>
		const float MAX_SCALE = 1f;

		/// <summary>
		/// Recomputed in SetPosition as view size minus scaled content size, so it is 0 or negative
		/// whenever content is larger than the view.
		/// </summary>
		readonly Point _minPosition;
		/// <summary>
		/// Stays at (0,0) in this class, so the content's left and top edges never move past the
		/// view's left and top edges.
		/// </summary>
		readonly PointF _maxPosition;
		/// <summary>
		/// Fraction of the scaled content under the gesture focus, for example 0.5 for the middle;
		/// ScaleTo keeps that point fixed on screen.
		/// </summary>
		PointF _focusRatio;

		int _viewWidth;
		int _viewHeight;

		/// <summary>
		/// DateTime ticks when the last pinch ended; a fling within FLING_SLOP (300 ms) of this is
		/// ignored.
		/// </summary>
		long _scaleEndedTicks;
		bool _isFlinging;
		const long FLING_SLOP = 300;

		/// <summary>
		/// Non-null only until the first InitializeScale that runs to completion, which uses it to
		/// keep the restored scale.
		/// </summary>
		Bundle _zoomBundle;

		public ZoomableView (Activity activity, Bundle zoomBundle) : base (activity)
		{
			_zoomer = new Zoomer (activity);
			_scroller = new OverScroller (activity);
			_viewState = new ViewState ();
			_gestureDectector = new GestureDetector (activity, this);
			_scaleGestureDetector = new ScaleGestureDetector (activity, this);
			_maxPosition = new PointF (0, 0);
			_minPosition = new Point (0, 0);
			_focusRatio = new PointF (0, 0);
			_viewState.Scale = MAX_SCALE;
			_viewState.MinScale = MAX_SCALE;
			_scaleEndedTicks = 0;

			_zoomBundle = zoomBundle;
			if (ZoomBundleIsInitialized) 
			{
				// The restored state replaces the new ViewState, overwriting the Scale and
				// MinScale set just above.
				_viewState = (ViewState) zoomBundle.GetSerializable ("viewState");
			}

			LayoutParameters = new LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
		}

		View Content 
		{
			get { return GetChildAt (0); }
		}

		int ContentWidth 
		{
			get { return Content != null ? Content.Width : 0; }
		}

		int ContentHeight 
		{
			get { return Content != null ? Content.Height : 0; }
		}

		/// <summary>
		/// A width of 0 means the child has not been laid out yet, and no transform can be
		/// computed.
		/// </summary>
		bool ContentIsMeasured 
		{
			get { return Content != null && Content.Width != 0; }
		}

		bool ZoomBundleIsInitialized 
		{
			get { return _zoomBundle != null; }
		}

		bool PreviousViewStateIsInitialized 
		{
			get { return _previousViewState != null; }
		}

		bool ContentWidthHasChanged 
		{
			get { return _viewState.ContentWidth != ContentWidth; }
		}

		bool ContentHeightHasChanged 
		{
			get { return _viewState.ContentHeight != ContentHeight; }
		}

		bool ViewWidthHasChanged 
		{
			get { return _viewState.ViewWidth != _viewWidth; }
		}

		bool ViewHeightHasChanged 
		{
			get { return _viewState.ViewHeight != _viewHeight; }
		}

		bool AnyDimensionHasChanged 
		{
			get { return ContentWidthHasChanged || ContentHeightHasChanged || ViewWidthHasChanged || ViewHeightHasChanged; }
		}

		/// <summary>
		/// Flags the state so the next InitializeScale keeps the current scale, clamped to the new
		/// minimum, instead of resetting to fit-to-width.
		/// </summary>
		public void ContentChanged(bool invalidate = true)
		{
			_previousViewState = _viewState;

			if (invalidate) 
			{
				Invalidate ();
				RequestLayout ();
			}
		}

		public void RequestInvalidate()
		{
			Invalidate ();
		}

		protected override void OnConfigurationChanged(Configuration newConfig)
		{
			base.OnConfigurationChanged (newConfig);
			// Only flags the state here; the redraw and layout requests are skipped.
			ContentChanged (false);
		}

		/// <summary>
		/// Children are placed at (0,0) at their measured size, with the pan and zoom applied only
		/// at draw time. The measured view size is then recorded for InitializeScale to compare.
		/// </summary>
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			var count = ChildCount;
			for (int i = 0; i < count; i++)
			{
				View child = GetChildAt(i);
				if (child.Visibility != ViewStates.Gone)
				{
					child.Layout(0, 0, child.MeasuredWidth, child.MeasuredHeight);
				}
			}
			_viewWidth = MeasuredWidth;
			_viewHeight = MeasuredHeight;
			InitializeScale ();
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int width = MeasureSpec.GetSize(widthMeasureSpec);
			int height = MeasureSpec.GetSize(heightMeasureSpec);
			// Unspecified mode lets the child measure as large as it wants, so content can exceed
			// the view and be panned. Because that mode's bits are zero, passing these specs to
			// SetMeasuredDimension sets the plain sizes.
			widthMeasureSpec = MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Unspecified);
			heightMeasureSpec = MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Unspecified);
			SetMeasuredDimension(widthMeasureSpec, heightMeasureSpec);

			var count = ChildCount;
			for (int i = 0; i < count; i++)
			{
				View child = GetChildAt(i);
				if (child.Visibility != ViewStates.Gone)
				{
					MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
				}
			}

		}
			
		protected override void DispatchDraw (Canvas canvas)
		{
			// Until the child has a width, nothing is drawn and another layout and draw are
			// requested.
			if (!ContentIsMeasured) 
			{
				Invalidate ();
				RequestLayout ();
				return;
			}

			bool needsInvalidate = false;
			// Each frame moves the fling one step, and SetPosition clamps it to the bounds.
			if (_scroller.ComputeScrollOffset ()) 
			{
				SetPosition (_scroller.CurrX, _scroller.CurrY);
				needsInvalidate = true;
			}
			// Taps, long presses and pinch starts are ignored while this is true.
			_isFlinging = !_scroller.IsFinished;

			if (_zoomer.ComputeZoom ()) 
			{
				ScaleTo (_zoomer.CurrentZoom, _focusRatio);
				needsInvalidate = true;
			}

			if (needsInvalidate) 
			{
				// Schedules the next frame while either animation is still moving.
				ViewCompat.PostInvalidateOnAnimation (this);
			}

			canvas.Save ();
			// Translating before scaling maps content point c to screen at Position + c * Scale;
			// for example with Scale 0.5 and PositionX -100, content x 400 is drawn at 100.
			canvas.Translate (_viewState.PositionX, _viewState.PositionY);
			canvas.Scale (_viewState.Scale, _viewState.Scale);
			base.DispatchDraw (canvas);
			canvas.Restore ();
		}

		/// <summary>
		/// Intercepting every event keeps all gestures here; the child only receives the events
		/// built in OnSingleTapConfirmed and OnLongPress.
		/// </summary>
		public override bool OnInterceptTouchEvent (MotionEvent ev)
		{
			// always true to avoid child views being eaten up
			return true;
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			// Both detectors see each event, so scrolling and pinching can come from the same
			// stream.
			_gestureDectector.OnTouchEvent (e);
			_scaleGestureDetector.OnTouchEvent (e);
			return true;
		}

		/// <summary>
		/// The key "viewState" matches the one the constructor reads back.
		/// </summary>
		public Bundle SaveBundle()
		{
			var bundle = new Bundle();
			bundle.PutSerializable ("viewState", _viewState);
			return bundle;
		}

		public bool OnDown(MotionEvent e)
		{
			return false;
		}

		/// <summary>
		/// Flings that start within FLING_SLOP milliseconds of a pinch ending are dropped.
		/// Otherwise any running fling is stopped and a new one starts from the current position,
		/// bounded by _minPosition and _maxPosition.
		/// </summary>
		public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{

			// this is a crappy hack.. but it's better than the alternative
			// since a fling is generally preceeded by a scale, something is fishy
			if (DateTime.Now.Ticks - _scaleEndedTicks < TimeSpan.FromMilliseconds(FLING_SLOP).Ticks)
			{
				return false;
			}

			_isFlinging = true;
			_scroller.ForceFinished (true);
			_scroller.Fling ((int)_viewState.PositionX, (int)_viewState.PositionY, (int)velocityX, (int)velocityY,
				_minPosition.X, (int)_maxPosition.X, _minPosition.Y, (int)_maxPosition.Y);
			ViewCompat.PostInvalidateOnAnimation (this);
			return true;
		}

		/// <summary>
		/// Maps the press into content coordinates by adding the absolute pan offset and dividing
		/// by scale; for example touch x 50, PositionX -150 and Scale 0.5 give (50 + 150) / 0.5 =
		/// 400. Only a Down event is sent to the child, with no matching Up.
		/// </summary>
		public void OnLongPress(MotionEvent e)
		{
            if (_isFlinging)
			{
				return;
			}

            float xCordinate = e.GetX();
            float yCordinate = e.GetY();

            xCordinate += Math.Abs(_viewState.PositionX);
            yCordinate += Math.Abs(_viewState.PositionY);

            xCordinate /= _viewState.Scale;
            yCordinate /= _viewState.Scale;

            var downTime = SystemClock.UptimeMillis();
			var eventTime = downTime + 700;

            var eventClone = MotionEvent.Obtain(downTime, eventTime, MotionEventActions.Down, xCordinate, yCordinate, 0);
            GetChildAt(0).DispatchTouchEvent(eventClone);
		}

		public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
		{
			// The detector reports distance as previous minus current position, so subtracting it
			// moves the content with the finger.
			SetPosition (_viewState.PositionX - distanceX, _viewState.PositionY - distanceY);
			Invalidate ();
			RequestLayout ();
			return true;
		}

		public void OnShowPress(MotionEvent e)
		{
		}

		public bool OnSingleTapUp(MotionEvent e)
		{
			return false;
		}

		public bool OnScale(ScaleGestureDetector detector)
		{
			// Factors below 0.01 are rejected, keeping a single event from shrinking the scale
			// almost to zero.
			if (detector.ScaleFactor < 0.01)
			{
				return false;
			}

			var newScale = _viewState.Scale * detector.ScaleFactor;
			// Zooms around the focus ratio captured in OnScaleBegin, not the pinch's current
			// focus. The scale is not clamped during the gesture; OnScaleEnd corrects it
			// afterward.
			ScaleTo (newScale, _focusRatio);
			Invalidate ();
			RequestLayout ();
			return true;
		}

		public bool OnScaleBegin(ScaleGestureDetector detector)
		{
            if (_isFlinging)
			{
				return false;
			}

			// Example: FocusX 300, PositionX -100, ContentWidth 1600 and Scale 0.5 give (300 +
			// 100) / 800 = 0.5, the middle of the content.
			_focusRatio.X = (detector.FocusX - _viewState.PositionX) / (_viewState.ContentWidth * _viewState.Scale); 
			_focusRatio.Y = (detector.FocusY - _viewState.PositionY) / (_viewState.ContentHeight * _viewState.Scale); 

			return true;
		}

		public void OnScaleEnd(ScaleGestureDetector detector)
		{
			// If the pinch left the scale outside MinScale to 1, the Zoomer animates it back to
			// the nearer bound; for example 1.3 goes back to 1.
			if (_viewState.Scale < _viewState.MinScale || _viewState.Scale > MAX_SCALE)
			{
				_zoomer.ForceFinished (true);
				float destScale = System.Math.Max (_viewState.MinScale, System.Math.Min (_viewState.Scale, MAX_SCALE));
				_zoomer.StartZoom (_viewState.Scale, destScale);
				ViewCompat.PostInvalidateOnAnimation (this);
			}

			// The time is recorded on every pinch end, whether or not a correction started.
			_scaleEndedTicks = System.DateTime.Now.Ticks;
		}

		/// <summary>
		/// Toggles the zoom. Below 1 it zooms to 1 around the tapped point; at 1 it zooms out to
		/// MinScale around the previous focus ratio.
		/// </summary>
		public bool OnDoubleTap(MotionEvent e)
		{
			float destinationScale;
			if (_viewState.Scale < MAX_SCALE) 
			{
				_focusRatio.X = (e.GetX() - _viewState.PositionX) / (_viewState.ContentWidth * _viewState.Scale);
				_focusRatio.Y = (e.GetY() - _viewState.PositionY) / (_viewState.ContentHeight * _viewState.Scale);
				destinationScale = MAX_SCALE;
			} 
			else 
			{
				destinationScale = _viewState.MinScale;
			}

			_zoomer.ForceFinished (true);
			_zoomer.StartZoom (_viewState.Scale, destinationScale);
			ViewCompat.PostInvalidateOnAnimation (this);
			return true;
		}

		public bool OnDoubleTapEvent(MotionEvent e)
		{
			return true;
		}

		/// <summary>
		/// Rebuilds the tap as a Down and an Up 100 ms apart, at the same content coordinates
		/// OnLongPress uses, and returns true even though the child's response is not checked.
		/// </summary>
		public bool OnSingleTapConfirmed(MotionEvent e)
		{
            if (_isFlinging)
			{
				return false;
			}

            float xCordinate = e.GetX();
            float yCordinate = e.GetY();

            xCordinate += Math.Abs(_viewState.PositionX);
            yCordinate += Math.Abs(_viewState.PositionY);

            xCordinate /= _viewState.Scale;
            yCordinate /= _viewState.Scale;

            var downTime = SystemClock.UptimeMillis();
            var eventTime = downTime + 100;
            var upTime = eventTime + 100;

            var eventClone = MotionEvent.Obtain(downTime, eventTime, MotionEventActions.Down, xCordinate, yCordinate, 0);
            var eventClone2 = MotionEvent.Obtain(eventTime, upTime, MotionEventActions.Up, xCordinate, yCordinate, 0);

            GetChildAt(0).DispatchTouchEvent(eventClone);
            GetChildAt(0).DispatchTouchEvent(eventClone2);
            //                           ^ IMPORTANT! dispatch to the child, not ourselves

            return true;
		}

		/// <summary>
		/// Keeps the focus point fixed on screen by shifting the position by how far that point
		/// moved under the new scale. Example: ContentWidth 1000, ratio 0.5, scale from 0.5 to 1:
		/// the point moves from 250 to 500, so the position drops by 250 before SetPosition clamps
		/// it.
		/// </summary>
		void ScaleTo(float scale, PointF focusRatio)
		{
			var originalCenterX = _viewState.Scale * _viewState.ContentWidth * focusRatio.X;
			var originalCenterY = _viewState.Scale * _viewState.ContentHeight * focusRatio.Y;

			_viewState.Scale = scale;

			var newCenterX = _viewState.ContentWidth * _viewState.Scale * focusRatio.X;
			var newCenterY = _viewState.ContentHeight * _viewState.Scale * focusRatio.Y;

			var newPositionX = _viewState.PositionX + originalCenterX - newCenterX;
			var newPositionY = _viewState.PositionY + originalCenterY - newCenterY;

			var newPosition = new PointF (newPositionX, newPositionY);
			SetPosition(newPosition.X, newPosition.Y);
		}

		/// <summary>
		/// Runs on each layout but changes nothing until the child is measured and a view or
		/// content size differs from the sizes stored in ViewState.
		/// </summary>
		void InitializeScale()
		{
			if (!ContentIsMeasured)
			{
				return;
			}
           
			if (!AnyDimensionHasChanged)
			{
				return;
			}

			// True when the view is fully zoomed out, checked against the old MinScale before it
			// is recomputed below.
			var scaleIsSmallerThanOne = Math.Abs(_viewState.Scale - _viewState.MinScale) < float.Epsilon;

			_viewState.ContentWidth = ContentWidth;
			_viewState.ContentHeight = ContentHeight;
			_viewState.ViewWidth = _viewWidth;
			_viewState.ViewHeight = _viewHeight;

			if (_viewState.ContentWidth > _viewState.ViewWidth) 
			{
				// Fits the content's width to the view; for example a view 800 wide and content
				// 1600 wide give 0.5. Content that already fits stays at 1.
				_viewState.MinScale = (float)_viewState.ViewWidth / _viewState.ContentWidth;
			} 
			else 
			{
				_viewState.MinScale = 1f;
			}

			// A flagged previous state keeps the current scale unless the view was fully zoomed
			// out; otherwise a restored bundle keeps its scale; otherwise the view starts fitted.
			// All three results stay at or above the new MinScale.
			if (PreviousViewStateIsInitialized && !scaleIsSmallerThanOne) 
			{
				_viewState.Scale = Math.Max (_previousViewState.Scale, _viewState.MinScale);
			} 
			else if (ZoomBundleIsInitialized) 
			{
				_viewState.Scale = Math.Max (_viewState.Scale, _viewState.MinScale);
			}
			else
			{
				_viewState.Scale = _viewState.MinScale;
			}

			// Re-clamps the existing position to the new sizes and scale.
			SetPosition (_viewState.PositionX, _viewState.PositionY);

			// Clearing both means later layouts fall back to the fit-to-width path unless
			// ContentChanged or a new bundle sets them again.
			_zoomBundle = null;
			_previousViewState = null;
		}

		/// <summary>
		/// Clamps each axis to view size minus scaled content, up to 0; an axis where the scaled
		/// content is smaller than the view is pinned to 0. Example: view 800 and content 2000 at
		/// scale 0.5 give a range of -200 to 0, so x = -300 becomes -200.
		/// </summary>
		void SetPosition(float x, float y)
		{
			var position = new PointF { X = x, Y = y };

			var contentWidth = _viewState.ContentWidth * _viewState.Scale;
			var contentHeight = _viewState.ContentHeight * _viewState.Scale;

			_minPosition.X = (int)(_viewState.ViewWidth - contentWidth);
			_minPosition.Y = (int)(_viewState.ViewHeight - contentHeight);

			position.X = Math.Max (_minPosition.X, Math.Min (x, _maxPosition.X));
			position.Y = Math.Max (_minPosition.Y, Math.Min (y, _maxPosition.Y));

			if (_viewState.ViewWidth > contentWidth)
			{
				position.X = _maxPosition.X;
			}

			if (_viewState.ViewHeight > contentHeight)
			{
				position.Y = _maxPosition.Y;
			}

			_viewState.PositionX = position.X;
			_viewState.PositionY = position.Y;
		}

		/// <summary>
		/// Serializable so it can go into a Bundle. The four sizes are the values seen by the last
		/// InitializeScale and are used to detect size changes.
		/// </summary>
		class ViewState : Java.Lang.Object, Java.IO.ISerializable
		{
			public float Scale { get; set; }
			public float MinScale { get; set; }
			public int ViewWidth { get; set; }
			public int ViewHeight { get; set; }
			public int ContentWidth { get; set; }
			public int ContentHeight { get; set; }
			public float PositionX { get; set; }
			public float PositionY { get; set; }
		}

		/// <summary>
		/// Wraps a ValueAnimator that runs on its own; ZoomableView polls CurrentZoom through
		/// ComputeZoom on each frame.
		/// </summary>
		class Zoomer
		{
			readonly DecelerateInterpolator _interpolator;
			readonly int _animationDurationMillis;
			float _currentZoom;
			bool _finished = true;
			ValueAnimator _animator;
			float _startZoom;
			float _endZoom;

			public Zoomer(Activity activity)
			{
				_interpolator = new DecelerateInterpolator ();
				// The duration is the platform's short animation time.
				_animationDurationMillis = activity.Resources.GetInteger (Android.Resource.Integer.ConfigShortAnimTime);
			}

			public float CurrentZoom 
			{
				get { return _currentZoom; }
			}

			/// <summary>
			/// Only changes the flag ComputeZoom reads; the animator keeps running.
			/// </summary>
			public void ForceFinished(bool finished)
			{
				_finished = finished;
			}

			public void AbortAnimation()
			{
				_finished = true;
				_currentZoom = _endZoom;
				if (_animator != null)
				{
					_animator.End ();
				}
			}


			public void StartZoom (float startZoom, float endZoom)
			{
				_startZoom = startZoom;
				_endZoom = endZoom;
				_currentZoom = _startZoom;

				_animator = ValueAnimator.OfFloat (_startZoom, _endZoom);
				_animator.SetInterpolator (_interpolator);
				_animator.SetDuration (_animationDurationMillis);
				_animator.Start ();

				_finished = false;
			}

			/// <summary>
			/// Returns true one last time after the animator stops, so the final value is still
			/// applied before it reports finished.
			/// </summary>
			public bool ComputeZoom()
			{
				if (_finished)
				{
					return false;
				}

				if (!_animator.IsRunning)
				{
					_finished = true;
				}

				_currentZoom = (float)_animator.AnimatedValue;
				return true;
			}
		}

	}
}
