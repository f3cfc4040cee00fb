/*
 * Defines two plain holders for a controller setup. ControllerState carries the current value of
 * each driving input, as a float axis or a bool button. MappingConfig records which Xbox axis or
 * button each of those same inputs is sent to. The member names of the two classes line up from
 * Steer through Nitro, and the six-slot Custom array pairs with Custom1 to Custom6. MappingConfig
 * raises PropertyChanged from every setter and gets its default layout from its field
 * initializers.
 */
using System.ComponentModel;
using static VSteerReceiver.XboxAxisTarget;
using static VSteerReceiver.XboxButtonTarget;

namespace VSteerReceiver
{
    /// <summary>
    /// Public fields with no logic or checks, so each holds whatever was last written; a new
    /// instance starts with every axis at 0 and every button false.
    /// </summary>
    public class ControllerState
    {
        public float Steer, AxisY, LookX, LookY;
        public float AccelAxis, BrakeAxis;
        public bool  AccelBtn, BrakeBtn;
        public bool  Handbrake, Horn, Camera, DpadLeft, DpadRight;
        public bool  Menu, Enter, Map, Nitro;
        /// <summary>
        /// Allocated with six slots, so indexes 0 to 5 are valid on a new instance; the field is
        /// public and writable, so it can be replaced by an array of another length.
        /// </summary>
        public bool[] Custom = new bool[6];
    }

    public class MappingConfig : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so each setter reports
        /// itself without a string literal: for example, the Nitro setter raises PropertyChanged
        /// with "Nitro".
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// The axis defaults put steering and the vertical axis on the left stick, looking on the
        /// right stick, accelerating on the right trigger and braking on the left trigger.
        /// </summary>
        private XboxAxisTarget _steer = LeftThumbX;
        /// <summary>
        /// Each setter stores the value and raises PropertyChanged even when the value equals the
        /// old one; nothing validates the chosen target.
        /// </summary>
        public XboxAxisTarget Steer       { get => _steer;  set { _steer = value;  OnPropertyChanged(); } }
        private XboxAxisTarget _axisY = LeftThumbY;
        public XboxAxisTarget AxisY       { get => _axisY;  set { _axisY = value;  OnPropertyChanged(); } }
        private XboxAxisTarget _lookX = RightThumbX;
        public XboxAxisTarget LookX       { get => _lookX;  set { _lookX = value;  OnPropertyChanged(); } }
        private XboxAxisTarget _lookY = RightThumbY;
        public XboxAxisTarget LookY       { get => _lookY;  set { _lookY = value;  OnPropertyChanged(); } }
        private XboxAxisTarget _accelAxis = RightTrigger;
        public XboxAxisTarget AccelAxis   { get => _accelAxis; set { _accelAxis = value; OnPropertyChanged(); } }
        private XboxAxisTarget _brakeAxis = LeftTrigger;
        public XboxAxisTarget BrakeAxis   { get => _brakeAxis; set { _brakeAxis = value; OnPropertyChanged(); } }
        /// <summary>
        /// AccelBtn, BrakeBtn and Custom1 to Custom6 have no initializer, so they start at
        /// default(XboxButtonTarget), the enum's zero value.
        /// </summary>
        private XboxButtonTarget _accelBtn;
        public XboxButtonTarget AccelBtn  { get => _accelBtn; set { _accelBtn = value; OnPropertyChanged(); } }
        private XboxButtonTarget _brakeBtn;
        public XboxButtonTarget BrakeBtn  { get => _brakeBtn; set { _brakeBtn = value; OnPropertyChanged(); } }
        private XboxButtonTarget _handbrake = XboxButtonTarget.A;
        public XboxButtonTarget Handbrake { get => _handbrake; set { _handbrake = value; OnPropertyChanged(); } }
        private XboxButtonTarget _horn = XboxButtonTarget.Y;
        public XboxButtonTarget Horn      { get => _horn; set { _horn = value; OnPropertyChanged(); } }
        private XboxButtonTarget _camera = XboxButtonTarget.RB;
        public XboxButtonTarget Camera    { get => _camera; set { _camera = value; OnPropertyChanged(); } }
        private XboxButtonTarget _dpadLeft = XboxButtonTarget.DPadLeft;
        public XboxButtonTarget DpadLeft  { get => _dpadLeft; set { _dpadLeft = value; OnPropertyChanged(); } }
        private XboxButtonTarget _dpadRight = XboxButtonTarget.DPadRight;
        public XboxButtonTarget DpadRight { get => _dpadRight; set { _dpadRight = value; OnPropertyChanged(); } }
        private XboxButtonTarget _menu = XboxButtonTarget.Start;
        public XboxButtonTarget Menu      { get => _menu; set { _menu = value; OnPropertyChanged(); } }
        private XboxButtonTarget _enter = XboxButtonTarget.B;
        public XboxButtonTarget Enter     { get => _enter; set { _enter = value; OnPropertyChanged(); } }
        private XboxButtonTarget _map = XboxButtonTarget.Back;
        public XboxButtonTarget Map       { get => _map; set { _map = value; OnPropertyChanged(); } }
        private XboxButtonTarget _nitro = XboxButtonTarget.LB;
        public XboxButtonTarget Nitro     { get => _nitro; set { _nitro = value; OnPropertyChanged(); } }
        
        private XboxButtonTarget _custom1;
        public XboxButtonTarget Custom1   { get => _custom1; set { _custom1 = value; OnPropertyChanged(); } }
        private XboxButtonTarget _custom2;
        public XboxButtonTarget Custom2   { get => _custom2; set { _custom2 = value; OnPropertyChanged(); } }
        private XboxButtonTarget _custom3;
        public XboxButtonTarget Custom3   { get => _custom3; set { _custom3 = value; OnPropertyChanged(); } }
        private XboxButtonTarget _custom4;
        public XboxButtonTarget Custom4   { get => _custom4; set { _custom4 = value; OnPropertyChanged(); } }
        private XboxButtonTarget _custom5;
        public XboxButtonTarget Custom5   { get => _custom5; set { _custom5 = value; OnPropertyChanged(); } }
        private XboxButtonTarget _custom6;
        public XboxButtonTarget Custom6   { get => _custom6; set { _custom6 = value; OnPropertyChanged(); } }
    }
}
