// Stand-in for the TouchTracking library (not served here): touch event data and the effect that reports touches.
using System;
using Xamarin.Forms;

namespace TouchTracking
{
    public enum TouchActionType
    {
        Pressed,
        Moved,
        Released,
        Cancelled
    }

    public struct TouchTrackingPoint
    {
        public TouchTrackingPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }

        public float Y { get; }
    }

    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, TouchTrackingPoint location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        public long Id { get; }

        public TouchActionType Type { get; }

        public TouchTrackingPoint Location { get; }

        public bool IsInContact { get; }
    }

    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}

namespace TouchTracking.Forms
{
    public class TouchEffect : RoutingEffect
    {
        public TouchEffect() : base("TouchTracking.TouchEffect")
        {
        }

        /// <summary>
        /// When true the element keeps getting a touch's events after the finger leaves it.
        /// </summary>
        public bool Capture { get; set; }

        public event TouchActionEventHandler TouchAction;

        /// <summary>
        /// Called by the platform when the user touches the element the effect is attached to.
        /// </summary>
        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}
