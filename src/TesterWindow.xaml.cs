/*
 * Shows a live preview of the virtual Xbox pad. UpdateState takes the same controller state and
 * mapping that drive the output and works out which Xbox buttons and axes each mapped action lands
 * on. It then recolors or moves the named shapes from the XAML layout to match. The drawing is
 * queued on the window's dispatcher, so UpdateState can be called from a non-UI thread, and the
 * two local helpers read the captured state and map when the queued work runs. OnSourceInitialized
 * separately asks the desktop window manager for a dark title bar once the native window exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VSteerReceiver
{
    public partial class TesterWindow : Window
    {
        /// <summary>
        /// Native desktop window manager call; the value is passed by reference together with its
        /// size in bytes, and the returned status code is ignored by the callers below.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("dwmapi.dll", PreserveSig = true)]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The native handle only exists once the source is initialized, which is why this runs
            // here and not in the constructor.
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            // Enforce dark mode natively via DWM API
            int useDarkModeValue = 1;
            // DWMWA_USE_IMMERSIVE_DARK_MODE = 20 on Windows 10 20H1+ and Windows 11
            DwmSetWindowAttribute(hwnd, 20, ref useDarkModeValue, 4);
            // Fallback for older Windows 10 builds
            DwmSetWindowAttribute(hwnd, 19, ref useDarkModeValue, 4);
        }

        public TesterWindow()
        {
            InitializeComponent();
        }

        public void UpdateState(ControllerState state, MappingConfig map)
        {
            // InvokeAsync queues the update on the UI thread and returns without waiting, so the
            // caller is not held up by rendering.
            Dispatcher.InvokeAsync(() =>
            {
                var pressedBrush = Brushes.Black;
                var idleBrush = Brushes.White;

                // Face buttons
                BtnA.Fill = IsBtn(XboxButtonTarget.A) ? pressedBrush : idleBrush;
                BtnB.Fill = IsBtn(XboxButtonTarget.B) ? pressedBrush : idleBrush;
                BtnX.Fill = IsBtn(XboxButtonTarget.X) ? pressedBrush : idleBrush;
                BtnY.Fill = IsBtn(XboxButtonTarget.Y) ? pressedBrush : idleBrush;

                // Shoulders
                BtnLB.Fill = IsBtn(XboxButtonTarget.LB) ? pressedBrush : idleBrush;
                BtnRB.Fill = IsBtn(XboxButtonTarget.RB) ? pressedBrush : idleBrush;
                BtnStart.Fill = IsBtn(XboxButtonTarget.Start) ? pressedBrush : idleBrush;
                BtnBack.Fill = IsBtn(XboxButtonTarget.Back) ? pressedBrush : idleBrush;

                // D-Pad
                BtnDpadUp.Fill = IsBtn(XboxButtonTarget.DPadUp) ? pressedBrush : idleBrush;
                BtnDpadDown.Fill = IsBtn(XboxButtonTarget.DPadDown) ? pressedBrush : idleBrush;
                BtnDpadLeft.Fill = IsBtn(XboxButtonTarget.DPadLeft) ? pressedBrush : idleBrush;
                BtnDpadRight.Fill = IsBtn(XboxButtonTarget.DPadRight) ? pressedBrush : idleBrush;

                // Sticks
                float lx = GetAxis(XboxAxisTarget.LeftThumbX);
                float ly = GetAxis(XboxAxisTarget.LeftThumbY);
                float rx = GetAxis(XboxAxisTarget.RightThumbX);
                float ry = GetAxis(XboxAxisTarget.RightThumbY);

                // Each stick shape has a fixed resting position and moves up to 15 units either
                // way; for example lx = 1 puts the left stick at 132 and lx = -1 at 102. The Y
                // offset is negated because canvas Y grows downward, so a positive ly moves the
                // stick up.
                Canvas.SetLeft(LeftStick, 117f + lx * 15f);
                Canvas.SetTop(LeftStick, 185.8 + ly * -15f);

                Canvas.SetLeft(RightStick, 340.2 + rx * 15f);
                Canvas.SetTop(RightStick, 275.8 + ry * -15f);

                LeftStick.Fill = IsBtn(XboxButtonTarget.LeftThumb) ? pressedBrush : idleBrush;
                RightStick.Fill = IsBtn(XboxButtonTarget.RightThumb) ? pressedBrush : idleBrush;

                // Triggers
                float lt = GetAxis(XboxAxisTarget.LeftTrigger);
                float rt = GetAxis(XboxAxisTarget.RightTrigger);

                // Triggers shade from white to black with pressure: lt = 0 gives 255, lt = 1 gives
                // 0, and lt = 0.5 gives 127.5, truncated to 127.
                byte ltColor = (byte)(255 - (lt * 255));
                BtnLT.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(ltColor, ltColor, ltColor));

                byte rtColor = (byte)(255 - (rt * 255));
                BtnRT.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(rtColor, rtColor, rtColor));
            });

            // A target counts as pressed when any action mapped to it is down, so two actions
            // sharing one button light it if either is pressed; None is never lit.
            bool IsBtn(XboxButtonTarget target)
            {
                if (target == XboxButtonTarget.None) return false;
                if (map.Handbrake == target && state.Handbrake) return true;
                if (map.Horn == target && state.Horn) return true;
                if (map.Camera == target && state.Camera) return true;
                if (map.DpadLeft == target && state.DpadLeft) return true;
                if (map.DpadRight == target && state.DpadRight) return true;
                if (map.Menu == target && state.Menu) return true;
                if (map.Enter == target && state.Enter) return true;
                if (map.Map == target && state.Map) return true;
                if (map.Nitro == target && state.Nitro) return true;
                if (map.AccelBtn == target && state.AccelBtn) return true;
                if (map.BrakeBtn == target && state.BrakeBtn) return true;

                // Support for property-based maps (Custom1...Custom6)
                for (int i = 0; i < 6; i++)
                {
                    var prop = typeof(MappingConfig).GetProperty($"Custom{i + 1}");
                    if ((XboxButtonTarget)prop!.GetValue(map)! == target)
                    {
                        if (state.Custom.Length > i && state.Custom[i]) return true;
                    }
                }

                return false;
            }

            // The first mapped action matching the target supplies the value, in the order checked
            // below, and a target with no action reads as 0, the centered or released position.
            float GetAxis(XboxAxisTarget target)
            {
                if (target == XboxAxisTarget.None) return 0f;
                if (map.Steer == target) return state.Steer;
                if (map.AxisY == target) return state.AxisY;
                if (map.LookX == target) return state.LookX;
                if (map.LookY == target) return state.LookY;

                // Accelerate prefers the analog value once it passes the 0.05 dead zone and
                // otherwise falls back to the button as full pressure; for example an axis of 0.03
                // with the button held shows 1.
                if (map.AccelAxis == target)
                {
                    if (state.AccelAxis > 0.05f) return state.AccelAxis;
                    if (state.AccelBtn) return 1f;
                    return 0f;
                }

                if (map.BrakeAxis == target)
                {
                    if (state.BrakeAxis > 0.05f) return state.BrakeAxis;
                    if (state.BrakeBtn) return 1f;
                    return 0f;
                }

                return 0f;
            }
        }
    }
}
