/*
 * Renders a tiled plan on a GL surface and turns touch gestures into plan actions.
 * OnSurfaceCreated loads tiles and builds the PlanLayer, and OnSurfaceChanged then sizes the
 * projection, reloads pins and managers, and loads the first layer once. Every frame builds view
 * and MVP matrices from the static Camera state and draws the PlanLayer. Gesture handlers convert
 * screen points into plan-relative fractions before forwarding them, so PlanLayer must exist
 * before any of them is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Opengl;
using Android.Runtime;
using Android.Views;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using zallaLia.Mobile.Android.Services.OpenGLRendering;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Android.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Plans;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;
using NorteNix.Pak;
using Matrix = Android.Opengl.Matrix;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
	public class PlanLoop : Java.Lang.Object, GLSurfaceView.IRenderer
	{
		private readonly Context _context;
		private readonly PlanSurfaceView _glSurfaceView;
		private readonly PlanViewModel _planViewModel;

		/// <summary>
		/// Stays true until the first OnSurfaceChanged, which stores that size as the reference for
		/// all later scale ratios.
		/// </summary>
		private bool _firstLoad = true;
		private float _origionalWidth;
		private float _origionalHeight;
		private bool _scaling;
		private DateTime _start;
		private DateTime _last = DateTime.Now;
		private float _scaleTowardsX;
		private float _scaleTowardsY;
		private float _pendingScrollX;
		private float _pendingScrollY;
		private readonly int _initialWidth = ImageHelper.DisplayMetrics.WidthPixels;
		private readonly int _initialHeight = ImageHelper.DisplayMetrics.HeightPixels;
		private readonly PakTileLoader _pakTileLayer;
		private PlanTileViewModel[] _tiles;
		public PlanLayer PlanLayer { get; set; }

		public PlanLoop()
		{

		}

		public PlanLoop(Context context, PlanSurfaceView glSurfaceView, PlanViewModel planViewModel)
		{
			_context = context;
			_glSurfaceView = glSurfaceView;
			_planViewModel = planViewModel;
			_planViewModel.HotspotsVisible = true;
			// Camera is static, so this setting and all camera state are shared with PlanLayer and
			// every other user of Camera.
			Camera.UseBounds = true;

			_pakTileLayer = new PakTileLoader();
		}

		public void OnDrawFrame(IGL10 gl)
		{
			Render();
		}

		public void Render()
		{
			GLES20.GlClear(GLES20.GlColorBufferBit);
			GLES20.GlClearColor(185 / 255f, 204 / 255f, 204 / 255f, 128 / 255f);
			// The eye sits at z=4 looking at the origin, which places the plan plane inside the 3
			// to 7 depth range set by OrthoM.
			Matrix.SetLookAtM(Camera.ViewMatrix, 0, 0, 0f, 4f, 0f, 0f, 0f, 0f, 1.0f, 0.0f);
			Matrix.TranslateM(Camera.ViewMatrix, 0, Camera.XLocation, -Camera.YLocation, 0);
			Matrix.ScaleM(Camera.ViewMatrix, 0, 1, -1, 1);
			// The copy is taken after translation and the Y flip but before scaling, so the two
			// matrices differ only in scale. With Scale 2.5 and zoom level 2, the factor is 1.5
			// for the normal matrix and 3 for the double-scale one.
			var doubleScaleView = new float[16];
			Camera.ViewMatrix.CopyTo(doubleScaleView, 0);
			Matrix.ScaleM(Camera.ViewMatrix, 0, Camera.Scale - TileLayer.CurrentZoomLevel + 1,
					Camera.Scale - TileLayer.CurrentZoomLevel + 1, 1);
			Matrix.ScaleM(doubleScaleView, 0, (Camera.Scale - TileLayer.CurrentZoomLevel + 1) * 2,
					(Camera.Scale - TileLayer.CurrentZoomLevel + 1) * 2, 1);
			Matrix.MultiplyMM(Camera.MvpMatrix, 0, Camera.ProjectionMatrix, 0, Camera.ViewMatrix, 0);
			Matrix.MultiplyMM(Camera.DoubleScaleMvpMatrix, 0, Camera.ProjectionMatrix, 0, doubleScaleView, 0);
			PlanLayer.Draw(true);
		}

		private void ZoomToHotspot()
		{
			// Throws if no QR code hotspot ID exists or if no hotspot matches the first one.
			var hotspot = _planViewModel.Hotspots.First(x => x.ID == _planViewModel.HotspotsFromQrCode.First());
			PointF centriod = GetCentroid(hotspot.Points);
			Camera.Scale += 0.1f;
			PlanLayer.Scale(centriod.X, centriod.Y);
			_glSurfaceView.RequestRender();
		}

		/// <summary>
		/// Treats each point's X and Y as latitude and longitude in degrees and averages them as
		/// unit vectors. 3.14 is used both to convert in and to convert back. A single point (10,
		/// 20) comes back as (10, 20), and an empty list gives (0, 0).
		/// </summary>
		private PointF GetCentroid(List<PlanHotspotPathPointViewModel> poly)
		{
			var toRadians = 3.14;

			double x = 0, y = 0, z = 0;

			for (var i = 0; i < poly.Count(); ++i)
			{
				double newlat = poly[i].XLocation;
				double newlong = poly[i].YLocation;

				newlat *= toRadians / 180.0;
				newlong *= toRadians / 180.0;

				x += Math.Cos(newlat) * Math.Cos(newlong);
				y += Math.Cos(newlat) * Math.Sin(newlong);
				z += Math.Sin(newlat);
			}

			var finalLong = Math.Atan2(y, x);
			var finalHyp = Math.Sqrt(x * x + y * y);

			return new PointF((float)(Math.Atan2(z, finalHyp) * 180 / toRadians), (float)(finalLong * 180 / toRadians));
		}

		public void OnSurfaceChanged(IGL10 gl, int width, int height)
		{
			_glSurfaceView.DisableTouch();
			_tiles = LoadTiles();
			GLES20.GlViewport(0, 0, width, height);
			if (_firstLoad)
			{
				_origionalWidth = width;
				_origionalHeight = height;
			}
			Camera.XScaleRatio = width / _origionalWidth;
			Camera.YScaleRatio = height / _origionalHeight;
			// Spans from 0 to the width ratio horizontally and from minus the height ratio to 0
			// vertically. Growing the surface from 1080 to 1920 pixels wide gives a 1.78 ratio.
			Matrix.OrthoM(Camera.ProjectionMatrix, 0, 0, width / _origionalWidth, -(height / _origionalHeight), 0f, 3, 7);
			// Captured before pins and managers reload, so Rescale can compare the old scale with
			// the new width.
			var scaleBefore = Camera.Scale;

			PlanLayer.SetScaleSizes(_planViewModel.WidthInPixels, _planViewModel.HeightInPixels, _initialWidth, _initialHeight);

			_planViewModel.ReloadPins.Execute(null);
			ReloadDataForManagers();

			if (PlanLayer != null)
				CheckToAddMissingPin();

			ResetVariables();
			PlanLayer.Rescale(scaleBefore, width);

			if (_firstLoad)
			{
				PlanLayer.LoadInitialLayer();
				_firstLoad = false;
			}
			_glSurfaceView.EnableTouch();
		}

		/// <summary>
		/// Runs each time the GL surface is created, so a new PlanLayer replaces any earlier one
		/// along with its managers.
		/// </summary>
		public void OnSurfaceCreated(IGL10 gl, EGLConfig config)
		{
			SetupGraphics();
			_tiles = LoadTiles();
			PlanLayer = new PlanLayer(_planViewModel, _tiles, 256, _glSurfaceView, _planViewModel.WidthInPixels,
					_planViewModel.HeightInPixels, _pakTileLayer);
			ReloadDataForManagers();
		}

		private void ReloadDataForManagers()
		{
			var hotspotManager = new HotspotManager(_planViewModel);
			// Takes the surface view's current size, so the pin manager is rebuilt on every size
			// change.
			var pinManager = new PinManager(_planViewModel, _context)
			{
				InitialWidth = _glSurfaceView.Width,
				InitialHeight = _glSurfaceView.Height
			};
			PlanLayer.AddManagers(pinManager, hotspotManager);
		}

		private void ResetVariables()
		{
			PlanLayer.CurrentPin = null;
			PlanLayer.DraggingPin = false;
			Camera.Lock = false;
			_glSurfaceView.PinToDuplicate = null;
		}

		private void CheckToAddMissingPin()
		{
			if (_planViewModel.Pins.Count() > PlanLayer.PinManager.All.Count())
			{
				var pinViewModel = _planViewModel.Pins.Last();
				var pin = PlanLayer.PinManager.CreatePin(pinViewModel);
				PlanLayer.AddToOverlay(pin);
				PlanLayer.CurrentPin = null;
			}
		}

		private PlanTileViewModel[] LoadTiles()
		{
			return _pakTileLayer.FactoryLoadTiles(_planViewModel, Mvx.Resolve<IPakReader>(), Mvx.Resolve<IMvxFileStore>()).ToArray();
		}

		private void SetupGraphics()
		{
			ShaderManager.Reset();
			GLES20.GlEnable(GLES20.GlBlend);
			// This blend function expects premultiplied-alpha colours. With depth testing off,
			// draw order alone decides what ends up on top.
			GLES20.GlBlendFunc(GLES20.GlOne, GLES20.GlOneMinusSrcAlpha);
			GLES20.GlDisable(GLES20.GlDepthTest);
			GLES20.GlLineWidth(8);
			GLES20.GlClear(GLES20.GlColorBufferBit);
			GLES20.GlClearColor(185 / 255f, 204 / 255f, 204 / 255f, 128 / 255f);
		}

		public void OnLongPress(float rawX, float rawY, Action<float, float> afterPressAction)
		{
			FindPositionRatio(rawX, rawY, out rawX, out rawY);
			afterPressAction(rawX, rawY);
		}

		public bool OnScale(float scaleFactor)
		{
			// The flag drops any scale event that arrives while another is still being applied.
			if (!_scaling)
			{
				_scaling = true;
				// A gesture factor of 1.1 adds 0.1 to Scale. At or below MinScale the scale is
				// clamped and the layer is not rescaled.
				Camera.Scale += scaleFactor - 1;
				if (Camera.Scale <= Camera.MinScale)
				{
					Camera.Scale = Camera.MinScale;
				}
				else
				{
					PlanLayer.Scale(_scaleTowardsX, _scaleTowardsY);
				}

				_glSurfaceView.RequestRender();
				_scaling = false;
			}

			return true;
		}

		public void OnScroll(float distanceX, float distanceY)
		{
			_start = DateTime.Now;
			// Scroll events closer than 1/120 s to the last applied one are held back, and their
			// distance is added to the next applied scroll.
			_pendingScrollX += distanceX;
			_pendingScrollY += distanceY;
			if (_start > _last + TimeSpan.FromSeconds(1.0 / 120))
			{
				// The camera gets distances as fractions of the first surface size, and PlanLayer
				// gets them as fractions of the current one. A 54-pixel drag on an original
				// 1080-pixel width moves the camera by 0.05.
				Camera.Scroll(_pendingScrollX / _origionalWidth, _pendingScrollY / _origionalHeight);
				PlanLayer.OnScroll(_pendingScrollX / _glSurfaceView.Width, _pendingScrollY / _glSurfaceView.Height);
				_glSurfaceView.RequestRender();
				_pendingScrollX = 0;
				_pendingScrollY = 0;
				_last = _start;
			}
		}

		/// <summary>
		/// Converts a screen point into a fraction of the plan. For a tap at x=540 on a 1080-pixel
		/// surface with XScaleRatio 1 and XLocation 0.1, the value is 0.5 minus 0.1. With a layer
		/// width of 2 and scale factor 1, that 0.4 becomes 0.2.
		/// </summary>
		private void FindPositionRatio(float xTap, float yTap, out float scaledX, out float scaledY)
		{
			var scaledXtap = xTap * Camera.XScaleRatio / _glSurfaceView.Width;
			// Y is divided by the surface height, as in SetScalePiviot.
			var scaledYtap = yTap * Camera.YScaleRatio / _glSurfaceView.Height;

			scaledX = (scaledXtap - Camera.XLocation) / (PlanLayer.Width * (Camera.Scale - TileLayer.CurrentZoomLevel + 1));
			scaledY = (scaledYtap - Camera.YLocation) / (PlanLayer.Height * (Camera.Scale - TileLayer.CurrentZoomLevel + 1));

		}

		/// <summary>
		/// Uses the same conversion as FindPositionRatio but stores the result as the pivot that
		/// OnScale zooms toward.
		/// </summary>
		public void SetScalePiviot(float focusX, float focusY)
		{
			var scaledXtap = focusX * Camera.XScaleRatio / _glSurfaceView.Width;
			var scaledYtap = focusY * Camera.YScaleRatio / _glSurfaceView.Height;

			_scaleTowardsX = (scaledXtap - Camera.XLocation) / (PlanLayer.Width * (Camera.Scale - TileLayer.CurrentZoomLevel + 1));
			_scaleTowardsY = (scaledYtap - Camera.YLocation) / (PlanLayer.Height * (Camera.Scale - TileLayer.CurrentZoomLevel + 1));
		}

		public void AddPin(float x, float y)
		{
			PlanLayer.LongPressEvent(x, y);
			_glSurfaceView.RequestRender();
		}

		public void OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			// Velocities are negated and divided by the surface size, so they reach PlanLayer as
			// surface fractions per second.
			PlanLayer.OnFling(-velocityX / _glSurfaceView.Width, -velocityY / _glSurfaceView.Height, _glSurfaceView);
		}

		public void OnTapUp(float xTapLocation, float yTapLocation)
		{
			FindPositionRatio(xTapLocation, yTapLocation, out xTapLocation, out yTapLocation);
			PlanLayer.TapEventUp(xTapLocation, yTapLocation);
		}

		public void OnTouchUp(float rawX, float rawY)
		{
			// Unlike tap, down and long press, the raw screen coordinates are passed on without
			// conversion.
			PlanLayer.TouchEventUp(rawX, rawY);
		}

		public void OnDown(float rawX, float rawY)
		{
			FindPositionRatio(rawX, rawY, out rawX, out rawY);
			PlanLayer.OnDown(rawX, rawY);
		}
	}
}
