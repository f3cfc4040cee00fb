/*
 * Drives a ViGEmXboxController into the Xbox360StandIn pad it creates and checks the last report:
 * axis scaling, one report per Apply, buttons combined across inputs, and nothing sent after
 * Dispose.
 */
using Nefarius.ViGEm.Client.Targets;
using Nefarius.ViGEm.Client.Targets.Xbox360;
using Xunit;

namespace VSteerReceiver.Tests;

// ViGEmXboxController through the ViGEm stand-in, which keeps what the last report sent.
public class PadTests
{
    private readonly ViGEmXboxController _pad = new();
    /// <summary>
    /// Last is the pad that _pad's constructor just made, and xUnit builds a new instance for each
    /// test, so each test gets a new pair.
    /// </summary>
    private readonly Xbox360StandIn _sent = Xbox360StandIn.Last!;

    [Fact]
    public void AxesAreScaledToTheirTargetAndOneReportIsSentPerState()
    {
        Assert.True(_sent.IsConnected);
        var map = new MappingConfig { AxisY = XboxAxisTarget.LeftTrigger, BrakeAxis = XboxAxisTarget.None };

        // The expected values match 0.5 × 32767 = 16383 on the stick, (0.5 + 1) / 2 × 255 = 191
        // for AxisY on a trigger, and 0.5 × 255 = 127 for AccelAxis, each rounded down.
        _pad.Apply(new ControllerState { Steer = 0.5f, AxisY = 0.5f, AccelAxis = 0.5f, AccelBtn = true }, map);
        Assert.Equal(1, _sent.ReportsSent);
        Assert.Equal(16383, _sent.SentAxes[Xbox360Axis.LeftThumbX]);
        Assert.Equal(191, _sent.SentSliders[Xbox360Slider.LeftTrigger]);
        Assert.Equal(127, _sent.SentSliders[Xbox360Slider.RightTrigger]);

        map.Steer = XboxAxisTarget.None;
        map.AxisY = XboxAxisTarget.None;
        map.BrakeAxis = XboxAxisTarget.LeftTrigger;
        // Steer on None leaves the stick at its earlier 16383, and LeftTrigger now follows the
        // absent brake axis at 0.
        _pad.Apply(new ControllerState { Steer = -1f, AccelAxis = 0.05f, AccelBtn = true }, map);
        Assert.Equal(2, _sent.ReportsSent);
        Assert.Equal(16383, _sent.SentAxes[Xbox360Axis.LeftThumbX]);
        Assert.Equal(255, _sent.SentSliders[Xbox360Slider.RightTrigger]);
        Assert.Equal(0, _sent.SentSliders[Xbox360Slider.LeftTrigger]);
    }

    [Fact]
    public void ButtonsSharingATargetAreOredAndReleasedInTheNextReport()
    {
        var map = new MappingConfig { Custom1 = XboxButtonTarget.A, Horn = XboxButtonTarget.None };

        _pad.Apply(new ControllerState { Handbrake = true, Horn = true, Map = true }, map);
        Assert.Equal(new[] { Xbox360Button.A, Xbox360Button.Back }.ToHashSet(), _sent.SentButtons);

        // Custom[0] drives Custom1, so only A stays pressed and Back is released.
        _pad.Apply(new ControllerState { Custom = { [0] = true } }, map);
        Assert.Equal(new[] { Xbox360Button.A }.ToHashSet(), _sent.SentButtons);

        _pad.Apply(new ControllerState(), map);
        Assert.Empty(_sent.SentButtons);
    }

    [Fact]
    public void NothingIsSentAfterDispose()
    {
        _pad.Dispose();
        Assert.False(_sent.IsConnected);
        _pad.Apply(new ControllerState { Handbrake = true }, new MappingConfig());
        // Zero also shows that building and connecting the pad sent no report.
        Assert.Equal(0, _sent.ReportsSent);
    }
}
