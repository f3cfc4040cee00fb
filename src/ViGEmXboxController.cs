/*
 * Drives a virtual Xbox 360 pad through the ViGEm client. The constructor plugs in one virtual
 * controller with automatic reporting turned off, and each Apply call rebuilds a full report from
 * a ControllerState and a MappingConfig and sends it at once. Apply clears every button, writes
 * the mapped axes with range conversion, folds all mapped actions into one pressed flag per Xbox
 * button, then submits. The two enums are the targets a mapping can name, with None meaning
 * unassigned. Dispose disconnects the pad, and later Apply calls do nothing.
 */
using System;
using System.Collections.Generic;
using Nefarius.ViGEm.Client;
using Nefarius.ViGEm.Client.Targets;
using Nefarius.ViGEm.Client.Targets.Xbox360;

namespace VSteerReceiver
{
    public enum XboxButtonTarget
    {
        None,
        A, B, X, Y,
        LB, RB, Back, Start,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        LeftThumb, RightThumb
    }

    public enum XboxAxisTarget
    {
        None,
        LeftThumbX, LeftThumbY,
        RightThumbX, RightThumbY,
        LeftTrigger, RightTrigger
    }

    public class ViGEmXboxController : IDisposable
    {
        /// <summary>
        /// The client holds the connection to the ViGEm bus; the controller is created from it, and
        /// both are released together in Dispose.
        /// </summary>
        private readonly ViGEmClient _client;
        private readonly IXbox360Controller _controller;
        private bool _disposed;

        public ViGEmXboxController()
        {
            _client = new ViGEmClient();
            _controller = _client.CreateXbox360Controller();
            // With automatic reporting off, the button and axis changes made in Apply reach the
            // bus only through the single SubmitReport call, so a half-built state is not sent.
            _controller.AutoSubmitReport = false;
            _controller.Connect();
        }

        public void Apply(ControllerState state, MappingConfig map)
        {
            // After Dispose, calls return here instead of touching the disconnected controller.
            if (_disposed) return;

            // 1. Reset all button states to false.
            // This ensures that physical inputs not assigned in the current map are cleared.
            ResetButtons();

            // 2. Apply dynamic axes
            ApplyAxis(map.Steer, state.Steer, true);
            ApplyAxis(map.AxisY, state.AxisY, true);
            ApplyAxis(map.LookX, state.LookX, true);
            ApplyAxis(map.LookY, state.LookY, true);

            // 3. Accelerate & Brake (hybrid auto-selection)
            float accelVal = state.AccelAxis > 0.05f ? state.AccelAxis : (state.AccelBtn ? 1f : 0f);
            ApplyAxis(map.AccelAxis, accelVal, false);

            float brakeVal = state.BrakeAxis > 0.05f ? state.BrakeAxis : (state.BrakeBtn ? 1f : 0f);
            ApplyAxis(map.BrakeAxis, brakeVal, false);

            // 4. Gather flags dynamically to avoid overwritten conflicts
            var btnStates = new Dictionary<Xbox360Button, bool>();

            // Values are OR-ed per Xbox button, so when two actions share a button, a released one
            // cannot undo a pressed one merged earlier.
            void Merge(XboxButtonTarget target, bool pressed)
            {
                if (target == XboxButtonTarget.None) return;
                var xboxBtn = target switch
                {
                    XboxButtonTarget.A => Xbox360Button.A,
                    XboxButtonTarget.B => Xbox360Button.B,
                    XboxButtonTarget.X => Xbox360Button.X,
                    XboxButtonTarget.Y => Xbox360Button.Y,
                    XboxButtonTarget.LB => Xbox360Button.LeftShoulder,
                    XboxButtonTarget.RB => Xbox360Button.RightShoulder,
                    XboxButtonTarget.Back => Xbox360Button.Back,
                    XboxButtonTarget.Start => Xbox360Button.Start,
                    XboxButtonTarget.DPadUp => Xbox360Button.Up,
                    XboxButtonTarget.DPadDown => Xbox360Button.Down,
                    XboxButtonTarget.DPadLeft => Xbox360Button.Left,
                    XboxButtonTarget.DPadRight => Xbox360Button.Right,
                    XboxButtonTarget.LeftThumb => Xbox360Button.LeftThumb,
                    XboxButtonTarget.RightThumb => Xbox360Button.RightThumb,
                    _ => (Xbox360Button?)null
                };
                if (xboxBtn == null) return;
                if (btnStates.ContainsKey(xboxBtn)) btnStates[xboxBtn] |= pressed;
                else btnStates[xboxBtn] = pressed;
            }

            Merge(map.AccelBtn, state.AccelBtn);
            Merge(map.BrakeBtn, state.BrakeBtn);
            Merge(map.Handbrake, state.Handbrake);
            Merge(map.Horn, state.Horn);
            Merge(map.Camera, state.Camera);
            Merge(map.DpadLeft, state.DpadLeft);
            Merge(map.DpadRight, state.DpadRight);
            Merge(map.Menu, state.Menu);
            Merge(map.Enter, state.Enter);
            Merge(map.Map, state.Map);
            Merge(map.Nitro, state.Nitro);
            Merge(map.Custom1, state.Custom.Length > 0 && state.Custom[0]);
            Merge(map.Custom2, state.Custom.Length > 1 && state.Custom[1]);
            Merge(map.Custom3, state.Custom.Length > 2 && state.Custom[2]);
            Merge(map.Custom4, state.Custom.Length > 3 && state.Custom[3]);
            Merge(map.Custom5, state.Custom.Length > 4 && state.Custom[4]);
            Merge(map.Custom6, state.Custom.Length > 5 && state.Custom[5]);

            // 5. Apply pressed flags
            foreach (var kvp in btnStates)
            {
                if (kvp.Value) _controller.SetButtonState(kvp.Key, true);
            }

            _controller.SubmitReport();
        }

        /// <summary>
        /// Covers every button Merge can produce, so a button whose action was unmapped or released
        /// since the last report goes back to up.
        /// </summary>
        private void ResetButtons()
        {
            _controller.SetButtonState(Xbox360Button.A, false);
            _controller.SetButtonState(Xbox360Button.B, false);
            _controller.SetButtonState(Xbox360Button.X, false);
            _controller.SetButtonState(Xbox360Button.Y, false);
            _controller.SetButtonState(Xbox360Button.LeftShoulder, false);
            _controller.SetButtonState(Xbox360Button.RightShoulder, false);
            _controller.SetButtonState(Xbox360Button.Back, false);
            _controller.SetButtonState(Xbox360Button.Start, false);
            _controller.SetButtonState(Xbox360Button.LeftThumb, false);
            _controller.SetButtonState(Xbox360Button.RightThumb, false);
            _controller.SetButtonState(Xbox360Button.Up, false);
            _controller.SetButtonState(Xbox360Button.Down, false);
            _controller.SetButtonState(Xbox360Button.Left, false);
            _controller.SetButtonState(Xbox360Button.Right, false);
        }

        private void ApplyAxis(XboxAxisTarget target, float value, bool bipolar)
        {
            if (target == XboxAxisTarget.None) return;
            switch (target)
            {
                case XboxAxisTarget.LeftThumbX:
                    _controller.SetAxisValue(Xbox360Axis.LeftThumbX, ToThumb(value, bipolar));
                    break;
                case XboxAxisTarget.LeftThumbY:
                    _controller.SetAxisValue(Xbox360Axis.LeftThumbY, ToThumb(value, bipolar));
                    break;
                case XboxAxisTarget.RightThumbX:
                    _controller.SetAxisValue(Xbox360Axis.RightThumbX, ToThumb(value, bipolar));
                    break;
                case XboxAxisTarget.RightThumbY:
                    _controller.SetAxisValue(Xbox360Axis.RightThumbY, ToThumb(value, bipolar));
                    break;
                case XboxAxisTarget.LeftTrigger:
                    _controller.SetSliderValue(Xbox360Slider.LeftTrigger, ToTrigger(value, bipolar));
                    break;
                case XboxAxisTarget.RightTrigger:
                    _controller.SetSliderValue(Xbox360Slider.RightTrigger, ToTrigger(value, bipolar));
                    break;
            }
        }

        /// <summary>
        /// Bipolar input maps -1..1 to -32767..32767; unipolar input such as accelerate covers only
        /// the positive half, so 0.5 gives 16383.
        /// </summary>
        private static short ToThumb(float v, bool bipolar)
        {
            v = bipolar ? Math.Clamp(v, -1f, 1f) : Math.Clamp(v, 0f, 1f);
            return (short)(v * short.MaxValue);
        }

        /// <summary>
        /// Bipolar input is first shifted to 0..1, so a centered stick leaves the trigger half
        /// pressed: -1 gives 0, 0 gives 127 and 1 gives 255.
        /// </summary>
        private static byte ToTrigger(float v, bool bipolar)
        {
            if (bipolar) v = (v + 1f) / 2f;
            v = Math.Clamp(v, 0f, 1f);
            return (byte)(v * byte.MaxValue);
        }

        /// <summary>
        /// Repeated calls return early. Failures while disconnecting or disposing are swallowed, so
        /// the client is still released if Disconnect throws.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            try { _controller.Disconnect(); } catch { }
            try { _client.Dispose(); } catch { }
        }
    }
}
