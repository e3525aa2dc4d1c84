/*
 * Camera and screen helpers centered on mapping world positions to screen points that stay on
 * screen. Static fields cache the main camera, an overlay canvas, the four screen edge segments
 * and a screen rectangle. Each cache is rebuilt lazily from its property getter.
 * WorldToScreenBounded reads the screen rectangle and the edge segments. When a target is behind
 * the camera or off screen, it returns the point where the direction toward that target meets the
 * screen border.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Telranex.Math;

namespace Telranex
{
    public class CameraUtils
    {
        private static float screenBoundsWidth = undefinedScreenValue;
        private static float screenBoundsHeight = undefinedScreenValue;
        /// <summary>
        /// The four screen edges, rebuilt in place by ScreenBoundSegment, so callers receive the
        /// same list instance every time.
        /// </summary>
        private static List<Segment> _screenBoundSegments = new List<Segment>();
        private static Camera _mainCamera;
        private static Camera _playerCamera;
        private static Canvas _canvas;
        private const float undefinedScreenValue = 0;
        private static BoundingRect _screenBounds;

        /// <summary>
        /// Refetches Camera.main whenever the cached camera is destroyed, disabled or inactive in
        /// the hierarchy, so the result follows camera switches.
        /// </summary>
        public static Camera MainCamera
        {
            get
            {
                if (_mainCamera == null || !_mainCamera.enabled || !_mainCamera.gameObject.activeInHierarchy)
                {
                    _mainCamera = Camera.main;
                }

                return _mainCamera;
            }
        }

        public static Camera PlayerCamera => MainCamera;

        static Canvas Canvas
        {
            get
            {
                if (_canvas == null)
                {
                    // Searches inactive objects too and takes the first root canvas in
                    // screen-space overlay mode. Once one is found, it is cached and not searched
                    // again.
                    _canvas = UnityEngine.Object.FindObjectsOfType<Canvas>(true).FirstOrDefault(x => x.isRootCanvas && x.renderMode == RenderMode.ScreenSpaceOverlay);
                }

                return _canvas;
            }
        }

        static float ScreenWidth => Screen.width;
        static float ScreenHeight => Screen.height;
        static public List<Segment> ScreenBoundSegment
        {
            get
            {
                // The edges run in a loop: bottom, right, top, left. Each segment's end is the
                // next segment's start, covering the whole screen rectangle in pixels.
                if (NeedUpdateScreenBounds())
                {
                    float zeroCoord = 0;
                    _screenBoundSegments.Clear();
                    var sideA = new Segment(Vector2.zero, new Vector2(ScreenWidth, zeroCoord));
                    _screenBoundSegments.Add(sideA);

                    var sideB = new Segment(new Vector2(ScreenWidth, zeroCoord), new Vector2(ScreenWidth, ScreenHeight));
                    _screenBoundSegments.Add(sideB);

                    var sideC = new Segment(new Vector2(ScreenWidth, ScreenHeight), new Vector2(zeroCoord, ScreenHeight));
                    _screenBoundSegments.Add(sideC);

                    var sideD = new Segment(new Vector2(zeroCoord, ScreenHeight), Vector2.zero);
                    _screenBoundSegments.Add(sideD);
                }

                return _screenBoundSegments;
            }
        }

        static BoundingRect ScreenBounds
        {
            get
            {
                // Rebuilt whenever the cached rectangle's size differs from the current screen
                // size, so resolution changes are picked up.
                if (_screenBounds.Equals(null) || _screenBounds.Bounds.size.x != ScreenWidth || _screenBounds.Bounds.size.y != ScreenHeight)
                {
                    _screenBounds = new BoundingRect(new Vector2(ScreenWidth / 2, ScreenHeight / 2), new Vector2(ScreenWidth, ScreenHeight));
                }

                return _screenBounds;
            }
        }

        /// <summary>
        /// Returns the plain screen point when the target is in front of the camera and on screen.
        /// Otherwise it returns the point where a ray from the screen center toward the target
        /// meets the screen border. z is always 0.
        /// </summary>
        public static Vector3 WorldToScreenBounded(Camera camera, Vector3 worldPosition)
        {
            float angle = Vector3.Angle(camera.transform.forward, worldPosition - camera.transform.position);
            Vector3 result = camera.WorldToScreenPoint(worldPosition);
            result.z = 0;

            // WorldToScreenPoint also yields a point for targets behind the camera, so the angle
            // test is needed to reject those.
            if (angle < 90f && ScreenBounds.Contains(result))
            {
                return result;
            }

            Vector3 direction = Vector3.ProjectOnPlane(worldPosition - camera.transform.position, camera.transform.forward);
            // In camera-local space, x and y line up with screen right and up. This lets the
            // projected direction be used directly as a screen direction.
            direction = Quaternion.Inverse(camera.transform.rotation) * direction;

            if (direction == Vector3.zero)
            {
                // Straight ahead or straight behind gives no sideways direction, so left is used
                // as an arbitrary fallback.
                direction = Vector3.left;
            }

            // The length max(width, height) is always longer than half the screen diagonal. So the
            // segment from the screen center always reaches past the border.
            direction = direction.normalized * Mathf.Max(ScreenWidth, ScreenHeight);

            Vector3 screenCenter = new Vector3(ScreenWidth, ScreenHeight) / 2;
            Vector3 endPoint = screenCenter + direction;

            Vector2 intersectionPoint = Vector2.zero;

            foreach (var screenSegment in ScreenBoundSegment)
            {
                if (VectorUtils.GetSegmentsIntersection(
                screenCenter, endPoint, screenSegment.startPoint, screenSegment.endPoint, out intersectionPoint))
                {
                    break;
                }
            }

            // If no edge intersects, the result stays Vector2.zero.
            return intersectionPoint;
        }

        /// <summary>
        /// Returns false as soon as either the stored width or the stored height approximately
        /// matches the current screen.
        /// </summary>
        static bool NeedUpdateScreenBounds()
        {
            if (Mathf.Approximately(screenBoundsWidth, ScreenWidth) || Mathf.Approximately(screenBoundsHeight, ScreenHeight))
            {
                return false;
            }

            return true;
        }
    }
}
