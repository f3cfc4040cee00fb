/*
 * Sends JSON datagrams over loopback to a UdpReceiver and checks which states reach the callback.
 * It also checks that absent fields keep their defaults, that bad datagrams are dropped and that
 * Dispose frees the port.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace VSteerReceiver.Tests;

// Over loopback only, on a port that the system hands out free.
public class ReceiverTests
{
    private readonly BlockingCollection<ControllerState> _received = new();
    private readonly int _port;
    private readonly UdpClient _sender = new();

    public ReceiverTests()
    {
        // Binding port 0 lets the system pick a free port. The probe is disposed when the
        // constructor ends, which releases the port for the receiver.
        using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        _port = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
    }

    private void Send(string json) => _sender.Send(Encoding.UTF8.GetBytes(json), new IPEndPoint(IPAddress.Loopback, _port));

    private ControllerState Next()
    {
        Assert.True(_received.TryTake(out var state, TimeSpan.FromSeconds(5)), "no state arrived");
        return state;
    }

    [Fact]
    public void EachDatagramArrivesAsAStateUntilDisposed()
    {
        using (new UdpReceiver(_port, _received.Add))
        {
            Send("""{"Steer":-0.25,"Horn":true,"Custom":[false,false,true,false,false,false]}""");
            Send("""{"AccelAxis":0.75}""");

            var first = Next();
            Assert.Equal(-0.25f, first.Steer);
            Assert.True(first.Horn);
            Assert.True(first.Custom[2]);
            var second = Next();
            Assert.Equal(0.75f, second.AccelAxis);
            Assert.Equal(0f, second.Steer);
            Assert.False(second.Horn);
            Assert.Equal(6, second.Custom.Length);
        }
        // Binding the same port again throws unless Dispose released it.
        using var again = new UdpClient(new IPEndPoint(IPAddress.Any, _port));
    }

    [Fact]
    public void AMalformedDatagramIsSkipped()
    {
        using var receiver = new UdpReceiver(_port, _received.Add);
        Send("steer=1");
        Send("""{"Steer":"left"}""");
        Send("""{"Nitro":true}""");

        Assert.True(Next().Nitro);
        // The loop handles datagrams one at a time, so once the third one has arrived, the first
        // two were already read and dropped.
        Assert.Empty(_received);
    }
}
