/*
 * Detects a long press on an Android view and runs the command that LongPressedEffect holds for
 * the element. OnAttached hooks Control_Touch to the native control's touch events, or to the
 * container when there is no control, and OnDetached unhooks from the same one. The attached flag
 * keeps either step from running twice. On touch down the handler records each pointer's position
 * and the event time. A move that drifts too far clears that time, and a later event more than 800
 * ms after the down fires the command once.
 */
using Android.Views;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using TMM.Pages.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("TMM")]
[assembly: ExportEffect(typeof(TMM.AndroidLongPressedEffect), "LongPressedEffect")]
namespace TMM
{
    public class AndroidLongPressedEffect : PlatformEffect
    {
        bool attached;

        public static void Initialize() { }

        /// <summary>
        /// Event time of the pending touch down in milliseconds, or null when no long press is
        /// pending because the touch moved, the command already fired, or an error occurred.
        /// </summary>
        double? currentMotionEventTime;
        /// <summary>
        /// Start position of each pointer, keyed by pointer index. It is rebuilt on every touch
        /// down.
        /// </summary>
        Dictionary<int, Tuple<float, float>> initialTouchpositions = new Dictionary<int, Tuple<float, float>>();

        protected override void OnAttached()
        {
            if (!attached)
            {
                if (Control != null)
                {
                    Control.Touch += Control_Touch;
                }
                else
                {
                    Container.Touch += Control_Touch;
                }
                attached = true;
            }
        }

        void Control_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {
            try
            {
                if (e.Event.Action == MotionEventActions.Down)
                {
                    // Old positions are cleared first, so indexes from an earlier gesture cannot
                    // be compared with this one.
                    initialTouchpositions.Clear();
                    for (int i = 0; i < e.Event.PointerCount; i++)
                    {
                        initialTouchpositions.Add(i, new Tuple<float, float>(e.Event.GetX(i), e.Event.GetY(i)));
                    }
                    currentMotionEventTime = e.Event.EventTime;
                }
                else if (e.Event.Action == MotionEventActions.Move)
                {
                    for (int i = 0; i < e.Event.PointerCount; i++)
                    {
                        for (int j = 0; j < e.Event.HistorySize; j++)
                        {
                            float historicalX = e.Event.GetHistoricalX(i, j);
                            float historicalY = e.Event.GetHistoricalY(i, j);

                            // Uses the sum of the x and y distances from the start, checked only
                            // on historical samples. For example, a start of (100,100) and a
                            // sample of (130,125) gives 30+25=55, which is above 50 and cancels
                            // the press. A pointer index missing from the dictionary throws, and
                            // the catch then cancels the press.
                            if (Math.Abs(historicalX - initialTouchpositions[i].Item1) + Math.Abs(historicalY - initialTouchpositions[i].Item2) > 50)
                            {
                                currentMotionEventTime = null;
                            }
                        }
                    }
                }

                // There is no timer, so this check only runs when a touch event arrives. For
                // example, a down at 1000 ms followed by a move at 1850 ms fires the command, but
                // a finger that stays perfectly still and sends no events does not.
                if (currentMotionEventTime != null && e.Event.EventTime > currentMotionEventTime + 800)
                {
                    ICommand command = LongPressedEffect.GetCommand(Element);
                    command?.Execute(LongPressedEffect.GetCommandParameter(Element));
                    // Clearing the time means the command runs at most once per touch down.
                    currentMotionEventTime = null;
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and the pending press is dropped, so a half-handled gesture
                // cannot fire later.
                LOG.E("Control_Touch", ex);
                currentMotionEventTime = null;
            }
        }

        protected override void OnDetached()
        {
            if (attached)
            {
                if (Control != null)
                {
                    Control.Touch -= Control_Touch;
                }
                else
                {
                    Container.Touch -= Control_Touch;
                }
                attached = false;
            }
        }
    }
}
