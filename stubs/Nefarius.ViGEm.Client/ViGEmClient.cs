// Stand-in for the ViGEm client library (NuGet Nefarius.ViGEm.Client) and its ViGEmBus driver, which
// exist on Windows only. It is built in off Windows so the program compiles and its pad code runs:
// only the members that ViGEmXboxController calls, and a virtual Xbox 360 pad that keeps what its last
// report sent, where a test can read it. No driver is reached and no device appears.
namespace Nefarius.ViGEm.Client
{
    using Nefarius.ViGEm.Client.Targets;

    public class ViGEmClient : IDisposable
    {
        public IXbox360Controller CreateXbox360Controller() => new Xbox360StandIn();

        public void Dispose() { }
    }
}

namespace Nefarius.ViGEm.Client.Targets
{
    using Nefarius.ViGEm.Client.Targets.Xbox360;

    public interface IXbox360Controller
    {
        bool AutoSubmitReport { get; set; }
        void Connect();
        void Disconnect();
        void SetButtonState(Xbox360Button button, bool pressed);
        void SetAxisValue(Xbox360Axis axis, short value);
        void SetSliderValue(Xbox360Slider slider, byte value);
        void SubmitReport();
    }

    /// <summary>
    /// The pad: Set* calls change the pending report, SubmitReport sends it (each Set* does when
    /// AutoSubmitReport is on). Last is the pad created most recently.
    /// </summary>
    public class Xbox360StandIn : IXbox360Controller
    {
        public static Xbox360StandIn? Last { get; private set; }

        private readonly HashSet<Xbox360Button> _buttons = new();
        private readonly Dictionary<Xbox360Axis, short> _axes = Enum.GetValues<Xbox360Axis>().ToDictionary(a => a, _ => (short)0);
        private readonly Dictionary<Xbox360Slider, byte> _sliders = Enum.GetValues<Xbox360Slider>().ToDictionary(s => s, _ => (byte)0);

        public Xbox360StandIn() => Last = this;

        public bool AutoSubmitReport { get; set; } = true;
        public bool IsConnected { get; private set; }
        public int ReportsSent { get; private set; }
        public IReadOnlySet<Xbox360Button> SentButtons { get; private set; } = new HashSet<Xbox360Button>();
        public IReadOnlyDictionary<Xbox360Axis, short> SentAxes { get; private set; } = new Dictionary<Xbox360Axis, short>();
        public IReadOnlyDictionary<Xbox360Slider, byte> SentSliders { get; private set; } = new Dictionary<Xbox360Slider, byte>();

        public void Connect() => IsConnected = true;
        public void Disconnect() => IsConnected = false;

        public void SetButtonState(Xbox360Button button, bool pressed)
        {
            if (pressed) _buttons.Add(button); else _buttons.Remove(button);
            Changed();
        }

        public void SetAxisValue(Xbox360Axis axis, short value) { _axes[axis] = value; Changed(); }
        public void SetSliderValue(Xbox360Slider slider, byte value) { _sliders[slider] = value; Changed(); }

        public void SubmitReport()
        {
            SentButtons = new HashSet<Xbox360Button>(_buttons);
            SentAxes = new Dictionary<Xbox360Axis, short>(_axes);
            SentSliders = new Dictionary<Xbox360Slider, byte>(_sliders);
            ReportsSent++;
        }

        private void Changed() { if (AutoSubmitReport) SubmitReport(); }
    }
}

namespace Nefarius.ViGEm.Client.Targets.Xbox360
{
    /// <summary>
    /// A reference type with one instance per button, so callers compare buttons by instance.
    /// </summary>
    public sealed class Xbox360Button
    {
        private Xbox360Button() { }

        public static readonly Xbox360Button A = new(), B = new(), X = new(), Y = new();
        public static readonly Xbox360Button LeftShoulder = new(), RightShoulder = new();
        public static readonly Xbox360Button Back = new(), Start = new();
        public static readonly Xbox360Button LeftThumb = new(), RightThumb = new();
        public static readonly Xbox360Button Up = new(), Down = new(), Left = new(), Right = new();
    }

    public enum Xbox360Axis { LeftThumbX, LeftThumbY, RightThumbX, RightThumbY }

    public enum Xbox360Slider { LeftTrigger, RightTrigger }
}
